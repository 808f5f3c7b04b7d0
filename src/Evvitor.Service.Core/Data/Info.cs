using System;
using System.Collections.Generic;

namespace Evvitor.Service.Core.Data
{
    /// <summary>
    /// What the platform tells about the tenant behind an API connection.
    /// </summary>
    public class Info
    {
        public Guid Tenant { get; set; }

        public string Description { get; set; }

        public int DefaultDataCulture { get; set; }

        public List<int> DataCultures { get; set; } = new List<int>();

        /// <summary>
        /// Read from its id by TimeZoneConverter.
        /// </summary>
        public TimeZoneInfo TimeZone { get; set; }

        /// <summary>
        /// True when the answer names a tenant and at least one data culture.
        /// </summary>
        public bool IsValid => Tenant != Guid.Empty && DataCultures?.Count > 0;
    }
}
