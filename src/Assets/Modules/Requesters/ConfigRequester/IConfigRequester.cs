/*
 * Starts a config request whose results arrive together through one callback.
 */
using System;

public interface IConfigRequester
{
    void Request(Action<IUserPrivileges, IUserInfos, ILocales, IItemTypes, bool> onConfigReceivedCallback);
}
