/*
 * Implements ISerializer with JsonConvert. Each Serialize call builds fresh settings, so only null
 * handling and indentation can be chosen. Interface-typed reads deserialize the concrete class and
 * then return it as the interface.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

/// <summary>
/// ISerializer over Newtonsoft.Json.
/// </summary>
public class NewtonsoftSerializer : ISerializer
{
    public string Serialize(object obj)
    {
        // The default output keeps null-valued members and is written on a single line.
        return Serialize(obj, false, false);
    }

    public string Serialize(object obj, bool ignoreNullValues, bool indented)
    {
        var settings = new JsonSerializerSettings
        {
            NullValueHandling = ignoreNullValues ? NullValueHandling.Ignore : NullValueHandling.Include
        };
        return JsonConvert.SerializeObject(obj, indented ? Formatting.Indented : Formatting.None, settings);
    }

    public T Deserialize<T>(string serialized)
    {
        // Uses JsonConvert's default settings, not the null or indentation options of Serialize.
        return JsonConvert.DeserializeObject<T>(serialized);
    }

    public TInterface Deserialize<TInterface, TConcrete>(string serialized) where TConcrete : TInterface
    {
        // The TConcrete result is returned as TInterface, which the generic constraint allows.
        return JsonConvert.DeserializeObject<TConcrete>(serialized);
    }

    public List<TInterface> DeserializeList<TInterface, TConcrete>(string serialized) where TConcrete : TInterface
    {
        // A serialized JSON null makes Newtonsoft return a null list, on which Cast throws
        // ArgumentNullException. Otherwise each element is cast from TConcrete to TInterface into
        // a new list.
        return JsonConvert.DeserializeObject<List<TConcrete>>(serialized).Cast<TInterface>().ToList();
    }
}
