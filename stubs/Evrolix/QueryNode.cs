// Stand-in for the Evrolix search engine (cannot be had here): indexes, searches, reports state and converts linked files, in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Fields = System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>>;

namespace EvrolixStandIn
{
    /// <summary>
    /// A query part: '*' every document, 'T' a term on a field, '&amp;' AND or '|' OR of its children.
    /// </summary>
    public class QueryNode
    {
        private static readonly Regex Word = new Regex(@"[\p{L}\p{N}]+(?:[-_.@'][\p{L}\p{N}]+)*");

        private static readonly Regex Part = new Regex(@"[\p{L}\p{N}]+");

        private static readonly char[] Blanks = { ' ', '\t', '\r', '\n' };

        private readonly Regex _wildcard;

        public QueryNode(char kind, string field = null, string value = null)
        {
            Kind = kind;
            Field = field;
            // Quotes and brackets a user typed around a term are dropped.
            var trimmed = value == null ? null : Regex.Replace(value, @"^[^\p{L}\p{N}*?]+|[^\p{L}\p{N}*?]+$", string.Empty);
            Value = trimmed?.Length > 0 ? trimmed : value;
            if (Value != null && Value.IndexOfAny(new[] { '*', '?' }) >= 0)
            {
                _wildcard = new Regex("^" + Regex.Escape(Value).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline, TimeSpan.FromSeconds(2));
            }
        }

        public char Kind { get; }

        public string Field { get; }

        public string Value { get; }

        public List<QueryNode> Children { get; } = new List<QueryNode>();

        /// <summary>
        /// -1 when the fields do not match, else a score that grows with the matches.
        /// </summary>
        public double Evaluate(Fields fields)
        {
            var count = Kind == 'T' && fields.TryGetValue(Field, out var values) ? values.Sum(v => Spans(v).Count) : 0;
            var scores = Children.Select(c => c.Evaluate(fields)).ToList();
            return Kind == '*' ? 1
                : Kind == 'T' ? (count > 0 ? 1 + Math.Log(count) : -1)
                : Kind == '&' ? (scores.Any(s => s < 0) ? -1 : scores.Sum())
                : scores.Any(s => s >= 0) ? scores.Where(s => s >= 0).Sum() : -1;
        }

        /// <summary>
        /// The terms, highlighted wherever they occur in a hit.
        /// </summary>
        public IEnumerable<QueryNode> Terms()
        {
            return Kind == 'T' ? new[] { this } : Children.SelectMany(c => c.Terms());
        }

        /// <summary>
        /// Where the term occurs in a value as [start, length]: in words (or their parts), else the whole value.
        /// </summary>
        public List<int[]> Spans(string value)
        {
            var spans = new List<int[]>();
            foreach (Match word in Word.Matches(value))
            {
                if (Like(word.Value))
                {
                    spans.Add(new[] { word.Index, word.Length });
                }
                else
                {
                    spans.AddRange(Part.Matches(word.Value).Where(p => p.Length < word.Length && Like(p.Value)).Select(p => new[] { word.Index + p.Index, p.Length }));
                }
            }

            if (spans.Count == 0 && Like(value))
            {
                spans.Add(new[] { 0, value.Length });
            }

            return spans;
        }

        /// <summary>
        /// Snippets of a field's values around the terms matched in it, each wrapped in &lt;em&gt;; at most 3.
        /// </summary>
        public static List<string> Teaser(List<string> values, List<QueryNode> terms)
        {
            var snippets = new List<string>();
            foreach (var value in values ?? new List<string>())
            {
                var spans = new List<int[]>();
                foreach (var span in terms.SelectMany(t => t.Spans(value)).Where(s => s[1] > 0).OrderBy(s => s[0]).ThenByDescending(s => s[1]))
                {
                    if (spans.Count == 0 || span[0] >= spans[^1][0] + spans[^1][1])
                    {
                        spans.Add(span);
                    }
                }

                // Values up to 160 characters are shown whole, else 60 characters (to a blank) around a match.
                for (int i = 0; i < spans.Count && snippets.Count < 3;)
                {
                    var start = value.Length <= 160 || spans[i][0] <= 60 ? 0 : value.LastIndexOfAny(Blanks, spans[i][0] - 60) + 1;
                    var end = value.Length <= 160 ? value.Length : value.IndexOfAny(Blanks, Math.Min(value.Length, spans[i][0] + spans[i][1] + 60));
                    end = end < 0 ? value.Length : end;
                    var text = new StringBuilder();
                    for (var at = start; ; i++)
                    {
                        if (i == spans.Count || spans[i][0] + spans[i][1] > end)
                        {
                            snippets.Add(text.Append(value, at, end - at).ToString().Trim());
                            break;
                        }

                        text.Append(value, at, spans[i][0] - at).Append("<em>").Append(value, spans[i][0], spans[i][1]).Append("</em>");
                        at = spans[i][0] + spans[i][1];
                    }
                }
            }

            return snippets;
        }

        private bool Like(string text)
        {
            return _wildcard?.IsMatch(text) ?? string.Equals(text, Value, StringComparison.OrdinalIgnoreCase);
        }
    }
}
