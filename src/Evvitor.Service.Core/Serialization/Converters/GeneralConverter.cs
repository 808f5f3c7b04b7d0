using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Evvitor.Service.Core.Data;

namespace Evvitor.Service.Core.Serialization.Converters
{
    /// <summary>
    /// Reads values declared as object, such as attribute values, into plain types: strings,
    /// booleans and numbers stay as they are, an array of objects becomes Link[] (a link attribute),
    /// any other array object[] and an object a JObject.
    /// </summary>
    public class GeneralConverter : JsonConverter
    {
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType) => objectType == typeof(object);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var token = JToken.Load(reader);
            switch (token)
            {
                case JArray array when array.All(x => x.Type == JTokenType.Object):
                    return array.ToObject<Link[]>(serializer);
                case JArray array:
                    return array.ToObject<object[]>(serializer);
                case JValue value:
                    return value.Value;
                default:
                    return token;
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();
    }
}
