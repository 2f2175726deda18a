// Stand-in for the Facebook SDK's copy of MiniJSON (Facebook.MiniJSON.Json): the same work as
// MiniJSON.Json, which hands it on to the Newtonsoft.Json package.
namespace Facebook.MiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json)
        {
            return global::MiniJSON.Json.Deserialize(json);
        }
    }
}
