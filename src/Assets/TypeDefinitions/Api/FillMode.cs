/*
 * Fill modes, written to and read from JSON as the strings "repeated" or "stretched".
 */
using System.Runtime.Serialization;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
[JsonConverter(typeof(StringEnumConverter))]
public enum FillMode
{
    [EnumMember(Value = "repeated")]
    Repeated,
    [EnumMember(Value = "stretched")]
    Stretched
}
