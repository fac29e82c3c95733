// Stands in for the IwbZero framework: JSON conversion helpers (also usable as extensions).
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace IwbZero.ToolCommon.StringModel
{
    public static class JsonObjectHelper
    {
        public static string Obj2String(this object obj) => JsonConvert.SerializeObject(obj);

        /// <summary>JSON with camel-case property names.</summary>
        public static string Obj2StringCamelCase(this object obj) =>
            JsonConvert.SerializeObject(obj, new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() });

        /// <summary>The object the JSON text describes; default for empty text.</summary>
        public static T Str2Obj<T>(this string json) =>
            string.IsNullOrEmpty(json) ? default : JsonConvert.DeserializeObject<T>(json);
    }
}
