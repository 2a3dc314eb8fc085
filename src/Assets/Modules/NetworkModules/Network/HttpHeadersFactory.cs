/*
 * Builds HttpHeaders from a name-to-values map, copying the given lists.
 */
using System.Collections.Generic;

public class HttpHeadersFactory : IHttpHeadersFactory
{
    public IHttpHeaders Create(Dictionary<string, List<string>> headers)
    {
        return new HttpHeaders(headers);
    }
}
