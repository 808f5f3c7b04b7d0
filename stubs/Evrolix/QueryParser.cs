// Stand-in for the Evrolix search engine (cannot be had here): indexes, searches, reports state and converts linked files, in memory.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace EvrolixStandIn
{
    /// <summary>
    /// Parses field:value, bare terms (on _str.body), AND, OR, parentheses, adjacent parts (AND), * alone
    /// (every document) and * or ? in terms. It never fails: dangling operators and parentheses are skipped.
    /// </summary>
    public class QueryParser
    {
        private readonly List<string> _tokens;

        private int _pos;

        private QueryParser(string text)
        {
            _tokens = Regex.Matches(text ?? string.Empty, @"\(|\)|[^\s)]+").Select(m => m.Value).ToList();
        }

        private string Next => _pos < _tokens.Count ? _tokens[_pos] : null;

        /// <summary>
        /// Gives null for a query with nothing to match.
        /// </summary>
        public static QueryNode Parse(string text)
        {
            return new QueryParser(text).ParseOr(0);
        }

        private QueryNode ParseOr(int depth)
        {
            var node = new QueryNode('|');
            do
            {
                node.Children.Add(ParseAnd(depth));
            }
            while (Take("OR"));
            return Simplify(node);
        }

        private QueryNode ParseAnd(int depth)
        {
            var node = new QueryNode('&');
            while (Next != null && Next != "OR" && (depth == 0 || Next != ")"))
            {
                node.Children.Add(Take(")") || Take("AND") ? null : ParsePrimary(depth));
            }

            return Simplify(node);
        }

        private QueryNode ParsePrimary(int depth)
        {
            var word = _tokens[_pos++];
            var colon = word.IndexOf(':');
            if (word == "(")
            {
                var inner = ParseOr(depth + 1);
                Take(")");
                return inner;
            }

            return word == "*" || word == "*:*" ? new QueryNode('*')
                : colon > 0 ? new QueryNode('T', word.Substring(0, colon), word.Substring(colon + 1))
                : new QueryNode('T', "_str.body", word);
        }

        private bool Take(string token)
        {
            if (Next != token)
            {
                return false;
            }

            _pos++;
            return true;
        }

        private static QueryNode Simplify(QueryNode node)
        {
            node.Children.RemoveAll(c => c == null);
            return node.Children.Count > 1 ? node : node.Children.FirstOrDefault();
        }
    }
}
