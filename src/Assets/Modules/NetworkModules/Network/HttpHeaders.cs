/*
 * Keeps request headers as a case-insensitive map from name to value list and copies them onto a
 * web request wrapper in Setup. The constructor and Concatenate copy every list, so later changes
 * to a source map do not reach this instance.
 */
using System;
using System.Collections.Generic;

public class HttpHeaders : IHttpHeaders
{
    public Dictionary<string, List<string>> Headers { get; }

    public HttpHeaders(Dictionary<string, List<string>> headers)
    {
        Headers = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        if (headers != null)
        {
            foreach (var header in headers)
            {
                // Keys differing only by case collapse into one entry, the later one winning.
                Headers[header.Key] = new List<string>(header.Value);
            }
        }
    }

    /// <summary>
    /// Sets the header's value, or removes the header when the value is null or empty.
    /// </summary>
    public void SetHeader(string name, string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            Headers.Remove(name);
            return;
        }

        Headers[name] = new List<string> { value };
    }

    public void Setup(IHttpWebRequestWrapper webRequest)
    {
        foreach (var header in Headers)
        {
            // Several values are sent as one comma-joined string, e.g. ["a", "b"] becomes "a,b".
            var value = string.Join(",", header.Value);
            // Content-Type and Accept go through the wrapper's own properties rather than its
            // header collection.
            if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
            {
                webRequest.ContentType = value;
            }
            else if (string.Equals(header.Key, "Accept", StringComparison.OrdinalIgnoreCase))
            {
                webRequest.Accept = value;
            }
            else
            {
                webRequest.Headers[header.Key] = value;
            }
        }
    }

    public IHttpHeaders Concatenate(IHttpHeaders additionalHeaders)
    {
        var headers = new HttpHeaders(Headers);
        if (additionalHeaders != null)
        {
            foreach (var header in additionalHeaders.Headers)
            {
                // A header in both sets takes the additional values whole, e.g. Accept: x plus
                // accept: y gives Accept: y; the current instance is left unchanged.
                headers.Headers[header.Key] = new List<string>(header.Value);
            }
        }

        return headers;
    }
}
