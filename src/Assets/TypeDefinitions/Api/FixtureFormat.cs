/*
 * Fixture formats, which their EnumMember attributes name "3D" and "2D" when serialized.
 */
using System.Runtime.Serialization;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
public enum FixtureFormat
{
    [EnumMember(Value = "3D")]
    FIXTURE_FORMAT_3D,
    [EnumMember(Value = "2D")]
    FIXTURE_FORMAT_2D
}
