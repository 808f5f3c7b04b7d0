/*
 * Refit definition for the index endpoint: delete, fetch and index all post to the same
 * license-keyed path and differ only in the method query value. Their bodies come from the Body
 * classes.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Refit;

namespace Evvitor.Service.EvrolixApi
{
    /**
     * Evrolix Indexer API refit definition.
     */
    public interface IEvrolixIndexerApi
    {
        [Post("/index/json/index.EVROLIXLICENSEKEY?method=delete")]
        Task DeleteDocumentAsync([Body(BodySerializationMethod.UrlEncoded)] Body.DocumentIds documentIds);

        [Post("/index/json/index.EVROLIXLICENSEKEY?method=fetch")]
        Task<List<EvrolixDocument>> FetchDocumentsAsync([Body(BodySerializationMethod.UrlEncoded)] Body.Fetch fetch);

        /// <summary>
        /// Takes a preformatted body such as Body.Documents.ToString() gives, and sets the form
        /// content type with UTF-8 itself, because this string is sent without Refit's form
        /// encoding.
        /// </summary>
        [Post("/index/json/index.EVROLIXLICENSEKEY?method=index")]
        [Headers("Content-Type: application/x-www-form-urlencoded;charset=UTF-8")]
        Task IndexDocumentAsync([Body(BodySerializationMethod.Default)] string documents);

        /// <summary>
        /// The body is form-encoded from Body.Documents' param0, as Body.Documents.ToString() gives it.
        /// </summary>
        [Post("/index/json/index.EVROLIXLICENSEKEY?method=index")]
        Task IndexDocumentRestrictedAsync([Body(BodySerializationMethod.UrlEncoded)] Body.Documents documents);
    }
}
