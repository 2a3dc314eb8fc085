/*
 * Requests user infos and passes the result to a callback.
 */
using System;

public interface IUserInfosRequester
{
    void Request(Action<IUserInfos> onUserInfosAvailable);
}
