/*
 * Contract for fetching locales asynchronously and delivering them through a callback.
 */
using System;

public interface ILocalesRequester
{
    void Request(Action<ILocales> onLocalesAvailable);
}
