// Stand-in for System.Data.SqlClient over SQLite (Mono.Data.Sqlite), for this project's runs on
// machines without SQL Server. Own code, written from the T-SQL the callers send: it splits a batch
// into statements (T-SQL needs no separators), runs the server-administration ones itself and
// rewrites the rest into SQLite's dialect. Column types are declared as ms_<SQL Server type> so that
// Mono.Data.Sqlite hands values back unconverted and SqliteDb types them as SQL Server would.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Data.SqlClient
{
    internal sealed partial class SqliteDb
    {
        /// <summary>K: 0 word, 1 quoted name, 2 string, 3 number, 4 punctuation, 5 SQLite text, 6 hex blob.</summary>
        sealed class Tok
        {
            public readonly int K; public readonly string T;
            public Tok(int k, string t) { K = k; T = t; }
            public override string ToString() => K == 1 ? Q(T) : K == 2 ? Lit(T) : K == 6 ? "X'" + (T.Length % 2 == 1 ? "0" : "") + T + "'" : T;
        }

        static string Q(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";
        static string Lit(string s) => "'" + s.Replace("'", "''") + "'";
        static bool W(Tok t, params string[] words) => t != null && t.K == 0 && words.Any(w => Eq(t.T, w));
        static bool P(Tok t, string p) => t != null && t.K == 4 && t.T == p;
        static Tok At(List<Tok> l, int i) => i >= 0 && i < l.Count ? l[i] : null;
        static string Emit(IEnumerable<Tok> l) => string.Join(" ", l);
        static int Close(List<Tok> l, int open)
        {
            for (int d = 0, i = open; i < l.Count; i++)
                if (P(l[i], "(")) d++;
                else if (P(l[i], ")") && --d == 0) return i;
            return l.Count;
        }
        /// <summary>Splits l[from, to) at commas outside parentheses.</summary>
        static List<List<Tok>> Commas(List<Tok> l, int from, int to)
        {
            var r = new List<List<Tok>> { new List<Tok>() };
            for (int d = 0, i = from; i < to; i++)
            {
                if (P(l[i], "(")) d++; else if (P(l[i], ")")) d--;
                if (d == 0 && P(l[i], ",")) r.Add(new List<Tok>()); else r[r.Count - 1].Add(l[i]);
            }
            return r;
        }

        static readonly Regex DateLiteral = new Regex(@"^(\d{4})(\d\d)(\d\d)( \d\d:\d\d:\d\d(\.\d+)?)$");
        static List<Tok> Lex(string s)
        {
            var l = new List<Tok>();
            for (int i = 0, n = s.Length; i < n;)
            {
                char c = s[i], c1 = i + 1 < n ? s[i + 1] : '\0';
                int st = i;
                if (char.IsWhiteSpace(c)) i++;
                else if (c == '-' && c1 == '-') { while (i < n && s[i] != '\n') i++; }
                else if (c == '/' && c1 == '*') { int e = s.IndexOf("*/", i + 2, StringComparison.Ordinal); i = e < 0 ? n : e + 2; }
                else if (c == '\'' || ((c == 'N' || c == 'n') && c1 == '\''))
                {
                    if (c != '\'') i++;
                    var v = Quoted(s, ref i, '\'');
                    l.Add(new Tok(2, DateLiteral.Replace(v, "$1-$2-$3$4"))); // 'yyyyMMdd HH:mm:ss' -> ISO
                }
                else if (c == '[') l.Add(new Tok(1, Quoted(s, ref i, ']')));
                else if (c == '"') l.Add(new Tok(1, Quoted(s, ref i, '"')));
                else if (c == '0' && (c1 == 'x' || c1 == 'X'))
                {
                    for (i += 2; i < n && Uri.IsHexDigit(s[i]);) i++;
                    l.Add(new Tok(6, s.Substring(st + 2, i - st - 2)));
                }
                else if (char.IsDigit(c) || (c == '.' && char.IsDigit(c1)))
                {
                    while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '.' || ((s[i] == '-' || s[i] == '+') && (s[i - 1] == 'e' || s[i - 1] == 'E')))) i++;
                    l.Add(new Tok(3, s.Substring(st, i - st)));
                }
                else if (char.IsLetter(c) || "_@#$".IndexOf(c) >= 0)
                {
                    while (i < n && (char.IsLetterOrDigit(s[i]) || "_@#$".IndexOf(s[i]) >= 0)) i++;
                    var w = s.Substring(st, i - st);
                    l.Add(w[0] == '#' ? new Tok(1, w) : new Tok(0, w[0] == '@' ? w.ToLowerInvariant() : w)); // @names match case-insensitively
                }
                else
                {
                    var two = "<= >= <> != || == !< !>".Split(' ').Contains(s.Substring(i, Math.Min(2, n - i))) ? 2 : 1;
                    l.Add(new Tok(4, s.Substring(i, two)));
                    i += two;
                }
            }
            return l;
        }

        static string Quoted(string s, ref int i, char close)
        {
            var sb = new StringBuilder();
            for (i++; i < s.Length; sb.Append(s[i++]))
                if (s[i] == close)
                {
                    if (i + 1 < s.Length && s[i + 1] == close) i++;
                    else { i++; break; }
                }
            return sb.ToString();
        }

        static readonly HashSet<string> Starts = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "SELECT", "INSERT", "UPDATE", "DELETE", "CREATE", "ALTER", "DROP", "IF", "SET", "USE", "EXEC", "EXECUTE", "BACKUP", "RESTORE", "DECLARE", "TRUNCATE", "PRINT", "WITH", "GRANT" };

        /// <summary>Splits a batch into statements: at ';' and at statement keywords outside parentheses.</summary>
        static List<List<Tok>> Split(List<Tok> l)
        {
            var res = new List<List<Tok>>();
            List<Tok> cur = null;
            string head = null;
            bool values = false, select = false, set = false;
            for (int i = 0, d = 0; i < l.Count; i++)
            {
                var t = l[i];
                if (d == 0 && P(t, ";")) { cur = null; continue; }
                if (P(t, "(")) d++; else if (P(t, ")")) d--;
                if (d == 0 && t.K == 0 && Starts.Contains(t.T) && cur != null)
                {
                    var prev = cur[cur.Count - 1];
                    var u = t.T.ToUpperInvariant();
                    bool goesOn =
                        u == "WITH" ? !W(At(l, i + 2), "AS") :
                        u == "SET" ? head == "UPDATE" && !set :
                        u == "SELECT" ? W(prev, "UNION", "ALL", "EXCEPT", "INTERSECT", "AS") || (head == "INSERT" && !values && !select) || (head == "WITH" && !select) :
                        u == "DROP" ? head == "ALTER" :
                        W(prev, "ON", "FOR");
                    if (head == "IF") { head = u; goesOn = true; } // the IF's body
                    if (!goesOn) cur = null;
                    else if (head != "IF") { select |= u == "SELECT"; set |= u == "SET"; }
                }
                if (cur == null)
                {
                    res.Add(cur = new List<Tok>());
                    head = t.K == 0 ? t.T.ToUpperInvariant() : "";
                    values = select = set = false;
                }
                if (d == 0) values |= W(t, "VALUES");
                cur.Add(t);
            }
            return res;
        }

        void Run(SqlConnection cn, List<Tok> s, List<SqlParameter> ps, Batch b)
        {
            var h = s[0].K == 0 ? s[0].T.ToUpperInvariant() : "";
            var a1 = At(s, 1);
            switch (h)
            {
                case "IF":
                    int k = 1;
                    for (int d = 0; k < s.Count; k++)
                        if (P(s[k], "(")) d++; else if (P(s[k], ")")) d--;
                        else if (d == 0 && s[k].K == 0 && Starts.Contains(s[k].T)) break;
                    var cond = Query("SELECT CASE WHEN " + Rewrite(s.GetRange(1, k - 1), b)[0] + " THEN 1 ELSE 0 END", ps, b, false);
                    if (k < s.Count && Convert.ToInt64(cond.Rows[0][0]) == 1) Run(cn, s.GetRange(k, s.Count - k), ps, b);
                    return;
                case "SET":
                    // Only FMTONLY is honoured, and every other SET option, such as NOCOUNT or
                    // IDENTITY_INSERT, is ignored here, while SQL Server applies them.
                    if (W(a1, "FMTONLY")) cn.FmtOnly = W(At(s, 2), "ON");
                    return;
                // These statements do nothing here: USE switches no database, EXEC runs no
                // procedure, GRANT gives no permission and PRINT sends no message, unlike SQL
                // Server.
                case "USE": case "EXEC": case "EXECUTE": case "GRANT": case "PRINT": return;
                case "CREATE":
                case "DROP":
                    // Logins, users, roles and schemas are neither created nor dropped, and no
                    // error is raised.
                    if (W(a1, "LOGIN", "USER", "ROLE", "SCHEMA")) return;
                    if (W(a1, "DATABASE") && h == "CREATE") { CreateDatabase(At(s, 2).T); return; }
                    break;
                case "BACKUP":
                    Backup(At(s, 2).T, s.First(t => t.K == 2).T);
                    return;
                case "RESTORE":
                    if (W(a1, "FILELISTONLY")) b.Sets.Add(FileList(s.First(t => t.K == 2).T));
                    else Restore(At(s, 2).T, s.First(t => t.K == 2).T);
                    return;
            }
            bool dml = h == "INSERT" || h == "UPDATE" || h == "DELETE";
            if (cn.FmtOnly && h != "SELECT" && h != "WITH") return;
            foreach (var sql in Rewrite(s, b))
            {
                var r = Query(sql, ps, b, dml, !cn.FmtOnly);
                if (r != null) b.Sets.Add(r);
            }
        }

        List<string> Rewrite(List<Tok> s, Batch b)
        {
            var l = Top(Functions(Names(s), b));
            var h = At(l, 0);
            var a1 = At(l, 1);
            if (W(h, "DELETE") && !W(a1, "FROM")) l.Insert(1, new Tok(0, "FROM"));
            if (W(h, "INSERT") && !W(a1, "INTO")) l.Insert(1, new Tok(0, "INTO"));
            if (W(h, "INSERT") && W(At(l, 3), "VALUES") && l[2].K < 2)
            {
                // SQL Server leaves the IDENTITY column out of a VALUES list without column names.
                var cols = Query("PRAGMA table_info(" + l[2] + ")", new List<SqlParameter>(), b, false).Rows;
                if (cols.Any(c => Convert.ToInt32(c[5]) == 1 && Eq((string)c[2], "INTEGER")))
                    l.Insert(3, new Tok(5, "(" + string.Join(", ", cols.Where(c => Convert.ToInt32(c[5]) != 1).Select(c => Q((string)c[1]))) + ")"));
            }
            if (W(h, "CREATE") && W(a1, "TABLE")) return CreateTable(l);
            // Constraints listed in ALTER TABLE ... ADD are skipped, so they are not added as SQL
            // Server would add them.
            if (W(h, "ALTER") && W(a1, "TABLE") && W(At(l, 3), "ADD"))
                return Commas(l, 4, l.Count).Where(c => c.Count > 0 && !W(c[0], "CONSTRAINT"))
                    .Select(c => "ALTER TABLE " + l[2] + " ADD COLUMN " + Column(c, true, out _)).ToList();
            int ix = l.FindIndex(t => W(t, "INDEX"));
            if ((W(h, "CREATE") || W(h, "DROP")) && ix > 0 && ix < 3)
            {
                // SQLite's index names are per database, SQL Server's per table: store them as table$index.
                int on = l.FindIndex(t => W(t, "ON"));
                if (on > 0) { l[ix + 1] = new Tok(1, l[on + 1].T + "$" + l[ix + 1].T); if (W(h, "DROP")) l.RemoveRange(on, l.Count - on); }
                else if (P(At(l, ix + 2), ".")) { l[ix + 1] = new Tok(1, l[ix + 1].T + "$" + l[ix + 3].T); l.RemoveRange(ix + 2, 2); }
            }
            return new List<string> { Emit(l) };
        }

        /// <summary>Dotted names: catalog views, db.dbo.T (attaching another database's file), dbo.T.</summary>
        List<Tok> Names(List<Tok> s)
        {
            var o = new List<Tok>();
            for (int i = 0; i < s.Count; i++)
            {
                if (s[i].K > 1) { o.Add(s[i]); continue; }
                var parts = new List<string> { s[i].T };
                int j = i;
                while (P(At(s, j + 1), "."))
                    if (At(s, j + 2)?.K <= 1) { parts.Add(s[j + 2].T); j += 2; }
                    else if (P(At(s, j + 2), ".")) { parts.Add(""); j++; }
                    else break;
                int n = parts.Count;
                if (n == 1 && !Eq(parts[0], "sysdatabases")) { o.Add(s[i]); continue; }
                i = j;
                if (n >= 2 && (Eq(parts[n - 2], "sys") || Eq(parts[n - 2], "INFORMATION_SCHEMA")))
                    o.Add(new Tok(5, Catalog(parts[n - 2].ToLowerInvariant() + "." + parts[n - 1].ToLowerInvariant(), n > 2 ? parts[n - 3] : null)));
                else if (Eq(parts[n - 1], "sysdatabases")) o.Add(new Tok(5, Catalog("sys.databases", null)));
                else if (n == 3 && (Eq(parts[1], "dbo") || parts[1] == ""))
                    o.Add(Eq(parts[0], Name) ? new Tok(1, parts[2]) : new Tok(5, Attach(parts[0]) + "." + Q(parts[2])));
                else
                {
                    int from = Eq(parts[0], "dbo") && n > 1 ? 1 : 0;
                    for (int k = from; k < n; k++) { if (k > from) o.Add(new Tok(4, ".")); o.Add(new Tok(1, parts[k])); }
                }
            }
            return o;
        }

        string Attach(string db)
        {
            var f = FileOf(Folder, db);
            if (!IO.File.Exists(f)) throw new SqlException("Database '" + db + "' does not exist. Make sure that the name is entered correctly.");
            var alias = Path.GetFileNameWithoutExtension(f);
            if (Eq(alias, Name)) return "main";
            if (attached.Add(alias))
                try { NonQuery("ATTACH DATABASE " + Lit(f) + " AS " + Q(alias)); }
                catch { attached.Remove(alias); throw; }
            return Q(alias);
        }

        /// <summary>sys.* and INFORMATION_SCHEMA views as SQLite subqueries over a schema's sqlite_master.</summary>
        string Catalog(string view, string db)
        {
            if (view == "sys.databases")
                return "(" + string.Join(" UNION ALL ", Databases(Folder).Select((d, k) => "SELECT " + Lit(d) + " COLLATE NOCASE AS name, " + (k + 1) + " AS database_id")) + ")";
            // No principals are ever listed, though SQL Server always has dbo among them.
            if (view == "sys.database_principals") return "(SELECT NULL AS name, NULL AS type, NULL AS principal_id WHERE 0)";
            var sc = db == null ? "main" : Attach(db);
            var m = sc + ".sqlite_master";
            const string user = " AND name NOT LIKE 'sqlite%'";
            switch (view)
            {
                case "sys.tables": return "(SELECT name COLLATE NOCASE AS name, rowid AS object_id, 'U' AS type FROM " + m + " WHERE type = 'table'" + user + ")";
                case "sys.views": return "(SELECT name COLLATE NOCASE AS name, rowid AS object_id, 'V' AS type FROM " + m + " WHERE type = 'view'" + user + ")";
                // Only tables and views appear in sys.objects here, while SQL Server also lists
                // constraints, procedures and other objects.
                case "sys.objects": return "(SELECT name COLLATE NOCASE AS name, rowid AS object_id, CASE type WHEN 'view' THEN 'V' ELSE 'U' END AS type FROM " + m + " WHERE type IN ('table', 'view')" + user + ")";
                case "sys.indexes":
                    return "(SELECT substr(i.name, instr(i.name, '$') + 1) COLLATE NOCASE AS name, t.rowid AS object_id FROM " + m + " i JOIN " + m +
                           " t ON t.name = i.tbl_name AND t.type = 'table' WHERE i.type = 'index')";
                case "information_schema.tables":
                    return "(SELECT " + Lit(db ?? Name) + " AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, name COLLATE NOCASE AS TABLE_NAME, CASE type WHEN 'view' THEN 'VIEW' ELSE 'BASE TABLE' END AS TABLE_TYPE FROM " + m +
                           " WHERE type IN ('table', 'view')" + user + ")";
                case "information_schema.columns":
                    const string t0 = "lower(CASE WHEN p.type LIKE 'ms\\_%' ESCAPE '\\' THEN substr(p.type, 4) ELSE p.type END)";
                    const string t1 = "trim(CASE WHEN instr(" + t0 + ", '(') > 0 THEN substr(" + t0 + ", 1, instr(" + t0 + ", '(') - 1) ELSE " + t0 + " END)";
                    return "(SELECT " + Lit(db ?? Name) + " AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, m.name COLLATE NOCASE AS TABLE_NAME, p.name COLLATE NOCASE AS COLUMN_NAME, p.cid + 1 AS ORDINAL_POSITION, " +
                           "CASE WHEN p.\"notnull\" OR p.pk THEN 'NO' ELSE 'YES' END AS IS_NULLABLE, CASE " + t1 + " WHEN 'integer' THEN 'int' ELSE " + t1 + " END AS DATA_TYPE FROM " + m +
                           " m JOIN pragma_table_info(m.name, " + Lit(sc.Trim('"')) + ") p WHERE m.type IN ('table', 'view') AND m.name NOT LIKE 'sqlite%')";
            }
            throw new SqlException("Invalid object name '" + view + "'.");
        }

        static readonly string[] Hints = { "NOLOCK", "READUNCOMMITTED", "ROWLOCK", "UPDLOCK", "HOLDLOCK", "NOWAIT", "READPAST", "TABLOCK", "TABLOCKX", "PAGLOCK", "XLOCK" };

        /// <summary>Table hints, functions, COLLATE, CLUSTERED, (max), DATEDIFF, SCOPE_IDENTITY, OBJECT_ID.</summary>
        List<Tok> Functions(List<Tok> s, Batch b)
        {
            var o = new List<Tok>();
            for (int i = 0; i < s.Count; i++)
            {
                Tok t = s[i], n1 = At(s, i + 1), n2 = At(s, i + 2);
                bool call = P(n1, "(");
                // Table hints are dropped, and so are COLLATE clauses other than SQLite's own
                // three collations, so comparisons do not follow the named collation as in SQL
                // Server; len also becomes SQLite's length, which counts trailing spaces that SQL
                // Server's LEN leaves out.
                if ((W(t, "WITH") && call && W(n2, Hints)) || (P(t, "(") && W(n1, Hints) && P(n2, ")"))) i = Close(s, W(t, "WITH") ? i + 1 : i);
                else if (W(t, "COLLATE") && !W(n1, "NOCASE", "BINARY", "RTRIM") || W(t, "CLUSTERED", "NONCLUSTERED")) i += W(t, "COLLATE") ? 1 : 0;
                else if (W(t, "max") && P(At(s, i - 1), "(") && P(n1, ")")) o.Add(new Tok(3, "-1"));
                else if (W(t, "isnull") && call) o.Add(new Tok(0, "ifnull"));
                else if (W(t, "len") && call) o.Add(new Tok(0, "length"));
                else if (W(t, "getdate") && call && P(n2, ")")) { o.Add(new Tok(5, "datetime('now', 'localtime')")); i += 2; }
                else if ((W(t, "SCOPE_IDENTITY") && call && P(n2, ")")) || W(t, "@@IDENTITY"))
                {
                    // Both SCOPE_IDENTITY() and @@IDENTITY become the rowid of the last INSERT
                    // earlier in this same batch, or NULL, whereas SQL Server's @@IDENTITY keeps
                    // the session's last identity across batches.
                    o.Add(new Tok(5, b.LastId?.ToString() ?? "NULL"));
                    if (call) i += 2;
                }
                else if (W(t, "OBJECT_ID") && call)
                {
                    int c = Close(s, i + 1);
                    var arg = s.GetRange(i + 2, c - i - 2);
                    var name = arg.Count == 1 && arg[0].K == 2 ? Lit(Regex.Replace(arg[0].T, @"^(\[?dbo\]?\.)|[\[\]]", "")) : Emit(Functions(arg, b));
                    o.Add(new Tok(5, "(SELECT rowid FROM main.sqlite_master WHERE type IN ('table', 'view') AND name = " + name + " COLLATE NOCASE)"));
                    i = c;
                }
                else if (W(t, "DATEDIFF") && call)
                {
                    int c = Close(s, i + 1);
                    var a = Commas(s, i + 2, c).Select(x => Emit(Functions(x, b))).ToList();
                    o.Add(new Tok(5, DateDiff(a[0].ToLowerInvariant(), a[1], a[2])));
                    i = c;
                }
                else o.Add(t);
            }
            return o;
        }

        static string DateDiff(string unit, string a, string b)
        {
            string Part(string f, string x) => "CAST(strftime('" + f + "', " + x + ") AS INTEGER)";
            switch (unit)
            {
                case "year": case "yy": case "yyyy": return "(" + Part("%Y", b) + " - " + Part("%Y", a) + ")";
                case "month": case "mm": case "m": return "((" + Part("%Y", b) + " - " + Part("%Y", a) + ") * 12 + " + Part("%m", b) + " - " + Part("%m", a) + ")";
                case "hour": case "hh": return "CAST(round((julianday(strftime('%Y-%m-%d %H:00:00', " + b + ")) - julianday(strftime('%Y-%m-%d %H:00:00', " + a + "))) * 24) AS INTEGER)";
                case "minute": case "mi": case "n": return "CAST(round((julianday(strftime('%Y-%m-%d %H:%M:00', " + b + ")) - julianday(strftime('%Y-%m-%d %H:%M:00', " + a + "))) * 1440) AS INTEGER)";
                case "second": case "ss": case "s": return "CAST(round((julianday(" + b + ") - julianday(" + a + ")) * 86400) AS INTEGER)";
                // Any unit not listed above, such as week, quarter or millisecond, is counted in
                // days here, unlike SQL Server.
                default: return "CAST(julianday(date(" + b + ")) - julianday(date(" + a + ")) AS INTEGER)";
            }
        }

        /// <summary>SELECT [DISTINCT] TOP n ... becomes SELECT ... LIMIT n at the end of that SELECT's parentheses.</summary>
        static List<Tok> Top(List<Tok> l)
        {
            for (int i = 0; i < l.Count; i++)
            {
                if (!W(l[i], "SELECT")) continue;
                int j = W(At(l, i + 1), "DISTINCT", "ALL") ? i + 2 : i + 1;
                if (!W(At(l, j), "TOP")) continue;
                int c = P(At(l, j + 1), "(") ? Close(l, j + 1) : j + 1;
                var n = Emit(l.GetRange(j + 1, c - j));
                l.RemoveRange(j, c - j + 1);
                int e = j;
                for (int d = 0; e < l.Count; e++)
                    if (P(l[e], "(")) d++;
                    else if (P(l[e], ")") && d-- == 0) break;
                l.Insert(e, new Tok(5, "LIMIT " + n));
            }
            return l;
        }

        /// <summary>CREATE TABLE: IDENTITY key as INTEGER PRIMARY KEY AUTOINCREMENT, types as ms_type, text NOCASE.</summary>
        List<string> CreateTable(List<Tok> l)
        {
            int p = l.FindIndex(t => P(t, "("));
            var name = l[p - 1];
            var defs = new List<List<Tok>>();
            foreach (var d in Commas(l, p + 1, Close(l, p)).Where(d => d.Count > 0))
            {
                // A column written without a comma before a table constraint: split them.
                int k = d.FindIndex(1, t => W(t, "CONSTRAINT"));
                if (k > 0 && W(d[0], "CONSTRAINT")) k = -1;
                if (k > 0) { defs.Add(d.GetRange(0, k)); defs.Add(d.GetRange(k, d.Count - k)); } else defs.Add(d);
            }
            string identity = null;
            var cols = new List<string>();
            foreach (var d in defs.Where(d => !W(d[0], Constraints))) { cols.Add(Column(d, false, out var id)); identity = identity ?? id; }
            cols.AddRange(defs.Where(d => W(d[0], Constraints) && !(identity != null && d.Any(t => W(t, "PRIMARY")))).Select(Emit));
            bool temp = name.K == 1 && name.T.StartsWith("#");
            var create = "CREATE " + (temp ? "TEMP " : "") + "TABLE " + name + " (" + string.Join(", ", cols) + ")";
            // Temporary tables live on the one SQLite connection shared by every SqlConnection to
            // the database, so all of them see the same #table, and creating one that exists
            // silently replaces it. SQL Server keeps #tables per session and fails on a duplicate
            // name.
            return temp ? new List<string> { "DROP TABLE IF EXISTS temp." + name, create } : new List<string> { create };
        }

        static readonly string[] Constraints = { "CONSTRAINT", "PRIMARY", "UNIQUE", "FOREIGN", "CHECK" };
        static readonly string[] TextTypes = { "nvarchar", "varchar", "nchar", "char", "text", "ntext", "sysname", "xml", "uniqueidentifier" };

        static string Column(List<Tok> d, bool alter, out string identity)
        {
            identity = null;
            var name = d[0].ToString();
            if (d.Count < 2 || d[1].K != 0) return Emit(d);
            int i = 2;
            var type = "ms_" + d[1].T.ToLowerInvariant();
            if (P(At(d, 2), "(")) { i = Close(d, 2) + 1; type += "(" + string.Join(",", d.GetRange(3, i - 4).Where(t => !P(t, ","))) + ")"; }
            var rest = d.Skip(i).ToList();
            int id = rest.FindIndex(t => W(t, "IDENTITY"));
            if (id >= 0)
            {
                // The IDENTITY seed and increment are ignored: keys come from SQLite's
                // AUTOINCREMENT, which starts at 1 and steps by 1, where SQL Server honours
                // IDENTITY(seed, increment).
                if (!alter) { identity = name; return name + " INTEGER PRIMARY KEY AUTOINCREMENT"; }
                // A column added by ALTER TABLE loses IDENTITY, and its existing rows are left
                // NULL, while SQL Server numbers them.
                rest.RemoveRange(id, P(At(rest, id + 1), "(") ? Close(rest, id + 1) - id + 1 : 1);
            }
            if (alter && !rest.Any(t => W(t, "DEFAULT")))
                for (int k = rest.FindIndex(t => W(t, "NOT")); k >= 0 && W(At(rest, k + 1), "NULL"); k = rest.FindIndex(t => W(t, "NOT"))) rest.RemoveAt(k);
            var collate = TextTypes.Contains(d[1].T.ToLowerInvariant()) ? " COLLATE NOCASE" : "";
            return name + " " + type + collate + (rest.Count > 0 ? " " + Emit(rest) : "");
        }
    }
}
