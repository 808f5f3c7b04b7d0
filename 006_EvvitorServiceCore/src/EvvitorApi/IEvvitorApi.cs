using Refit;
using Evvitor.Service.Core.Data;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Evvitor.Service.Core.EvvitorApi
{
    /// <summary>
    /// Refit interface for the platform's web API. Each method maps to one HTTP call, and the route
    /// template placeholders are filled from parameters of the same name.
    /// </summary>
    public interface IEvvitorApi : IEvvitorApiBase
    {
        [Get("/info")]
        Task<Info> GetInfoAsync();

        [Get("/system/{systemKey}/info")]
        Task<SystemInfo> GetSystemInfoAsync(string systemKey);

        #region ElementType

        [Get("/{facet}/{view}/types")]
        Task<RestCollection<ElementType>> GetElementTypesAsync(string facet, string view);

        [Get("/{facet}/{view}/type/{type}")]
        Task<RestCollection<ElementType>> GetElementTypeAsync(string facet, string view, string type);

        #endregion ElementType

        #region Expand

        [Get("/expand/{relativeExpandUri}")]
        Task<ExpandCollection> ExpandAsync(string relativeExpandUri);

        #endregion Expand

        #region Facet

        [Get("/facets")]
        Task<RestCollection<Facet>> GetFacetsAsync();

        [Get("/{facet}/views")]
        Task<RestCollection<FacetView>> GetViewsAsync(string facet);

        #endregion Facet

        #region Hierarchy

        [Get("/{facet}/{view}/navigate")]
        Task<RestCollection<Element>> GetHierarchyAsync(string facet, string view);

        #endregion Hierarchy

        #region Permissions

        [Get("/permissionset/{id}")]
        Task<PermissionSetsPermission> GetPermissionSets(string id);

        [Get("/usergroup/{id}")]
        Task<UserGroupPermission> GetUserGroupPermissions(string id);

        [Put("/usergroup/{id}")]
        Task<UserGroupPermission> UpdateUserGroupPermissions(string id, [Body] UserGroupPermission usergroup);

        [Get("/user/{id}")]
        Task<UserPermission> GetUserPermissions(string id);

        [Put("/user/{id}")]
        Task<UserPermission> UpdateUserPermissions(string id, [Body] UserPermission userPermission);

        #endregion Permissions

        #region Elements

        [Get("/{facet}/{view}")]
        Task<ElementCollection> GetElementsAsync(string facet, string view);

        /// <summary>
        /// The query-args object is flattened into the query string by Refit. Overloads without it
        /// send the bare route.
        /// </summary>
        [Get("/{facet}/{view}?{queryArgs}")]
        Task<ElementCollection> GetElementsAsync(string facet, string view, ElementsQueryArgs queryArgs);

        /// <summary>
        /// The id travels as a query parameter here, because the route has no {id} placeholder.
        /// </summary>
        [Get("/{facet}/{view}/content")]
        Task<ElementCollection<Element<ElementContentProperties>>> GetContentAsync(string facet, string view, [AliasAs("id")] string id);

        [Get("/{facet}/{view}/{id}")]
        Task<ElementCollection> GetElementAsync(string facet, string view, string id);

        [Get("/{facet}/{view}/{id}?{queryArgs}")]
        Task<ElementCollection> GetElementAsync(string facet, string view, string id, ElementsQueryArgs queryArgs);

        [Delete("/{facet}/{view}/{id}")]
        Task<OperationResult> DeleteElementAsync(string facet, string view, string id);

        [Get("/{facet}/{view}/children/{id}")]
        Task<ElementCollection> GetChildrenAsync(string facet, string view, string id);

        [Get("/{facet}/{view}/{id}/versions")]
        Task<ElementCollection> GetVersionsAsync(string facet, string view, string id);

        [Get("/{facet}/{view}/{id}/versions?{queryArgs}")]
        Task<ElementCollection> GetVersionsAsync(string facet, string view, string id, ElementsQueryArgs queryArgs);

        /// <summary>
        /// Versions are created by element id alone, with no facet or view in the route, unlike the
        /// versions read above it.
        /// </summary>
        [Post("/{id}/versions")]
        Task<ElementCollection> CreateVersionAsync(string id);

        [Get("/{id}/transitions")]
        Task<RestCollection<Transition>> GetTransitionsAsync([AliasAs("id")] string id);

        /// <summary>
        /// Transitions are addressed by element id alone. The transition key comes from the list
        /// that GetTransitionsAsync returns.
        /// </summary>
        [Post("/{id}/transitions/{transition}")]
        Task<ElementCollection> ExecuteTransitionAsync([AliasAs("id")] string id, [AliasAs("transition")] string transition);

        [Post("/{id}/transitions/{transition}?{queryArg}")]
        Task<ElementCollection> ExecuteTransitionAsync([AliasAs("id")] string id, [AliasAs("transition")] string transition, ElementsQueryArgs queryArg);

        /// <summary>
        /// One POST both creates and updates a batch, so the same endpoint serves new and existing
        /// elements.
        /// </summary>
        [Post("/{facet}/{view}")]
        Task<ElementCollection> CreateOrUpdateAsync(string facet, string view, [Body] ElementCollection elements);

        [Put("/content/{facet}/{id}")]
        Task<ResponseContentShapeInfoCollection> CreateOrUpdateContentAsync(string facet, [AliasAs("id")] string id, [Body] ContentModelCollection contentModelCollection);

        /// <summary>
        /// The three GetRenderedAsync overloads differ in the route. One adds an extension, one
        /// adds a fallback layout list, one uses the bare layout key. The raw HttpContent is
        /// returned unparsed so the caller decides how to read it.
        /// </summary>
        [Get("/content/{id}/wwwroot/{culture}/{layoutKey}.{extension}?fallback={fallbackLayoutKeys}")]
        Task<HttpContent> GetRenderedAsync([AliasAs("id")] string id, int culture, string layoutKey, string extension, string[] fallbackLayoutKeys);

        [Get("/content/{id}/wwwroot/{culture}/{layoutKey}?fallback={fallbackLayoutKeys}")]
        Task<HttpContent> GetRenderedAsync([AliasAs("id")] string id, int culture, string layoutKey, string[] fallbackLayoutKeys);

        [Get("/content/{id}/wwwroot/{culture}/{layoutKey}")]
        Task<HttpContent> GetRenderedAsync([AliasAs("id")] string id, int culture, string layoutKey);

        #endregion Elements

        #region Reporting

        [Get("/reporting/info")]
        Task<SystemInfo> GetReportingInfoAsync();

        [Get("/reporting/{facet}/data")]
        Task<RestCollection<Element>> GetFullDataAsync(string facet);

        /// <summary>
        /// Optional {id?} segment. When the id is null the route reduces to the facet data path.
        /// </summary>
        [Get("/reporting/{facet}/data/{id?}")]
        Task<RestCollection<Element>> GetFullDataAsync(string facet, Guid? id);

        /// <summary>
        /// The placeholder is named ElementsQueryArgs, not after the parameter queryArgs, so the
        /// way it binds rests on Refit's matching rules for query objects.
        /// </summary>
        [Get("/reporting/{facet}/data?{ElementsQueryArgs}")]
        Task<RestCollection<Element>> GetFullDataAsync(string facet, ElementsQueryArgs queryArgs);

        [Get("/reporting/{facet}/data/{id?}?{ElementsQueryArgs}")]
        Task<RestCollection<Element>> GetFullDataAsync(string facet, Guid? id, ElementsQueryArgs queryArgs);

        [Get("/reporting/{facet}")]
        Task<RestCollection<Element>> GetReportDataAsync(string facet);

        [Get("/reporting/{facet}/{id?}")]
        Task<RestCollection<Element>> GetReportDataAsync(string facet, Guid? id);

        [Get("/reporting/{facet}?{ElementsQueryArgs}")]
        Task<RestCollection<Element>> GetReportDataAsync(string facet, ElementsQueryArgs queryArgs);

        [Get("/reporting/{facet}/{id?}?{ElementsQueryArgs}")]
        Task<RestCollection<Element>> GetReportDataAsync(string facet, Guid? id, ElementsQueryArgs queryArgs);

        #endregion Reporting
    }
}
