/*
 * Declares a session keep-alive that reports expiry through an event.
 */
using System;

public interface IAuthRefresher
{
    event Action OnSessionExpired;

    void KeepAlive();
}
