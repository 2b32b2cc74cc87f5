// Stand-in for MiniJSON (MiniJSON.Json.Serialize): hands on to the Newtonsoft.Json package and
// writes compact JSON, as MiniJSON does.
using Newtonsoft.Json;

namespace MiniJSON
{
    public static class Json
    {
        public static string Serialize(object obj)
        {
            return JsonConvert.SerializeObject(obj, Formatting.None);
        }
    }
}
