/*
 * Handles POST search requests. It reads the tenant's Evrolix license key, URL and filter
 * attribute types from the config store, then builds an Evrolix search query and sends it through
 * an API client created with the client certificate. The hits are turned into HTML snippets. Hits
 * are grouped by content id, falling back to version id, and each group becomes one EvrolixResult
 * that concatenates one HTML block per usable hit. Results are sorted by their highest hit score.
 * A missing API client or any exception sets status 400 and returns null, while a GET returns a
 * fixed status text.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Refit;
using Serilog;
using Evvitor.Service.Core.ConfigStore;
using Evvitor.Service.EvrolixApi;
using static Evvitor.Service.EvrolixApi.Body;
using Evvitor.Service.EvrolixApi.Services;
using Evvitor.Service.SearchProxy.Evrolix.Constants;
using Evvitor.Service.SearchProxy.Evrolix.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Evvitor.Service.SearchProxy.Evrolix.Controllers
{
  [Route("search")]
  [ApiController]
  public class SearchProxyController : ControllerBase
  {
    /// <summary>
    /// Null when no certificate provider was injected, because of the null-conditional call in the
    /// constructor.
    /// </summary>
    private readonly X509Certificate _clientCertificate;
    private readonly IConfigStore _configStore;
    private readonly IConfiguration _configuration;

    /// <summary>
    /// One "found in" block, filled per teaser: ##foundIn## takes the label and ##snippet## takes
    /// the joined snippet text.
    /// </summary>
    private const string SEARCH_RESULT_FOUNDIN_TEMPLATE =
        @"<label class=""PZ-Details-Label"">##foundIn##</label>
                                                                <div class=""pz-search-associated-data-snippet"">
                                                                    ##snippet##
                                                                </div>";

    /// <summary>
    /// One block per hit. ##foundInTemplate## is replaced by the filled "found in" blocks, and any
    /// copy left over is removed before the block is appended.
    /// </summary>
    private const string SEARCH_RESULT_HTML_TEMPLATE =
        @"<div class=""pz-search-associated-data-container"">
                                                                <div class=""pz-search-associated-data-link"">
                                                                  <span>##element##</span> <a ##target## href=""##linkurl##"" >##linkname##</a>
                                                                </div>
                                                                ##foundInTemplate##
                                                            </div>";

    /// <summary>
    /// None means the hit matched no supported field combination and produces no HTML.
    /// </summary>
    private enum ResultType
    {
      None,
      Element,
      Document
    }

    public SearchProxyController(IConfigStore configStore, IConfiguration configuration, IClientCertificateProvider clientCertificateProvider)
    {
      _configStore = configStore;
      _configuration = configuration;
      _clientCertificate = clientCertificateProvider?.GetClientCertificate();
    }

    [HttpPost]
    public async Task<IEnumerable<EvrolixResult>> Search([FromBody] SearchQuery query)
    {
      try
      {
        // All three settings are looked up by the tenant key from the request body.
        var evrolixLicensekey = await EvroLixExternalSystemData.GetEvrolixLicensekey(_configStore, query.TenantKey);
        var evrolixUrl = await EvroLixExternalSystemData.GetEvrolixUrl(_configStore, query.TenantKey);

        var types = await EvroLixExternalSystemData.GetSearchFilterAttributeTypes(_configStore, query.TenantKey);

        var evrolixSearchApi = EvrolixApiService.GetEvroLixSearchApi(evrolixUrl, evrolixLicensekey, _clientCertificate);

        if (evrolixSearchApi == null)
        {
          Response.StatusCode = 400;
          return null;
        }

        // The parse result is ignored, so an unknown or null scope leaves evrolixScope at the
        // enum's default value.
        Enum.TryParse(query.Scope, ignoreCase: true, out EvrolixSearchQueryScopes evrolixScope);

        // Guid.Parse throws on a malformed tenant key, and the general catch turns that into a
        // 400. With offset 0 and size 300, only the first 300 hits are ever requested.
        var evrolixQuery = new EvrolixSearchQuery(Guid.Parse(query.TenantKey), evrolixScope)
        {
          ResultListOffset = 0,
          ResultListSize = 300,
          FilterAttributes = types.ToArray(),
          SearchTerms = query.SearchTerm.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries),
          LcidCultures = new[] { query.Lcid },

          // IfR 4.1 fix: new hit object does not accept "hit.object.*" fields when specified in the search query
          ResultListFields = new[] { "_raw.versionId", "_raw.contentId", "_str.url", "_raw.originLink", EvrolixKeys.EVVITOR_NAME },
          ResultListTeaserFields = types.Select(EvrolixApiUtility.GetPrefixedEvrolixFieldName).Append("_str.body").ToArray()
        };

        var searchParameters = new Search(evrolixQuery);

        var result = await evrolixSearchApi.SearchDocumentAsync(searchParameters);

        // Prepare the snippets bundle for the documents
        var preparedSnippetsForSearchedDocuments = PrepareHtmlSnippetsForSearchedDocuments(result);

        return preparedSnippetsForSearchedDocuments;
      }
      catch (ApiException ex)
      {
        // Both catch blocks respond the same way and differ only in the log prefix.
        Log.Error("ApiException: " + ex.Message + ", StackTrace:" + ex.StackTrace);
        Response.StatusCode = 400;
        return null;
      }
      catch (Exception ex)
      {
        Log.Error("General exception: " + ex.Message + ", StackTrace:" + ex.StackTrace);

        Response.StatusCode = 400;
        return null;
      }
    }

    [HttpGet]
    public IActionResult Status()
    {
      return Ok("All OK");
    }

    /// <summary>
    /// Control characters and spaces (U+0000 to U+0020) are stripped only for the scheme check, so
    /// " java script:x" compacts to "javascript:x" and yields "#". Otherwise the original link,
    /// with null treated as empty, is HTML-encoded.
    /// </summary>
    private static string EncodeLinkHref(string link)
    {
      var compact = Regex.Replace(link ?? string.Empty, @"[\u0000-\u0020]", string.Empty);
      if (Regex.IsMatch(compact, @"^(javascript|vbscript|data):", RegexOptions.IgnoreCase))
      {
        return "#";
      }
      return HtmlEncoder.Default.Encode(link ?? string.Empty);
    }

    /// <summary>
    /// Builds one EvrolixResult per content group, each carrying the concatenated HTML of its
    /// usable hits. The list is returned in descending hit-score order.
    /// </summary>
    private IEnumerable<EvrolixResult> PrepareHtmlSnippetsForSearchedDocuments(EvrolixSearchResult result)
    {
      var searchResult = new List<EvrolixResult>();

      if (result.Documents.Count <= 0) return searchResult;

      // Hits with a null ContentId group by VersionId, and the group's score is the maximum
      // HitScore among its hits.
      var groupedByContentId = result.Documents.GroupBy(d => d.ContentId ?? d.VersionId, (key, g) => (MainKey: key, Documents: g.ToList(), HighestHitScore: g.Max(d => d.HitScore)));

      foreach (var entry in groupedByContentId)
      {
        var sr = new EvrolixResult
        {
          MainKey = entry.MainKey,
          HitScore = entry.HighestHitScore
        };

        var wholeResultHtml = new StringBuilder();
        // Starts from whatever AssociationSnippet holds on a new EvrolixResult; the per-hit blocks
        // are appended after it.
        wholeResultHtml.Append(sr.AssociationSnippet);

        foreach (var document in entry.Documents)
        {
          string docLink = null;
          string docText = null;
          string foundTextPrefix = null;

          var resultType = ResultType.None;

          // The branches are tried in order: an origin link wins over a URL, and a name teaser
          // wins over a description teaser.
          if (document.Fields.TryGetValue("_raw.originLink", out var originLinks))
          {
            // Simple linked document 
            if (!document.Fields.TryGetValue(EvrolixKeys.HIT_TEASER_BODY, out var bodySnippets))
            {
              // If the "_str.body" teaser element has been not found, it means that
              // a simple link has been returned and it needs to be ignored.
              // The simple links are removed out of the DMS system organization entity "Files".
              continue;
            }

            resultType = ResultType.Document;
            foundTextPrefix = "Linked document:";
            // First() throws on an empty list, which makes the whole request end in the outer
            // catch with a 400.
            docLink = originLinks.First();
            // The link text is encoded here; the href is encoded separately through
            // EncodeLinkHref.
            docText = HtmlEncoder.Default.Encode(originLinks.First() ?? string.Empty);
          }
          else if (document.Fields.TryGetValue("_str.url", out var urls) &&
                    document.Fields.TryGetValue(EvrolixKeys.HIT_TEASER_NAME, out var evvitorNames))
          {
            resultType = ResultType.Element;
            foundTextPrefix = "Element:";
            docLink = urls.First();
            // FirstOrDefault gives null for an empty name list, so the text falls back to "link".
            docText = evvitorNames.FirstOrDefault() ?? "link";
          }
          else if (document.Fields.TryGetValue("_str.url", out urls) &&
                    document.Fields.TryGetValue(EvrolixKeys.HIT_TEASER_DESCRIPTION, out var evvitorDesc))
          {
            // The description only qualifies the hit; it is shown later as a teaser, not as link
            // text.
            resultType = ResultType.Element;
            foundTextPrefix = "Element:";
            docLink = urls.First();
            docText = "link";
          }

          if (!resultType.Equals(ResultType.None))
          {
            // Insert the EvrolixDocument into a result list

            var singleResultHtml = new StringBuilder();
            singleResultHtml.Append(SEARCH_RESULT_HTML_TEMPLATE);


            // Build up the teasers dictionary
            var teasers = new Dictionary<string, List<string>>();
            if (document.Fields.TryGetValue(EvrolixKeys.HIT_TEASER_BODY, out var bodyTexts))
            {
              // The "Description:" and "Name:" keys below double as the visible "found in" labels.
              teasers.Add("Body", bodyTexts);
            }
            if (document.Fields.TryGetValue(EvrolixKeys.HIT_TEASER_DESCRIPTION, out var evvitorDescription))
            {
              teasers.Add("Description:", evvitorDescription);
            }
            if (document.Fields.TryGetValue(EvrolixKeys.HIT_TEASER_NAME, out var evvitorNamesForTeaser))
            {
              teasers.Add("Name:", evvitorNamesForTeaser);
            }

            // Each placeholder occurs once in the template, so these replacements fill the link
            // line completely.
            singleResultHtml = singleResultHtml.Replace("##linkname##", docText);
            singleResultHtml = singleResultHtml.Replace("##linkurl##", EncodeLinkHref(docLink));
            singleResultHtml = singleResultHtml.Replace("##element##", foundTextPrefix);
            singleResultHtml = singleResultHtml.Replace("##target##", "target=\"_blank\"");


            var bodyResultBuilder = new StringBuilder();

            // Each pass starts from a fresh "found in" template, fills it, merges it into the hit
            // block, and then clears the builder.
            foreach (var teaser in teasers)
            {
              bodyResultBuilder.Append(SEARCH_RESULT_FOUNDIN_TEMPLATE);

              string snippets = null;

              // Every snippet is wrapped and stripped of tabs and line breaks, e.g. ["a\tb","c"]
              // becomes "...ab...<br/>...c...<br/>". A document's Body teaser has no label, and it
              // consumes ##foundInTemplate##.
              if (resultType == ResultType.Document && teaser.Key.Equals("Body"))
              {
                // Sometimes the EvroLix intertwines multiple snippets in the body teaser messing up
                // closing of the tags, thus we are using multiple snippets in one snippet blocks
                teaser.Value.ForEach(a => { snippets += ("..." + Regex.Replace(a, @"\t|\n|\r", "") + "...<br/>"); });

                // Inserting document search results into template
                bodyResultBuilder = bodyResultBuilder.Replace("##snippet##", snippets);
                // StringBuilder.Replace with a null value removes the placeholder, leaving the
                // label empty.
                bodyResultBuilder = bodyResultBuilder.Replace("##foundIn##", null);

                singleResultHtml = singleResultHtml.Replace("##foundInTemplate##", bodyResultBuilder.ToString());
              }
              else if (resultType.Equals(ResultType.Element) && !teaser.Key.Equals("Body"))
              {
                // Sometimes the EvroLix intertwines multiple snippets in the body teaser messing up
                // closing of the tags, thus we are using multiple snippets in one snippet blocks
                teaser.Value.ForEach(a => { snippets += ("..." + Regex.Replace(a, @"\t|\n|\r", "") + "...<br/>"); });

                // Inserting element search results into template
                bodyResultBuilder = bodyResultBuilder.Replace("##snippet##", snippets);
                bodyResultBuilder = bodyResultBuilder.Replace("##foundIn##", teaser.Key);

                // The placeholder is re-appended after the inserted block, so each further
                // non-Body teaser lands after the previous one. A Body teaser on an element, or a
                // non-Body teaser on a document, inserts nothing.
                singleResultHtml = singleResultHtml.Replace("##foundInTemplate##", $"{bodyResultBuilder}##foundInTemplate##");
              }
              bodyResultBuilder.Clear();
            }

            // Removing remnant "##foundInTemplate##" from last result snippet
            // Replacing EvroLix marks with <strong> tags to highlight 'em.
            wholeResultHtml.Append(singleResultHtml
                .Replace("##foundInTemplate##", null)
                .Replace(@"em>", "strong>"));

            singleResultHtml.Clear();
          }
        }

        // A group whose hits were all skipped is still added, with only the initial snippet text.
        sr.AssociationSnippet = wholeResultHtml.ToString();
        searchResult.Add(sr);
      }

      // Sort the search results by HitScore
      searchResult.Sort((a, b) => Math.Sign(b.HitScore - a.HitScore));
      // The comparison sorts highest score first: with a=0.4 and b=0.9, Math.Sign(0.5) is 1, so a
      // goes after b.
      return searchResult;
    }
  }
}
