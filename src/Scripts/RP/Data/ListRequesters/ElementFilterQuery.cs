/*
 * Turns a filter into a URL query string by serializing it to JSON and writing each top-level
 * property as escaped name=value pairs. Any extra pairs are added after the filter's own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Writes an element filter as a query string: its serialized properties, lists as repeated "name[]=value".
/// </summary>
public static class ElementFilterQuery
{
    public static string Build(ISerializer serializer, IElementFilter filter, IEnumerable<KeyValuePair<string, string>> extraParameters = null)
    {
        var parameters = new List<string>();
        foreach (var property in JObject.Parse(serializer.Serialize(filter, true, false)).Properties())
        {
            if (property.Value is JArray values)
            {
                // An array becomes one pair per item. For example, {"tags":["a","b"]} gives
                // tags[]=a&tags[]=b, with the name and values escaped.
                parameters.AddRange(values.Select(v => Escape(property.Name + "[]") + "=" + Escape(ToText(v))));
            }
            else if (property.Value.Type != JTokenType.Null)
            {
                parameters.Add(Escape(property.Name) + "=" + Escape(ToText(property.Value)));
            }
        }

        if (extraParameters != null)
        {
            // Extra pairs with a null value are dropped. A name that is also a filter property
            // appears twice.
            parameters.AddRange(extraParameters.Where(p => p.Value != null).Select(p => Escape(p.Key) + "=" + Escape(p.Value)));
        }

        // With no pairs at all the result is empty, with no "?".
        return parameters.Count == 0 ? string.Empty : "?" + string.Join("&", parameters);
    }

    private static string ToText(JToken value)
    {
        // Strings are written without JSON quotes, so "abc" gives abc while true gives true.
        return value.Type == JTokenType.String ? (string)value : value.ToString(Formatting.None);
    }

    private static string Escape(string text)
    {
        return Uri.EscapeDataString(text);
    }
}
