using System;
using System.Collections.Generic;
using System.Globalization;

namespace Evvitor.Service.Core.Data
{
    /// <summary>
    /// One element of a facet-view, with its attribute values per LCID.
    /// </summary>
    public class Element
    {
        public Guid? Id { get; set; }

        public Guid? VersionId { get; set; }

        public string Type { get; set; }

        public string FacetName { get; set; }

        /// <summary>
        /// Attribute name to (LCID to value); 127 is the invariant culture.
        /// </summary>
        public Dictionary<string, Dictionary<int, object>> Attributes { get; set; } = new Dictionary<string, Dictionary<int, object>>();

        public List<Element> Children { get; set; } = new List<Element>();

        public List<Element> Content { get; set; } = new List<Element>();

        /// <summary>
        /// The value of the attribute in the invariant culture.
        /// </summary>
        public T GetAttributeValue<T>(string name)
        {
            return GetAttributeValue<T>(name, CultureInfo.InvariantCulture.LCID);
        }

        /// <summary>
        /// The value of the attribute for the LCID, converted to T; default when it is missing or
        /// cannot be converted.
        /// </summary>
        public T GetAttributeValue<T>(string name, int lcid)
        {
            if (Attributes == null || !Attributes.TryGetValue(name, out var values) || values == null || !values.TryGetValue(lcid, out var value) || value == null)
            {
                return default;
            }

            if (value is T typed)
            {
                return typed;
            }

            try
            {
                return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return default;
            }
        }
    }
}
