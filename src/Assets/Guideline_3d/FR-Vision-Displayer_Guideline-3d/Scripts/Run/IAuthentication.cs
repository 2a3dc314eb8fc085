/*
 * Logs a user into an instance and passes the received key content to a callback.
 */
using System;

public interface IAuthentication
{
    void LogIn(string instance, string email, string pwd, Action<string> onKeyContentReceived, string usurpedEmail);
}
