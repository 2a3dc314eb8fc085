using System.Net;

public interface ICookies
{
    CookieCollection Get { get; }

    void Update(CookieCollection cookies);
}
