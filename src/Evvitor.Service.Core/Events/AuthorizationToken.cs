using System.Collections.Generic;

namespace Evvitor.Service.Core.Events
{
    /// <summary>
    /// The API token created for the external system, with its attributes as attribute name to
    /// (LCID to value).
    /// </summary>
    public class AuthorizationToken
    {
        public Dictionary<string, Dictionary<int, object>> Attributes { get; set; } = new Dictionary<string, Dictionary<int, object>>();
    }
}
