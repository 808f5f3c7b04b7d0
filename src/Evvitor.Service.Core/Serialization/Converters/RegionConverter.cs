using System;
using System.Globalization;
using Newtonsoft.Json;

namespace Evvitor.Service.Core.Serialization.Converters
{
    /// <summary>
    /// Writes a region as its name and reads it back from the name.
    /// </summary>
    public class RegionConverter : JsonConverter<RegionInfo>
    {
        public override RegionInfo ReadJson(JsonReader reader, Type objectType, RegionInfo existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var name = reader.Value as string;
            return string.IsNullOrWhiteSpace(name) ? null : new RegionInfo(name);
        }

        public override void WriteJson(JsonWriter writer, RegionInfo value, JsonSerializer serializer) => writer.WriteValue(value.Name);
    }
}
