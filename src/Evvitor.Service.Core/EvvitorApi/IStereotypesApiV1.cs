/*
 * Declares Refit HTTP calls for the v1 stereotypes endpoints: POST creates or updates a stereotype
 * from the request body, and GET and DELETE act on all stereotypes or one by id.
 */
using System.Threading.Tasks;
using Refit;
using Evvitor.Service.Core.Data;

namespace Evvitor.Service.Core.EvvitorApi
{
    public interface IStereotypesApiV1 : IEvvitorApiBase
    {
        [Post("/v1/stereotypes")]
        Task<StereotypeModel> CreateOrUpdateStereotypeAsync([Body] StereotypeModel stereotypeElement);

        [Delete("/v1/stereotypes/{id}")]
        Task DeleteStereotypeAsync(string id);

        [Get("/v1/stereotypes")]
        Task<ModelCollection<StereotypeModel>> GetStereotypesAsync();

        /// <summary>
        /// This overload shares its name with the list call, and its id parameter fills the {id}
        /// route segment.
        /// </summary>
        [Get("/v1/stereotypes/{id}")]
        Task<StereotypeModel> GetStereotypesAsync(string id);
    }
}
