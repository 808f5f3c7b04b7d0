/*
 * Describes the platform's HTTP API as a Refit contract, so a typed client can be generated that
 * turns each call into one request and parses the JSON reply into the Data types. Routes nest
 * resources as facet, then view, then element, while release and diagram calls address an element
 * by id alone. Many calls come in pairs or sets of overloads, one with an ElementsQueryArgs object
 * and one without, so callers can add filters without building URLs by hand. The interface extends
 * IEvvitorApiBase, so any members declared there are part of the same client.
 */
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
    /// Every request from this interface carries this API version header.
    /// </summary>
    [Headers("api-version: 4.0")]
    public interface IEvvitorApi : IEvvitorApiBase
    {
        /// <summary>
        /// Takes no parameters and reads the fixed info route.
        /// </summary>
        [Get("/rest/info")]
        Task<Info> GetInfoAsync();

        /// <summary>
        /// The systemKey argument becomes a path segment under the system info route.
        /// </summary>
        [Get("/rest/info/system/{systemKey}")]
        Task<SystemInfo> GetSystemInfoAsync(string systemKey);

        #region ElementType

        /// <summary>
        /// Lists the config for every element type in a facet view, while the next overload narrows
        /// to one type by a third segment.
        /// </summary>
        [Get("/rest/facets/{facet}/views/{view}/config")]
        Task<RestCollection<ElementType>> GetElementTypesAsync(string facet, string view);

        [Get("/rest/facets/{facet}/views/{view}/config/{type}")]
        Task<RestCollection<ElementType>> GetElementTypeAsync(string facet, string view, string type);

        #endregion ElementType

        #region Expand

        /// <summary>
        /// The argument fills the path query value rather than a route segment, so a whole relative
        /// URI can be passed in one string.
        /// </summary>
        [Get("/expand?path={relativeExpandUri}")]
        Task<ExpandCollection> ExpandAsync(string relativeExpandUri);

        #endregion Expand

        #region Facet

        /// <summary>
        /// Returns the facets that give the first segment for most routes below.
        /// </summary>
        [Get("/rest/facets")]
        Task<RestCollection<Facet>> GetFacetsAsync();

        /// <summary>
        /// The facet key from GetFacetsAsync selects which views are listed.
        /// </summary>
        [Get("/rest/facets/{facet}/views")]
        Task<RestCollection<FacetView>> GetViewsAsync(string facet);

        #endregion Facet

        #region Hierarchy

        /// <summary>
        /// The children depth query value is fixed in the template, so callers cannot change it for
        /// this call.
        /// </summary>
        [Get("/rest/facets/{facet}/views/{view}/hierarchy?$includeChildrenDepth=-1")]
        Task<RestCollection<Element>> GetHierarchyAsync(string facet, string view);

        #endregion Hierarchy

        #region Permissions

        /// <summary>
        /// Permission calls use their own id-based routes with no facet or view.
        /// </summary>
        [Get("/rest/permissions/permissionsets/{id}")]
        Task<PermissionSetsPermission> GetPermissionSets(string id);

        [Get("/rest/permissions/usergroups/{id}")]
        Task<UserGroupPermission> GetUserGroupPermissions(string id);

        /// <summary>
        /// Sends the permission object as the PATCH body and returns the server's copy as the same
        /// type.
        /// </summary>
        [Patch("/rest/permissions/usergroups/{id}")]
        Task<UserGroupPermission> UpdateUserGroupPermissions(string id, [Body] UserGroupPermission usergroup);

        [Get("/rest/permissions/users/{id}")]
        Task<UserPermission> GetUserPermissions(string id);

        [Patch("/rest/permissions/users/{id}")]
        Task<UserPermission> UpdateUserPermissions(string id, [Body] UserPermission userPermission);

        #endregion Permissions

        #region Elements

        /// <summary>
        /// Both overloads hit the same route; in the second, the queryArgs object is not in the
        /// template, so Refit sends its members as query-string values.
        /// </summary>
        [Get("/rest/facets/{facet}/views/{view}/elements")]
        Task<ElementCollection> GetElementsAsync(string facet, string view);

        [Get("/rest/facets/{facet}/views/{view}/elements")]
        Task<ElementCollection> GetElementsAsync(string facet, string view, ElementsQueryArgs queryArgs);

        /// <summary>
        /// Unlike the calls around it, the reply is typed with ElementContentProperties, so element
        /// content is read as typed properties.
        /// </summary>
        [Get("/rest/facets/{facet}/views/{view}/elements/{id}/content")]
        Task<ElementCollection<Element<ElementContentProperties>>> GetContentAsync(string facet, string view, string id);

        [Get("/rest/facets/{facet}/views/{view}/elements/{id}")]
        Task<ElementCollection> GetElementAsync(string facet, string view, string id);

        [Get("/rest/facets/{facet}/views/{view}/elements/{id}")]
        Task<ElementCollection> GetElementAsync(string facet, string view, string id, ElementsQueryArgs queryArgs);

        /// <summary>
        /// Deletion is a POST to a delete sub-route rather than an HTTP DELETE, and reports an
        /// OperationResult instead of elements.
        /// </summary>
        [Post("/rest/facets/{facet}/views/{view}/elements/{id}/delete")]
        Task<OperationResult> DeleteElementAsync(string facet, string view, string id);

        [Get("/rest/facets/{facet}/views/{view}/elements/{id}/children")]
        Task<ElementCollection> GetChildrenAsync(string facet, string view, string id);

        [Get("/rest/facets/{facet}/views/{view}/elements/{id}/versions")]
        Task<ElementCollection> GetVersionsAsync(string facet, string view, string id);

        [Get("/rest/facets/{facet}/views/{view}/elements/{id}/versions")]
        Task<ElementCollection> GetVersionsAsync(string facet, string view, string id, ElementsQueryArgs queryArgs);

        /// <summary>
        /// Release routes address an element by id alone, with no facet or view.
        /// </summary>
        [Post("/rest/release/{id}/createversion")]
        Task<ElementCollection> CreateVersionAsync(string id);

        /// <summary>
        /// Lists the transitions for an element; a transition's key can then be passed to
        /// ExecuteTransitionAsync.
        /// </summary>
        [Get("/rest/release/{id}/transitions")]
        Task<RestCollection<Transition>> GetTransitionsAsync(string id);

        [Post("/rest/release/{id}/transitions/{transition}")]
        Task<ElementCollection> ExecuteTransitionAsync(string id, string transition);

        /// <summary>
        /// ElementsQueryArgs is marked as query explicitly because this is a POST, so its values go
        /// in the URL rather than the body.
        /// </summary>
        [Post("/rest/release/{id}/transitions/{transition}")]
        Task<ElementCollection> ExecuteTransitionAsync(string id, string transition, [Query] ElementsQueryArgs queryArg);

        /// <summary>
        /// Create and update share one POST; the whole collection is sent as the body and the reply
        /// is returned as elements.
        /// </summary>
        [Post("/rest/facets/{facet}/views/{view}/elements")]
        Task<ElementCollection> CreateOrUpdateAsync(string facet, string view, [Body] ElementCollection elements);

        /// <summary>
        /// The view segment is fixed to diagram, so only facet and id vary.
        /// </summary>
        [Post("/rest/facets/{facet}/views/diagram/elements/{id}/content")]
        Task<ResponseContentShapeInfoCollection> CreateOrUpdateContentAsync(string facet, string id, [Body] ContentModelCollection contentModelCollection);

        /// <summary>
        /// The three GetRenderedAsync overloads differ in the route. One adds an extension, one
        /// adds a fallback layout list, one uses the bare layout key. The raw HttpContent is
        /// returned unparsed so the caller decides how to read it.
        /// The file extension is joined to the layout key with a dot in one path segment; the
        /// fallback layout keys travel as the JSON body, and params lets callers pass none or
        /// several.
        /// </summary>
        [Post("/rest/diagram/{id}/render/{culture}/{layoutKey}.{extension}")]
        Task<HttpContent> GetRenderedAsync(string id, int culture, string layoutKey, string extension, [Body] params string[] fallbackLayoutKeys);

        /// <summary>
        /// Same render route without an extension, taking the fallback layout keys as a plain array
        /// body.
        /// </summary>
        [Post("/rest/diagram/{id}/render/{culture}/{layoutKey}")]
        Task<HttpContent> GetRenderedAsync(string id, int culture, string layoutKey, [Body] string[] fallbackLayoutKeys);

        /// <summary>
        /// GET form with no body, so no fallback layouts are sent.
        /// </summary>
        [Get("/rest/diagram/{id}/render/{culture}/{layoutKey}")]
        Task<HttpContent> GetRenderedAsync(string id, int culture, string layoutKey);

        #endregion Elements

        #region Reporting

        [Get("/rest/info/reporting")]
        Task<SystemInfo> GetReportingInfoAsync();

        /// <summary>
        /// The four full-data overloads cover each mix of an optional id segment and optional query
        /// arguments.
        /// </summary>
        [Get("/rest/facets/{facet}/full")]
        Task<RestCollection<Element>> GetFullDataAsync(string facet);

        [Get("/rest/facets/{facet}/full/{id}")]
        Task<RestCollection<Element>> GetFullDataAsync(string facet, Guid? id);

        [Get("/rest/facets/{facet}/full")]
        Task<RestCollection<Element>> GetFullDataAsync(string facet, ElementsQueryArgs queryArgs);

        [Get("/rest/facets/{facet}/full/{id}")]
        Task<RestCollection<Element>> GetFullDataAsync(string facet, Guid? id, ElementsQueryArgs queryArgs);

        /// <summary>
        /// Reporting mirrors the full-data set on the reporting route.
        /// </summary>
        [Get("/rest/facets/{facet}/reporting")]
        Task<RestCollection<Element>> GetReportDataAsync(string facet);

        [Get("/rest/facets/{facet}/reporting/{id}")]
        Task<RestCollection<Element>> GetReportDataAsync(string facet, Guid? id);

        [Get("/rest/facets/{facet}/reporting")]
        Task<RestCollection<Element>> GetReportDataAsync(string facet, ElementsQueryArgs queryArgs);

        [Get("/rest/facets/{facet}/reporting/{id}")]
        Task<RestCollection<Element>> GetReportDataAsync(string facet, Guid? id, ElementsQueryArgs queryArgs);

        #endregion Reporting
    }
}
