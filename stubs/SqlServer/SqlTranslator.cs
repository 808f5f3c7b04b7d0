// Stand-in for Microsoft SQL Server (cannot be had here): speaks the TDS subset that System.Data.SqlClient uses and keeps the data in SQLite.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    // Splits T-SQL into tokens (kept as source text) and rewrites one statement for SQLite. Only the
    // forms the callers use are translated: schema.name and [name] become one quoted SQLite name
    // "schema.name" (dbo by default), EXISTS((...)) loses its extra parentheses, and CREATE TABLE
    // column types are mapped.
    internal static class SqlTranslator
    {
        private static readonly Regex TokenPattern = new Regex(
            @"\s+|--[^\n]*|/\*.*?\*/|N?'(?:[^']|'')*'|\[(?:[^\]]|\]\])*\]|""(?:[^""]|"""")*""|[\p{L}_#@][\w@#$]*|\d[\d.]*|<=|>=|<>|!=|.",
            RegexOptions.Singleline | RegexOptions.IgnoreCase);

        private static readonly HashSet<string> TablePositions = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "from", "join", "into", "update", "table" };
        private static readonly HashSet<string> TextTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "nvarchar", "varchar", "nchar", "char", "ntext", "text" };

        public static List<string> Tokenize(string sql)
        {
            return TokenPattern.Matches(sql).Select(m => m.Value)
                .Where(v => !char.IsWhiteSpace(v[0]) && !v.StartsWith("--", StringComparison.Ordinal) && !v.StartsWith("/*", StringComparison.Ordinal))
                .ToList();
        }

        // True when the token is this keyword or symbol; a quoted name never is.
        public static bool Is(this string token, string word) => string.Equals(token, word, StringComparison.OrdinalIgnoreCase);

        public static bool IsString(string token) => token.Length > 1 && token[token.Length - 1] == '\'';

        // The text of a string literal or quoted name; other tokens as they are.
        public static string Unquote(string token)
        {
            int start = token.StartsWith("N'", StringComparison.OrdinalIgnoreCase) ? 1 : 0;
            char open = token[start];
            if (open != '\'' && open != '[' && open != '"')
            {
                return token;
            }
            string close = open == '[' ? "]" : open.ToString();
            return token.Substring(start + 1, token.Length - start - 2).Replace(close + close, close);
        }

        // The index of the parenthesis that closes the one at open.
        public static int MatchParen(List<string> t, int open)
        {
            for (int i = open, depth = 0; i < t.Count; i++)
            {
                depth += t[i] == "(" ? 1 : t[i] == ")" ? -1 : 0;
                if (depth == 0)
                {
                    return i;
                }
            }
            throw new SqlError(102, 1, 15, "Incorrect syntax: missing ')'.");
        }

        // Rewrites one statement for SQLite; schemas are the known schema names (case-insensitive set).
        public static string Translate(List<string> t, ISet<string> schemas)
        {
            var skip = new HashSet<int>();
            for (int i = 0; i + 2 < t.Count; i++)
            {
                if (t[i].Is("exists") && t[i + 1] == "(" && t[i + 2] == "(" && MatchParen(t, i + 2) + 1 == MatchParen(t, i + 1))
                {
                    skip.Add(i + 2);
                    skip.Add(MatchParen(t, i + 2));
                }
            }

            bool createTable = t.Count > 1 && t[0].Is("create") && t[1].Is("table");
            var sb = new StringBuilder();
            for (int i = 0; i < t.Count; i++)
            {
                string prev = i > 0 ? t[i - 1] : "";
                string text = t[i];
                if (skip.Contains(i))
                {
                    continue;
                }
                if (IsString(text))
                {
                    text = text.Substring(text.IndexOf('\''));
                }
                else if (IsName(text) && !(createTable && prev != "(" && prev != "," && ColumnType(t, ref i, ref text)))
                {
                    var parts = new List<string> { Unquote(text) };
                    bool bareWord = parts[0] == text;
                    for (; i + 2 < t.Count && t[i + 1] == "." && IsName(t[i + 2]); i += 2)
                    {
                        parts.Add(Unquote(t[i + 2]));
                        bareWord = false;
                    }
                    text = Identifier(parts, bareWord, prev, schemas);
                }
                sb.Append(text).Append(' ');
            }
            return sb.ToString();
        }

        private static bool IsName(string token) => !IsString(token) && (char.IsLetter(token[0]) || "_#[\"".IndexOf(token[0]) >= 0);

        private static string Identifier(List<string> parts, bool bareWord, string prev, ISet<string> schemas)
        {
            int n = parts.Count;
            if (n >= 2 && schemas.Contains(parts[n - 2]))
            {
                return Quote(parts[n - 2] + "." + parts[n - 1]);
            }
            if (n == 1 && TablePositions.Contains(prev))
            {
                return Quote("dbo." + parts[0]);
            }
            return n == 1 && bareWord ? parts[0] : string.Join(".", parts.ConvertAll(Quote));
        }

        private static string Quote(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

        // Maps a CREATE TABLE column type: int identity(1,1) becomes the SQLite row id; text types
        // lose (max) and compare case-insensitively like SQL Server's default collation. Other types
        // keep their name, so the declared type tells int and uniqueidentifier columns apart.
        private static bool ColumnType(List<string> t, ref int i, ref string text)
        {
            if ((t[i].Is("int") || t[i].Is("bigint")) && i + 1 < t.Count && t[i + 1].Is("identity"))
            {
                i = i + 2 < t.Count && t[i + 2] == "(" ? MatchParen(t, i + 2) : i + 1;
                text = "INTEGER PRIMARY KEY AUTOINCREMENT";
                return true;
            }
            if (!TextTypes.Contains(t[i]))
            {
                return false;
            }
            if (i + 3 < t.Count && t[i + 1] == "(" && t[i + 3] == ")")
            {
                text += t[i + 2].Is("max") ? "" : "(" + t[i + 2] + ")";
                i += 3;
            }
            text += " COLLATE NOCASE";
            return true;
        }
    }
}
