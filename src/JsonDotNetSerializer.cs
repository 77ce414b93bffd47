/*
 * Turns objects into JSON and back with Newtonsoft.Json, writing type names and reference ids so
 * derived types and shared objects survive a round trip. JsonDotNetSerializer passes this provider
 * to its EncryptedSerializer base through Init. Each stream call builds a fresh JsonSerializer
 * from CreateSerializer, whose resolver keeps only writable properties and whose binder limits
 * which named types the data may build.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TC.Tools;
using TC.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

public class JsonDotNetSerializer : EncryptedSerializer<JsonDotNetSerializationProvider>
{
    private static JsonDotNetSerializer _instance;

    public static JsonDotNetSerializer Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new JsonDotNetSerializer();
            }
            return _instance;
        }
    }

    public JsonDotNetSerializer()
    {
        Init("JsonDotNetSerializer");
    }
}

public class JsonDotNetSerializationProvider : ISerializationProvider
{
    public void SerializeToStream(Stream s, object toSerialize)
    {
        // Disposing sw at the end of this block also closes s, so the caller's stream comes back
        // closed.
        using (StreamWriter sw = new StreamWriter(s))
        {
            var serializer = CreateSerializer();
            var jtw = new JsonTextWriter(sw);
            serializer.Serialize(jtw, toSerialize);
            // Pushes the JSON text into sw before the block disposes it.
            jtw.Flush();
        }
    }

    public T DeserializeFromStream<T>(Stream s)
    {
        T result = default(T);
        // As with the writer, disposing sr closes s.
        using (var sr = new StreamReader(s))
        {
            var jtr = new JsonTextReader(sr);
            var serializer = CreateSerializer();
            result = serializer.Deserialize<T>(jtr);
        }
        return result;
    }

    private JsonSerializer CreateSerializer()
    {
        // Objects gets $id and $ref markers for objects but not for arrays, and All writes a $type
        // name on every value, which BindToType checks when reading.
        var serializer = new JsonSerializer
        {
            PreserveReferencesHandling = PreserveReferencesHandling.Objects,
            TypeNameHandling = TypeNameHandling.All,
            ContractResolver = new WritablePropertiesOnlyResolver(),
            SerializationBinder = new GameTypesBinder()
        };
        return serializer;
    }
}

public class WritablePropertiesOnlyResolver : DefaultContractResolver
{
    protected override IList<JsonProperty> CreateProperties(
        Type type, MemberSerialization memberSerialization)
    {
        IList<JsonProperty> props = base.CreateProperties(type, memberSerialization);
        // A get-only property is dropped, so it is neither written nor filled on reading.
        return props.Where(p => p.Writable).ToList();
    }
}

/// <summary>
/// The data names the types it is built from; only this game's own types, and the arrays,
/// collections and values that hold them, are accepted, so no data can have another type built.
/// </summary>
public class GameTypesBinder : DefaultSerializationBinder
{
    public override Type BindToType(string assemblyName, string typeName)
    {
        var type = base.BindToType(assemblyName, typeName);
        if (!IsGameData(type))
        {
            throw new JsonSerializationException("Type " + type.FullName + " is not game data.");
        }
        return type;
    }

    private static bool IsGameData(Type type)
    {
        // Arrays and other element-bearing types are judged by their element type.
        if (type.HasElementType)
        {
            return IsGameData(type.GetElementType());
        }
        // For example, List<Item>[] is checked as List<Item>, whose namespace passes and whose
        // argument Item passes if it is in this assembly; Dictionary<string, Uri> fails on Uri.
        return (type.Assembly == typeof(GameTypesBinder).Assembly || type.IsPrimitive || type == typeof(string) || type.Namespace == "System.Collections.Generic")
            && type.GetGenericArguments().All(IsGameData);
    }
}
