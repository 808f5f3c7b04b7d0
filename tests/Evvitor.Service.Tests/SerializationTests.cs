/*
 * Checks the JSON readers: the event deserializer picks the event class from eventType, attributes
 * are indexed by name and then by numeric LCID, and element values and Info come out as the types
 * their callers use.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Evvitor.Service.Core.Data;
using Evvitor.Service.Core.Events;
using Evvitor.Service.Core.Serialization;
using Xunit;

namespace Evvitor.Service.Tests
{
    public class SerializationTests
    {
        [Theory]
        [InlineData("systemLinked", typeof(ExternalSystemEvent))]
        [InlineData("systemUnlinked", typeof(ExternalSystemEvent))]
        [InlineData("systemTokenCreated", typeof(TokenCreatedEvent))]
        [InlineData("systemUpdated", typeof(ExternalSystemUpdatedEvent))]
        [InlineData("elementsChanged", typeof(ElementEvent))]
        public void EventTypePicksTheClass(string eventType, Type expected)
        {
            // The JSON holds only eventType and sourceId, so a missing data object still
            // deserializes.
            var evnt = EventDeserializer.FromJson($"{{\"eventType\":\"{eventType}\",\"sourceId\":\"s\"}}");
            Assert.IsType(expected, evnt);
            Assert.Equal(eventType, evnt.EventType);
        }

        [Fact]
        public void EventAttributesAreReadByNameAndLcid()
        {
            var json = "{\"eventType\":\"systemTokenCreated\",\"data\":{\"storage\":{\"id\":\"11111111-2222-3333-4444-555555555555\"},"
                + "\"authorizationToken\":{\"attributes\":{\"token\":{\"127\":\"secret\"}}},"
                + "\"externalSystem\":{\"attributes\":{\"id\":{\"127\":\"es-1\"},\"customFilterElementType\":{\"127\":[\"Document\"]}}}}}";

            var evnt = (TokenCreatedEvent)EventDeserializer.FromJson(json);

            Assert.Equal(Guid.Parse("11111111-2222-3333-4444-555555555555"), evnt.Data.Storage.Id);
            // The JSON key "127" is looked up by the integer 127.
            Assert.Equal("secret", evnt.Data.AuthorizationToken.Attributes["token"][127].ToString());
            Assert.Equal("es-1", evnt.Data.ExternalSystem.Attributes["id"][127].ToString());
            // A list value stays a JSON token, so ToString gives JSON text that is parsed again as
            // a string array.
            Assert.Equal("Document", JsonConvert.DeserializeObject<string[]>(evnt.Data.ExternalSystem.Attributes["customFilterElementType"][127].ToString()).Single());
        }

        [Fact]
        public void ElementAttributeValuesComeOutAsTheTypesTheirCallersCastTo()
        {
            var json = "{\"elements\":[{\"id\":\"66666666-7777-8888-9999-000000000000\",\"type\":\"Document\",\"attributes\":{"
                + "\"name\":{\"1033\":\"Pump\",\"1031\":\"Pumpe\"},\"isReleased\":{\"127\":true},\"majorVersion\":{\"127\":2},"
                + "\"links\":{\"127\":[{\"fullAddress\":\"http://127.0.0.1/files/a.txt\"}]}}}]}";

            var element = ElementDeserializer.FromJson(json).Elements.Single();

            Assert.Equal("Pumpe", element.Attributes["name"][1031]);
            Assert.Equal(true, element.Attributes["isReleased"][127]);
            Assert.True(element.GetAttributeValue<bool>("isReleased", 127));
            // The number 2 is read as the string "2", and with no LCID given the call still finds
            // the value stored under 127.
            Assert.Equal("2", element.GetAttributeValue<string>("majorVersion"));
            // The name has values only for 1031 and 1033, so asking for 127 gives null rather than
            // throwing.
            Assert.Null(element.GetAttributeValue<string>("name", 127));
            // Link lists are deserialized to Link arrays instead of being left as JSON.
            var links = Assert.IsType<Link[]>(element.Attributes["links"][127]);
            Assert.Equal("http://127.0.0.1/files/a.txt", links.Single().FullAddress);
        }

        [Fact]
        public void InfoReadsItsTimeZoneAndIsValidWithTenantAndCultures()
        {
            var info = JsonConvert.DeserializeObject<Info>("{\"tenant\":\"11111111-2222-3333-4444-555555555555\",\"dataCultures\":[1033],\"timeZone\":\"UTC\"}", EvvitorSerializerSettings.Default);

            Assert.Equal(TimeZoneInfo.Utc.Id, info.TimeZone.Id);
            Assert.True(info.IsValid);
            // An Info with no tenant or cultures is not valid.
            Assert.False(new Info().IsValid);
        }
    }
}
