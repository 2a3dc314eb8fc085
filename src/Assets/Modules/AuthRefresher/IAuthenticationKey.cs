/// <summary>
/// The session's bearer token.
/// </summary>
public interface IAuthenticationKey : IToken
{
}
