/*
 * Zenject factory that builds an authentication key from a token string.
 */
using Zenject;

public class AuthenticationKeyFactory : PlaceholderFactory<string, IAuthenticationKey>
{
}
