namespace Evvitor.Service.SearchProxy.Evrolix.Models
{
    /// <summary>
    /// Search Query Object.
    /// </summary>
    public class SearchQuery
    {
        /// <summary>
        /// Represents lcid field.
        /// </summary>
        public int Lcid { get; set; }

        /// <summary>
        /// Represents scope field.
        /// </summary>
        public string Scope { get; set; }

        /// <summary>
        /// Represents SearchTerm field.
        /// </summary>
        public string SearchTerm { get; set; }

        /// <summary>
        /// Represents TenantKey field.
        /// </summary>
        public string TenantKey { get; set; }
    }
}
