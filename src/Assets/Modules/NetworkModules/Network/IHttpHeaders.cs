/*
 * Declares a header set of named value lists that can be set, merged and applied to a request
 * wrapper.
 */
using System.Collections.Generic;

public interface IHttpHeaders
{
    void SetHeader(string name, string value);
    Dictionary<string, List<string>> Headers { get; }
    void Setup(IHttpWebRequestWrapper webRequest);
    IHttpHeaders Concatenate(IHttpHeaders additionalHeaders);
}
