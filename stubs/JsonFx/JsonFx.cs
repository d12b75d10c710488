// Stand-in for the JsonFx 1.x JSON library (namespace JsonFx.Json), handing the work to System.Text.Json. Untyped reads
// give Dictionary<string, object>, object[], string, bool, null and numbers as int, else long, else double; typed reads
// and writes use public fields and properties, enums by name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace JsonFx.Json
{
    public class JsonReaderSettings
    {
    }

    public class JsonWriterSettings
    {
        internal static readonly JsonSerializerOptions Compact = new JsonWriterSettings().Options();

        public bool PrettyPrint { get; set; }
        public string Tab { get; set; } = "\t";

        internal JsonSerializerOptions Options()
        {
            JsonSerializerOptions o = new JsonSerializerOptions
            {
                IncludeFields = true,
                WriteIndented = PrettyPrint,
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
                AllowTrailingCommas = true,
                ReadCommentHandling = JsonCommentHandling.Skip
            };
            o.Converters.Add(new JsonStringEnumConverter());
            // A Tab mixing characters indents with its first character repeated Tab.Length times,
            // whereas JsonFx writes the Tab string itself for each level.
            if (PrettyPrint && !string.IsNullOrEmpty(Tab)) { o.IndentCharacter = Tab[0]; o.IndentSize = Tab.Length; }
            return o;
        }
    }

    public static class JsonReader
    {
        public static object Deserialize(string value)
        {
            JsonDocumentOptions o = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
            using (JsonDocument doc = JsonDocument.Parse(value, o)) return ToObject(doc.RootElement);
        }

        static object ToObject(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    Dictionary<string, object> d = new Dictionary<string, object>();
                    foreach (JsonProperty p in e.EnumerateObject()) d[p.Name] = ToObject(p.Value);
                    return d;
                case JsonValueKind.Array:
                    List<object> a = new List<object>();
                    foreach (JsonElement i in e.EnumerateArray()) a.Add(ToObject(i));
                    return a.ToArray();
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                case JsonValueKind.Number:
                    int n; long l;
                    if (e.TryGetInt32(out n)) return n;
                    if (e.TryGetInt64(out l)) return l;
                    return e.GetDouble();
                default: return null;
            }
        }
    }

    public static class JsonWriter
    {
        public static string Serialize(object value)
        {
            return JsonSerializer.Serialize(value, JsonWriterSettings.Compact);
        }
    }

    public class JsonDataReader
    {
        /// <summary>
        /// The settings are ignored here, and reads use the writer's compact options; JsonFx's
        /// reader applies its settings.
        /// </summary>
        public JsonDataReader(JsonReaderSettings settings) { }

        public object Deserialize(TextReader input, Type type)
        {
            return JsonSerializer.Deserialize(input.ReadToEnd(), type, JsonWriterSettings.Compact);
        }
    }

    public class JsonDataWriter
    {
        readonly JsonSerializerOptions options;

        public JsonDataWriter(JsonWriterSettings settings) { options = settings.Options(); }

        public void Serialize(TextWriter output, object data)
        {
            output.Write(JsonSerializer.Serialize(data, options));
        }
    }
}
