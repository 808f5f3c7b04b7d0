/*
 * Holds the one shared Json.NET configuration for element serialization.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Evvitor.Service.Core.Serialization.Converters;
using System.Collections.Generic;

namespace Evvitor.Service.Core.Serialization
{
    public class EvvitorSerializerSettings : JsonSerializerSettings
    {
        /// <summary>
        /// The private constructor means Default is the only instance, so changing it affects every
        /// caller.
        /// </summary>
        private EvvitorSerializerSettings()
        {
            // OverrideSpecifiedNames camel-cases even names set explicitly on members, and
            // dictionary keys and extension data names are converted too.
            ContractResolver = new DefaultContractResolver() { NamingStrategy = new CamelCaseNamingStrategy { ProcessDictionaryKeys = true, ProcessExtensionDataNames = true, OverrideSpecifiedNames = true } };
            NullValueHandling = NullValueHandling.Ignore;
            // When writing, members equal to their type's default, such as 0 or false, are left
            // out as well as nulls.
            DefaultValueHandling = DefaultValueHandling.Ignore;
            // Converters are tried in list order, so RegionConverter and TimeZoneConverter get
            // first claim on types they accept.
            Converters = new List<JsonConverter> { new RegionConverter(), new TimeZoneConverter(), new GeneralConverter() };
            Formatting = Formatting.Indented;
        }

        public static EvvitorSerializerSettings Default { get; } = new EvvitorSerializerSettings();
    }
}
