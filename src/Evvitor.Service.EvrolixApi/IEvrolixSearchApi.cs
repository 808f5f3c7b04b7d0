/*
 * Refit definition for reading the search service's state and running searches.
 */
using System.Threading.Tasks;
using Refit;

namespace Evvitor.Service.EvrolixApi
{
    /**
     * Evrolix Search API refit definition.
     */
    public interface IEvrolixSearchApi
    {
        /// <summary>
        /// The state query string is fixed, and the reply comes back as an unparsed string.
        /// </summary>
        [Get("/search/json/state?method=get&param0=[memory,system,devices]")]
        Task<string> GetEvrolixSearchStateAsync();

        [Post("/search/json/search.EVROLIXLICENSEKEY?method=search")]
        Task<EvrolixSearchResult> SearchDocumentAsync([Body(BodySerializationMethod.UrlEncoded)] Body.Search searchQuery);
    }
}
