/*
 * Builds the request bodies that the Refit interfaces send, turning document ids, mapped
 * documents, field lists and search queries into string properties. Refit form-encodes these
 * properties under the names param0 and param1. Lists are serialized to JSON text first, so each
 * form field carries one JSON value. Documents can also render the whole form body itself through
 * ToString, for a caller that posts a raw string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Newtonsoft.Json;
using Refit;

namespace Evvitor.Service.EvrolixApi
{
    public static class Body
    {
        /// <summary>
        /// param0 gets the converted document's id and param1 the location in its Uri.ToString
        /// form.
        /// </summary>
        public class Converter
        {
            public Converter(DocumentId convertedDocumentId, Uri location)
            {
                Parameter0 = convertedDocumentId.Id;
                Parameter1 = location.ToString();
            }

            [AliasAs("param0")] public string Parameter0 { get; }

            [AliasAs("param1")] public string Parameter1 { get; }
        }

        public class DocumentIds
        {
            /// <summary>
            /// Materializes the sequence and hands it to the params constructor, so both
            /// constructors give the same JSON array of Id values in input order.
            /// </summary>
            public DocumentIds(IEnumerable<DocumentId> documentIds) : this(documentIds.ToArray())
            {
            }

            public DocumentIds(params DocumentId[] documentIds)
            {
                Parameter0 = JsonConvert.SerializeObject(documentIds.Select(x => x.Id));
            }

            [AliasAs("param0")] public string Parameter0 { get; }
        }

        public class Documents
        {
            public Documents(IEnumerable<MappedEvrolixDocument> documents)
            {
                Parameter0 = JsonConvert.SerializeObject(documents);
            }

            public Documents(params MappedEvrolixDocument[] documents)
            {
                Parameter0 = JsonConvert.SerializeObject(documents);
            }

            [AliasAs("param0")] public string Parameter0 { get; }

            /// <summary>
            /// Produces the form body by hand, for IndexDocumentAsync, which posts a preformatted
            /// string rather than using Refit's form encoding.
            /// </summary>
            public override string ToString()
            {
                // UrlEncode escapes the JSON's quotes, braces and colons, so {"a":1} becomes
                // %7b%22a%22%3a1%7d; without this step the raw JSON would break the form body.
                return "param0=" + HttpUtility.UrlEncode(Parameter0);
            }
        }

        public class Fetch
        {
            public Fetch(IEnumerable<DocumentId> documentIds, IEnumerable<string> fields)
            {
                // A null field list is sent as the literal text null, which WithAllFields sends,
                // while an empty list becomes [] for WithoutAnyField; here the fields go in param0
                // and the ids in param1, the reverse of DocumentIds' single slot.
                Parameter0 = fields == null ? "null" : JsonConvert.SerializeObject(fields);
                Parameter1 = JsonConvert.SerializeObject(documentIds.Select(x => x.Id));
            }

            [AliasAs("param0")] public string Parameter0 { get; }

            [AliasAs("param1")] public string Parameter1 { get; }

            public static Fetch WithAllFields(IEnumerable<DocumentId> documentIds)
            {
                return new Fetch(documentIds, null);
            }

            public static Fetch WithAllFields(params DocumentId[] documentIds)
            {
                return new Fetch(documentIds, null);
            }

            public static Fetch WithoutAnyField(IEnumerable<DocumentId> documentIds)
            {
                return new Fetch(documentIds, new List<string>());
            }

            public static Fetch WithoutAnyField(params DocumentId[] documentIds)
            {
                return new Fetch(documentIds, new List<string>());
            }
        }

        public class Search
        {
            /// <summary>
            /// Copies the query text and its key-value parameters unchanged, with no encoding or
            /// checks of its own.
            /// </summary>
            public Search(EvrolixSearchQuery query)
            {
                Parameter0 = query.SearchQuery;
                Parameter1 = query.KeyValueParameters;
            }

            [AliasAs("param0")] public string Parameter0 { get; }

            [AliasAs("param1")] public string Parameter1 { get; }
        }
    }
}
