// Stand-in for the MiniJSON plug-in (MiniJSON.Json.Serialize and Deserialize): hands the work on
// to the Newtonsoft.Json package and gives back plain values: Dictionary<string, object> for an
// object, List<object> for an array, long for a whole number, double for any other number, and
// string, bool or null.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MiniJSON
{
    public static class Json
    {
        /// <summary>Returns null for text that is not JSON.</summary>
        public static object Deserialize(string json)
        {
            if (json == null)
                return null;
            JToken token;
            try
            {
                using (var reader = new JsonTextReader(new StringReader(json)))
                {
                    // Dates stay the strings they were written as.
                    reader.DateParseHandling = DateParseHandling.None;
                    token = JToken.ReadFrom(reader);
                }
            }
            catch (JsonReaderException)
            {
                return null;
            }
            return ToPlain(token);
        }

        public static string Serialize(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        private static object ToPlain(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var dict = new Dictionary<string, object>();
                    foreach (JProperty property in ((JObject)token).Properties())
                        dict[property.Name] = ToPlain(property.Value);
                    return dict;
                case JTokenType.Array:
                    var list = new List<object>();
                    foreach (JToken item in (JArray)token)
                        list.Add(ToPlain(item));
                    return list;
                case JTokenType.Integer:
                    return token.Value<long>();
                case JTokenType.Float:
                    return token.Value<double>();
                case JTokenType.Boolean:
                    return token.Value<bool>();
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    return token.ToString();
            }
        }
    }
}
