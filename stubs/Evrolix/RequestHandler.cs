// Stand-in for the Evrolix search engine (cannot be had here): indexes, searches, reports state and converts linked files, in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EvrolixStandIn
{
    /// <summary>
    /// Answers .../{index,search,state,converter}[.key]?method=... with the params of the query string and form.
    /// </summary>
    public class RequestHandler
    {
        private static readonly HttpClient Downloader = new HttpClient();

        private readonly DocumentStore _store;

        public RequestHandler(DocumentStore store)
        {
            _store = store;
        }

        public async Task HandleAsync(HttpContext context)
        {
            var (status, answer) = (200, (object)null);
            try
            {
                var p = context.Request.Query.ToDictionary(x => x.Key, x => x.Value.ToString());
                foreach (var x in context.Request.HasFormContentType ? await context.Request.ReadFormAsync() : FormCollection.Empty)
                {
                    p[x.Key] = x.Value.ToString();
                }

                var call = context.Request.Path.Value.TrimEnd('/').Split('/').Last().Split('.')[0] + "/" + p.GetValueOrDefault("method");
                answer = call switch
                {
                    "index/index" => new JObject { ["indexed"] = _store.Index(ParseJson(Get(p, "param0"))) },
                    "index/delete" => new JObject { ["deleted"] = _store.Delete(ParseJson(Get(p, "param0")).Values<string>()) },
                    "index/fetch" => _store.Fetch(ParseJson(Get(p, "param1")).Values<string>(), Get(p, "param0").Trim() == "null" ? null : ParseJson(p["param0"]).Values<string>().ToList()),
                    "search/search" => _store.Search(Get(p, "param0"), KeyValues(p.GetValueOrDefault("param1") ?? string.Empty)),
                    "state/get" => new JObject { ["documents"] = _store.Count, ["workingSetBytes"] = Environment.WorkingSet, ["managedMemoryBytes"] = GC.GetTotalMemory(false), ["processors"] = Environment.ProcessorCount },
                    "converter/convertLocation" => await ConvertAsync(Get(p, "param0"), Get(p, "param1")),
                    _ => throw new ArgumentException("Unknown service or method: " + call),
                };
            }
            catch (Exception ex)
            {
                (status, answer) = ex is HttpRequestException || ex is TaskCanceledException ? (502, "Download failed: " + ex.Message) : (400, ex.Message);
            }

            context.Response.StatusCode = status;
            context.Response.ContentType = (status == 200 ? "application/json" : "text/plain") + "; charset=utf-8";
            await context.Response.WriteAsync(answer is JToken json ? json.ToString(Formatting.None) : answer.ToString());
        }

        // Reads JSON as it is: a date-like text stays the same text.
        private static JArray ParseJson(string text)
        {
            return JsonConvert.DeserializeObject<JArray>(text, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
        }

        private static string Get(Dictionary<string, string> p, string name)
        {
            return p.GetValueOrDefault(name) ?? throw new ArgumentException("Missing " + name);
        }

        // Reads "['k1', 'v1', 'k2', 'v2']".
        private static Dictionary<string, string> KeyValues(string text)
        {
            var list = Regex.Matches(text, "'([^']*)'").Select(m => m.Groups[1].Value).ToList();
            if (list.Count % 2 != 0)
            {
                throw new ArgumentException("param1 must list keys and values in pairs.");
            }

            var map = new Dictionary<string, string>();
            for (int i = 0; i < list.Count; i += 2)
            {
                map[list[i]] = list[i + 1];
            }

            return map;
        }

        private static async Task<JArray> ConvertAsync(string id, string location)
        {
            if (!Uri.TryCreate(location, UriKind.Absolute, out var uri) || !uri.Scheme.StartsWith("http", StringComparison.Ordinal))
            {
                throw new ArgumentException("Not an http(s) location: " + location);
            }

            using var response = await Downloader.GetAsync(uri);
            var text = await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync();
            return new JArray(new JObject { ["id"] = id, ["fields"] = new JObject { ["_str.body"] = new JArray(text) } });
        }
    }
}
