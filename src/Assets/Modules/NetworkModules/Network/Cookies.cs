using System.Net;

public interface ICookies
{
    CookieCollection Get { get; }

    void Update(CookieCollection cookies);
}

/// <summary>
/// Cookies kept between requests: each response's cookies replace those of the same name.
/// </summary>
public class Cookies : ICookies
{
    /// <summary>
    /// The collection is also the lock. Get hands out a copy, so callers never enumerate it while
    /// Update adds to it.
    /// </summary>
    private readonly CookieCollection _cookies = new CookieCollection();

    public CookieCollection Get
    {
        get
        {
            lock (_cookies)
            {
                return new CookieCollection { _cookies };
            }
        }
    }

    public void Update(CookieCollection cookies)
    {
        // A response without cookies leaves the stored ones unchanged.
        if (cookies == null)
        {
            return;
        }

        lock (_cookies)
        {
            _cookies.Add(cookies);
        }
    }
}
