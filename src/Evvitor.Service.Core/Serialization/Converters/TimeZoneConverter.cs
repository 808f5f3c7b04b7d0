using System;
using Newtonsoft.Json;

namespace Evvitor.Service.Core.Serialization.Converters
{
    /// <summary>
    /// Writes a time zone as its id and reads it back from the id.
    /// </summary>
    public class TimeZoneConverter : JsonConverter<TimeZoneInfo>
    {
        public override TimeZoneInfo ReadJson(JsonReader reader, Type objectType, TimeZoneInfo existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var id = reader.Value as string;
            return string.IsNullOrWhiteSpace(id) ? null : TimeZoneInfo.FindSystemTimeZoneById(id);
        }

        public override void WriteJson(JsonWriter writer, TimeZoneInfo value, JsonSerializer serializer) => writer.WriteValue(value.Id);
    }
}
