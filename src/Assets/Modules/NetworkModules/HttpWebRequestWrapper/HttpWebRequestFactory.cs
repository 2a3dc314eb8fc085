/*
 * Creates a new request wrapper for each URI string it is given; new Uri throws on a null or
 * malformed string.
 */
using System;
using Zenject;

public class HttpWebRequestFactory : PlaceholderFactory<string, IHttpWebRequestWrapper>
{
    public override IHttpWebRequestWrapper Create(string uri)
    {
        return new HttpWebRequestWrapper(new Uri(uri));
    }
}
