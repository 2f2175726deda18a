// Stand-in for the JsonFx.Json plug-in (JsonReader, JsonWriter, JsonDataReader, JsonDataWriter,
// their settings, JsonIgnore and JsonName): hands the work on to the Newtonsoft.Json package.
using System;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace JsonFx.Json
{
    /// <summary>Leaves a field or property out of the JSON text.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public class JsonIgnoreAttribute : Attribute
    {
    }

    /// <summary>Writes and reads a field or property under another name.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public class JsonNameAttribute : Attribute
    {
        public JsonNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public class JsonReaderSettings
    {
        internal virtual JsonSerializer CreateSerializer()
        {
            var serializer = new JsonSerializer();
            serializer.ContractResolver = JsonFxContract.Instance;
            return serializer;
        }
    }

    public class JsonWriterSettings : JsonReaderSettings
    {
        public bool PrettyPrint { get; set; }

        /// <summary>The indent of one level when PrettyPrint is set.</summary>
        public string Tab { get; set; }

        public JsonWriterSettings()
        {
            Tab = "\t";
        }

        internal override JsonSerializer CreateSerializer()
        {
            JsonSerializer serializer = base.CreateSerializer();
            serializer.Formatting = PrettyPrint ? Formatting.Indented : Formatting.None;
            return serializer;
        }
    }

    public class JsonReader
    {
        public static object Deserialize(string value, Type type)
        {
            using (var reader = new StringReader(value))
            {
                return new JsonDataReader(new JsonReaderSettings()).Deserialize(reader, type);
            }
        }
    }

    public class JsonWriter
    {
        /// <summary>Told of every value that the writer fails on, before the failure goes on.</summary>
        public static Action<string> log;
    }

    public class JsonDataReader
    {
        private readonly JsonReaderSettings m_settings;

        public JsonDataReader(JsonReaderSettings settings)
        {
            m_settings = settings;
        }

        public object Deserialize(TextReader input, Type type)
        {
            using (var reader = new JsonTextReader(input))
            {
                return m_settings.CreateSerializer().Deserialize(reader, type);
            }
        }
    }

    public class JsonDataWriter
    {
        private readonly JsonWriterSettings m_settings;

        public JsonDataWriter(JsonWriterSettings settings)
        {
            m_settings = settings;
        }

        public void Serialize(TextWriter output, object data)
        {
            JsonSerializer serializer = m_settings.CreateSerializer();
            serializer.Error += (sender, args) =>
            {
                if (JsonWriter.log != null && args.CurrentObject == args.ErrorContext.OriginalObject)
                    JsonWriter.log(string.Format("JsonWriter: {0} at {1}", args.ErrorContext.Error.Message, args.ErrorContext.Path));
            };
            var writer = new JsonTextWriter(output);
            if (m_settings.PrettyPrint)
            {
                string tab = m_settings.Tab ?? string.Empty;
                // Only the length and first character of Tab are used, so a Tab of " \t" indents
                // each level with two spaces, whereas JsonFx writes the Tab string itself.
                writer.Indentation = tab.Length;
                writer.IndentChar = tab.Length > 0 ? tab[0] : ' ';
            }
            serializer.Serialize(writer, data);
            writer.Flush();
        }
    }

    /// <summary>Maps JsonIgnore and JsonName onto the package's own contract.</summary>
    internal class JsonFxContract : DefaultContractResolver
    {
        public static readonly JsonFxContract Instance = new JsonFxContract();

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty property = base.CreateProperty(member, memberSerialization);
            if (member.GetCustomAttribute<JsonIgnoreAttribute>(true) != null)
                property.Ignored = true;
            var name = member.GetCustomAttribute<JsonNameAttribute>(true);
            if (name != null && !string.IsNullOrEmpty(name.Name))
                property.PropertyName = name.Name;
            return property;
        }
    }
}
