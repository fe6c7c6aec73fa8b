// Stand-in for SQL Server used by ImpresionDeKardex's tests and start command: it hands the
// program's SQL to PostgreSQL. This file splits a batch into statements, puts the parameter
// values in as literals and rewrites the few T-SQL forms the program uses that PostgreSQL lacks:
// TOP(n) (to LIMIT n), TOP(100) PERCENT (dropped), [brackets] (dropped), ISNULL( (to COALESCE(),
// CONVERT(VARCHAR, x, 111) (to to_char(x, 'YYYY/MM/DD')) and GETDATE() (to LOCALTIMESTAMP).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SqlServerStandIn
{
    static class TSql
    {
        /// <summary>Index just past the string literal, quoted or bracketed name or comment that
        /// starts at i, or i itself when none starts there.</summary>
        static int SkipQuoted(string s, int i)
        {
            char c = s[i];
            if (c == '\'' || c == '"' || c == '[')
            {
                char close = c == '[' ? ']' : c;
                for (int j = i + 1; j < s.Length; j++)
                {
                    if (s[j] != close) continue;
                    if (j + 1 < s.Length && s[j + 1] == close) { j++; continue; }
                    return j + 1;
                }
                return s.Length;
            }
            if (c == '-' && i + 1 < s.Length && s[i + 1] == '-')
            {
                int j = s.IndexOf('\n', i);
                return j < 0 ? s.Length : j + 1;
            }
            if (c == '/' && i + 1 < s.Length && s[i + 1] == '*')
            {
                int j = s.IndexOf("*/", i + 2, StringComparison.Ordinal);
                return j < 0 ? s.Length : j + 2;
            }
            return i;
        }

        static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '$' || c == '#' || c == '@';

        static int SkipWs(string s, int i)
        {
            while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
            return i;
        }

        static bool At(string s, int i, char c) => i < s.Length && s[i] == c;

        static bool IsBlank(string s)
        {
            for (int i = 0; i < s.Length;)
            {
                int j = SkipQuoted(s, i);
                if (j > i && (s[i] == '-' || s[i] == '/')) { i = j; continue; }
                if (!char.IsWhiteSpace(s[i])) return false;
                i++;
            }
            return true;
        }

        /// <summary>The statements of a batch, split at semicolons outside quotes and comments.
        /// Blank statements are left out.</summary>
        public static List<string> Split(string sql)
        {
            var list = new List<string>();
            int start = 0;
            for (int i = 0; i < sql.Length;)
            {
                int j = SkipQuoted(sql, i);
                if (j > i) { i = j; continue; }
                // Only semicolons end a statement here. Two statements with no semicolon between
                // them stay one, while SQL Server runs them as two.
                if (sql[i] == ';')
                {
                    if (!IsBlank(sql.Substring(start, i - start))) list.Add(sql.Substring(start, i - start));
                    start = i + 1;
                }
                i++;
            }
            if (!IsBlank(sql.Substring(start))) list.Add(sql.Substring(start));
            return list;
        }

        /// <summary>One statement as PostgreSQL should run it.</summary>
        public static string Translate(string statement, IDictionary<string, object> parameters)
        {
            string limit = null;
            string sql = Rewrite(statement, parameters, ref limit);
            return limit == null ? sql : sql + "\nLIMIT " + limit;
        }

        static string Rewrite(string s, IDictionary<string, object> prm, ref string limit)
        {
            var o = new StringBuilder(s.Length + 64);
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                int k = SkipQuoted(s, i);
                if (k > i)
                {
                    // A bracketed name goes out unquoted, so PostgreSQL folds it to lower case,
                    // and a name holding a space or a reserved word no longer parses. SQL Server
                    // takes it as written.
                    if (c == '[') o.Append(s.Substring(i + 1, Math.Max(0, k - i - 2)).Replace("]]", "]"));
                    else o.Append(s, i, k - i);
                    i = k;
                    continue;
                }
                if (c == '@' && i + 1 < s.Length && IsWordChar(s[i + 1]))
                {
                    int j = i + 1;
                    while (j < s.Length && IsWordChar(s[j])) j++;
                    string name = s.Substring(i, j - i);
                    o.Append(prm != null && prm.TryGetValue(name, out object v) ? Literal(v) : name);
                    i = j;
                    continue;
                }
                if (char.IsLetter(c) || c == '_')
                {
                    int j = i;
                    while (j < s.Length && IsWordChar(s[j]) && s[j] != '@') j++;
                    string word = s.Substring(i, j - i);
                    if (i == 0 || (s[i - 1] != '.' && !IsWordChar(s[i - 1])))
                    {
                        int p = SkipWs(s, j);
                        string up = word.ToUpperInvariant();
                        if (up == "GETDATE" && At(s, p, '(') && At(s, SkipWs(s, p + 1), ')'))
                        {
                            // PostgreSQL's LOCALTIMESTAMP keeps the start time of the current
                            // transaction, while SQL Server's GETDATE is taken anew for each
                            // statement.
                            o.Append("LOCALTIMESTAMP");
                            i = SkipWs(s, p + 1) + 1;
                            continue;
                        }
                        if (up == "ISNULL" && At(s, p, '('))
                        {
                            // COALESCE takes the common type of all its arguments, whereas SQL
                            // Server's ISNULL returns the type of its first argument.
                            o.Append("COALESCE");
                            i = j;
                            continue;
                        }
                        if (up == "CONVERT" && At(s, p, '('))
                        {
                            List<string> args = Arguments(s, p, out int close);
                            string type = args != null && args.Count == 3 ? args[0].Trim().ToUpperInvariant() : "";
                            if ((type.StartsWith("VARCHAR") || type.StartsWith("NVARCHAR")) && args[2].Trim() == "111")
                            {
                                o.Append("to_char(").Append(Rewrite(args[1], prm, ref limit)).Append(", 'YYYY/MM/DD')");
                                i = close + 1;
                                continue;
                            }
                        }
                        if (up == "TOP" && At(s, p, '('))
                        {
                            int q = SkipWs(s, p + 1), d = q;
                            while (d < s.Length && char.IsDigit(s[d])) d++;
                            int r = SkipWs(s, d);
                            if (d > q && At(s, r, ')'))
                            {
                                string n = s.Substring(q, d - q);
                                int t = SkipWs(s, r + 1);
                                bool percent = t + 7 <= s.Length && string.Compare(s, t, "PERCENT", 0, 7, StringComparison.OrdinalIgnoreCase) == 0
                                               && (t + 7 == s.Length || !IsWordChar(s[t + 7]));
                                if (percent && n == "100") { i = t + 7; continue; }
                                // The LIMIT goes at the end of the whole statement, so a TOP(n)
                                // inside a subquery limits the outer result, unlike SQL Server,
                                // where it limits the subquery. A TOP written without parentheses
                                // is left as it is.
                                if (!percent) { limit = n; i = r + 1; continue; }
                            }
                        }
                    }
                    o.Append(word);
                    i = j;
                    continue;
                }
                o.Append(c);
                i++;
            }
            return o.ToString();
        }

        /// <summary>The comma-separated arguments inside the parentheses opening at s[open], and
        /// where they close; null when they never close.</summary>
        static List<string> Arguments(string s, int open, out int close)
        {
            var parts = new List<string>();
            int depth = 0, start = open + 1;
            for (int i = open + 1; i < s.Length;)
            {
                int k = SkipQuoted(s, i);
                if (k > i) { i = k; continue; }
                char c = s[i];
                if (c == '(') depth++;
                else if (c == ')' && depth-- == 0)
                {
                    parts.Add(s.Substring(start, i - start));
                    close = i;
                    return parts;
                }
                else if (c == ',' && depth == 0)
                {
                    parts.Add(s.Substring(start, i - start));
                    start = i + 1;
                }
                i++;
            }
            close = -1;
            return null;
        }

        /// <summary>A parameter value as PostgreSQL text. Strings stay untyped quoted literals so
        /// that PostgreSQL types them from context ('001' against an int column is 1), as SQL
        /// Server's implicit conversion does.</summary>
        public static string Literal(object v)
        {
            switch (v)
            {
                case null:
                case DBNull _:
                    return "NULL";
                case string str:
                    return "'" + str.Replace("'", "''") + "'";
                case bool b:
                    return b ? "TRUE" : "FALSE";
                case DateTime dt:
                    return "TIMESTAMP '" + dt.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + "'";
                case double d:
                    if (double.IsNaN(d) || double.IsInfinity(d))
                        return "'" + (double.IsNaN(d) ? "NaN" : d > 0 ? "Infinity" : "-Infinity") + "'::float8";
                    return "(" + d.ToString("R", CultureInfo.InvariantCulture) + "::float8)";
                default:
                    string num = Convert.ToString(v, CultureInfo.InvariantCulture);
                    return num.StartsWith("-") ? "(" + num + ")" : num;
            }
        }
    }
}
