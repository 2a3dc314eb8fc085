/*
 * A Newtonsoft.Json converter that handles values declared as TInterface by reading and writing
 * them as TConcrete. It takes effect once it is registered with a serializer or attribute.
 */
using System;
using Newtonsoft.Json;

/// <summary>
/// Reads an interface-typed JSON value as its concrete class.
/// </summary>
public class ConcreteConverter<TInterface, TConcrete> : JsonConverter where TConcrete : TInterface
{
    /// <summary>
    /// Only the exact interface type matches. Members already typed as TConcrete, or as any other
    /// type, keep the default handling.
    /// </summary>
    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(TInterface);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        // CanConvert is false for TConcrete, so this call does not re-enter the converter. The
        // serializer's other settings still apply to the concrete object's members.
        return serializer.Deserialize<TConcrete>(reader);
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        serializer.Serialize(writer, value, typeof(TConcrete));
    }
}
