/*
 * Contract for converting objects to and from strings, with overloads that read an interface-typed
 * value or list through a given concrete class.
 */
using System.Collections.Generic;

public interface ISerializer
{
    string Serialize(object obj);

    string Serialize(object obj, bool ignoreNullValues, bool indented);

    T Deserialize<T>(string serialized);

    TInterface Deserialize<TInterface, TConcrete>(string serialized) where TConcrete : TInterface;

    List<TInterface> DeserializeList<TInterface, TConcrete>(string serialized) where TConcrete : TInterface;
}
