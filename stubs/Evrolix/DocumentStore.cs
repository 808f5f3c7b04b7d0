// Stand-in for the Evrolix search engine (cannot be had here): indexes, searches, reports state and converts linked files, in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;
using Fields = System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>>;

namespace EvrolixStandIn
{
    /// <summary>
    /// The documents {id, fields} held in memory, in the order they were last indexed.
    /// </summary>
    public class DocumentStore
    {
        private readonly Dictionary<string, (long Seq, Fields Fields)> _documents = new Dictionary<string, (long, Fields)>();

        private long _seq;

        public int Count => _documents.Count;

        /// <summary>
        /// Takes [{"id": ..., "fields": {"name": ["v", ...]}}]; the same id replaces the earlier document.
        /// </summary>
        public int Index(JArray documents)
        {
            var parsed = documents.Select(d => ((string)d["id"], (d["fields"] ?? new JObject()).ToObject<Fields>() ?? new Fields())).ToList();
            if (parsed.Any(d => string.IsNullOrEmpty(d.Item1)))
            {
                throw new ArgumentException("A document has no id.");
            }

            lock (_documents)
            {
                parsed.ForEach(d => _documents[d.Item1] = (++_seq, d.Item2.Where(f => f.Value != null).ToDictionary(f => f.Key, f => f.Value.Where(v => v != null).ToList())));
            }

            return parsed.Count;
        }

        public int Delete(IEnumerable<string> ids)
        {
            lock (_documents)
            {
                return ids.Count(id => id != null && _documents.Remove(id));
            }
        }

        /// <summary>
        /// The known documents among ids, with the named fields (null: all).
        /// </summary>
        public JArray Fetch(IEnumerable<string> ids, List<string> names)
        {
            lock (_documents)
            {
                return new JArray(ids.Where(id => id != null && _documents.ContainsKey(id)).Select(id => ToJson(id, _documents[id].Fields, names)));
            }
        }

        public JObject Search(string query, Dictionary<string, string> parameters)
        {
            var root = QueryParser.Parse(query);
            var filter = QueryParser.Parse(parameters.GetValueOrDefault("filter.query"));
            var names = parameters.GetValueOrDefault("return.fields")?.Split(',').Select(f => f.Trim()).ToList();
            var terms = root?.Terms().ToList();
            var hits = new List<(string Id, Fields Fields, double Score)>();
            lock (_documents)
            {
                foreach (var document in _documents.OrderBy(d => d.Value.Seq))
                {
                    var score = root?.Evaluate(document.Value.Fields) ?? -1;
                    if (score >= 0 && (filter?.Evaluate(document.Value.Fields) ?? 0) >= 0)
                    {
                        hits.Add((document.Key, document.Value.Fields, score));
                    }
                }
            }

            int Number(string key, int fallback) => int.TryParse(parameters.GetValueOrDefault(key), NumberStyles.None, CultureInfo.InvariantCulture, out var n) ? n : fallback;
            var (documents, offset, size) = (new JArray(), Number("hits.list.offset", 0), Number("hits.list.size", 10));
            var ordered = parameters.GetValueOrDefault("hits.sort") == "_score" ? hits.OrderByDescending(h => h.Score).ToList() : hits;
            foreach (var hit in ordered.Skip(offset).Take(size))
            {
                var json = ToJson(hit.Id, hit.Fields, names);
                json["fields"]["hit.score"] = new JArray(((float)hit.Score).ToString(CultureInfo.InvariantCulture));
                foreach (var field in parameters.GetValueOrDefault("return.teaser.fields")?.Split(',').Select(f => f.Trim()) ?? new string[0])
                {
                    var snippets = QueryNode.Teaser(hit.Fields.GetValueOrDefault(field), terms.Where(t => t.Field == field).ToList());
                    if (snippets.Count > 0)
                    {
                        json["fields"]["hit.teaser." + field] = new JArray(snippets);
                    }
                }

                documents.Add(json);
            }

            var metadata = new JObject { ["totalHits"] = new JArray($"{hits.Count}"), ["hits.list.offset"] = new JArray($"{offset}"), ["hits.list.size"] = new JArray($"{size}") };
            return new JObject { ["documents"] = documents, ["metadata"] = new JObject { ["id"] = "metadata", ["fields"] = metadata } };
        }

        private static JObject ToJson(string id, Fields fields, List<string> names)
        {
            return new JObject { ["id"] = id, ["fields"] = JObject.FromObject(fields.Where(f => names == null || names.Contains(f.Key)).ToDictionary()) };
        }
    }
}
