/*
 * Creates header sets from a map of names to value lists.
 */
using System.Collections.Generic;

public interface IHttpHeadersFactory
{
    IHttpHeaders Create(Dictionary<string, List<string>> headers);
}
