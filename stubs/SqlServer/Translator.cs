// Stands in for SQL Server's T-SQL dialect: rewrites one T-SQL statement into PostgreSQL SQL
// ([names], N'', TOP, ISNULL, GETDATE, CONVERT/CAST types, DATEDIFF/DATEADD, SCOPE_IDENTITY, OUTER APPLY,
// FOR XML PATH(''), CREATE TABLE types and IDENTITY, #temp tables and table variables).
using System.Text;

/// <summary>
/// Rewrites one T-SQL statement into PostgreSQL text. Lex splits the input into Tok items.
/// Translate hands CREATE and ALTER TABLE to their own builders and patches other statements in
/// place. Emit then walks the tokens, recursing into each parenthesised group and swapping known
/// functions and keywords. The token list lives in one field that each Translate call overwrites,
/// while Names, Vars and NewColumns keep growing across calls on the same instance.
/// </summary>
class Tok
{
    public string T; public int K; // 0 space/comment, 1 word, 2 literal, 3 number, 4 punct, 5 quoted name, 6 @variable
    public string L => T.ToLowerInvariant();
    public override string ToString() => T;
}

class Translator
{
    readonly HashSet<string> tableVars; readonly IDictionary<string, string> caseMap;
    public HashSet<string> Vars = new(StringComparer.OrdinalIgnoreCase);
    public Dictionary<string, string> Names = new();      // lower -> as written in this statement
    public Dictionary<string, string> NewColumns = new(); // lower -> as written in CREATE TABLE
    List<Tok> t;

    public Translator(HashSet<string> tableVars, IDictionary<string, string> caseMap) { this.tableVars = tableVars; this.caseMap = caseMap; }

    public string Translate(string sql)
    {
        t = Lex(sql);
        var sig = Enumerable.Range(0, t.Count).Where(i => t[i].K != 0).ToList();
        if (sig.Count >= 3 && t[sig[0]].L == "create" && t[sig[1]].L == "table") return CreateTable(sig[2]);
        if (sig.Count >= 3 && t[sig[0]].L == "alter" && t[sig[1]].L == "table") return AlterTable(sig);
        AliasEquals();
        if (sig.Count >= 2 && t[sig[0]].L == "insert" && t[sig[1]].L != "into") t[sig[0]].T = "insert into";
        if (sig.Count >= 2 && t[sig[0]].L == "delete" && t[sig[1]].L != "from") t[sig[0]].T = "delete from";
        return Emit(0, t.Count);
    }

    // select name = expr  ->  select expr as name
    void AliasEquals()
    {
        for (int s = 0; s < t.Count; s++)
        {
            if (t[s].K != 1 || t[s].L != "select") continue;
            int i = Next(s, t.Count);
            if (Is(i, t.Count, "distinct")) i = Next(i, t.Count);
            if (Is(i, t.Count, "top")) { i = Next(i, t.Count); if (i < t.Count && t[i].T == "(") i = Close(i); i = Next(i, t.Count); }
            int st = i;
            for (; i <= t.Count; i++)
            {
                if (i < t.Count && t[i].T == "(") { i = Close(i); continue; }
                bool end = i >= t.Count || (t[i].K == 1 && t[i].L is "from" or "into" or "where" or "group" or "order" or "union" or "having") || (t[i].K == 4 && t[i].T == ")");
                if (!end && !(t[i].K == 4 && t[i].T == ",")) continue;
                int a = st; while (a < i && t[a].K == 0) a++;
                int b = Next(a, i);
                if (a < i && (t[a].K == 1 || t[a].K == 5) && b < i && t[b].T == "=")
                {
                    var name = t[a].T; t[a].T = ""; t[b].T = "";
                    t.Insert(i, new Tok { T = " as " + name + " ", K = 4 }); i++;
                }
                if (end) break;
                st = i + 1;
            }
        }
    }

    // ---------- lexer ----------
    List<Tok> Lex(string s)
    {
        var r = new List<Tok>(); int i = 0;
        while (i < s.Length)
        {
            char c = s[i]; int st = i;
            if (char.IsWhiteSpace(c)) { while (i < s.Length && char.IsWhiteSpace(s[i])) i++; r.Add(new Tok { T = s[st..i], K = 0 }); }
            else if (c == '-' && i + 1 < s.Length && s[i + 1] == '-') { while (i < s.Length && s[i] != '\n') i++; r.Add(new Tok { T = s[st..i], K = 0 }); }
            else if (c == '/' && i + 1 < s.Length && s[i + 1] == '*') { int e = s.IndexOf("*/", i + 2); i = e < 0 ? s.Length : e + 2; r.Add(new Tok { T = s[st..i], K = 0 }); }
            else if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < s.Length && s[i + 1] == '\''))
            {
                if (c != '\'') { i++; st = i; }
                i++; while (i < s.Length) { if (s[i] == '\'') { if (i + 1 < s.Length && s[i + 1] == '\'') i += 2; else break; } else i++; }
                i++; var lit = s[st..Math.Min(i, s.Length)];
                if (GuidPadded.IsMatch(lit)) lit = "'" + lit.Trim('\'').Trim() + "'"; // SQL Server reads a GUID with spaces around it
                r.Add(new Tok { T = lit, K = 2 });
            }
            else if (c == '[' || c == '"')
            {
                char e = c == '[' ? ']' : '"'; int j = s.IndexOf(e, i + 1); if (j < 0) j = s.Length - 1;
                var name = s[(i + 1)..j]; i = j + 1;
                Names.TryAdd(name.ToLowerInvariant(), name);
                r.Add(new Tok { T = Q(name), K = 5 });
            }
            else if (c == '@' && i + 1 < s.Length && s[i + 1] == '@') { i += 2; while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_')) i++; r.Add(new Tok { T = s[st..i], K = 1 }); }
            else if (c == '@') { i++; while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '#' || s[i] == '$')) i++; r.Add(new Tok { T = s[st..i], K = 6 }); }
            else if (c == '0' && i + 1 < s.Length && (s[i + 1] == 'x' || s[i + 1] == 'X'))
            {
                i += 2; while (i < s.Length && Uri.IsHexDigit(s[i])) i++;
                r.Add(new Tok { T = "'\\x" + s[(st + 2)..i] + "'::bytea", K = 2 });
            }
            else if (char.IsDigit(c) || (c == '.' && i + 1 < s.Length && char.IsDigit(s[i + 1])))
            {
                while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                if (i < s.Length && (s[i] == 'e' || s[i] == 'E') && i + 1 < s.Length && (char.IsDigit(s[i + 1]) || s[i + 1] == '-' || s[i + 1] == '+')) { i += 2; while (i < s.Length && char.IsDigit(s[i])) i++; }
                r.Add(new Tok { T = s[st..i], K = 3 });
            }
            else if (char.IsLetter(c) || c == '_' || c == '#')
            {
                while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '#' || s[i] == '$')) i++;
                var w = s[st..i];
                if (w.StartsWith("#")) r.Add(new Tok { T = Q("tv_" + w.TrimStart('#')), K = 5 });
                else { Names.TryAdd(w.ToLowerInvariant(), w); r.Add(new Tok { T = w, K = 1 }); }
            }
            else
            {
                i++;
                if (i < s.Length && ((c == '<' && (s[i] == '>' || s[i] == '=')) || (c == '>' && s[i] == '=') || (c == '!' && (s[i] == '=' || s[i] == '<' || s[i] == '>')))) i++;
                var p = s[st..i];
                r.Add(new Tok { T = p == "!<" ? ">=" : p == "!>" ? "<=" : p, K = 4 });
            }
        }
        return r;
    }

    public static readonly System.Text.RegularExpressions.Regex GuidPadded = new(@"^'?\s*[0-9a-fA-F]{8}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{12}\s*'?$");
    static string Q(string name) => "\"" + name.ToLowerInvariant().Replace("\"", "\"\"") + "\"";

    // ---------- helpers ----------
    int Next(int i, int end) { i++; while (i < end && t[i].K == 0) i++; return i; }
    int Prev(int i) { i--; while (i >= 0 && t[i].K == 0) i--; return i; }
    bool Is(int i, int end, string w) => i < end && (t[i].K == 1 || t[i].K == 4) && t[i].L == w;
    int Close(int open)
    {
        int d = 0;
        for (int i = open; i < t.Count; i++)
        {
            if (t[i].K != 4) continue;
            if (t[i].T == "(") d++; else if (t[i].T == ")" && --d == 0) return i;
        }
        return t.Count;
    }
    List<(int a, int b)> Args(int open, int close)
    {
        var r = new List<(int, int)>(); int st = open + 1;
        for (int i = open + 1; i < close; i++)
        {
            if (t[i].K == 4 && t[i].T == "(") { i = Close(i); continue; }
            if (t[i].K == 4 && t[i].T == ",") { r.Add((st, i)); st = i + 1; }
        }
        if (close > open + 1) r.Add((st, close));
        return r;
    }
    string Text(int a, int b) => string.Concat(t.Skip(a).Take(b - a).Select(x => x.T)).Trim();

    // a T-SQL type (tokens a..b) as PostgreSQL's
    string MapType(int a, int b)
    {
        int i = a; while (i < b && t[i].K == 0) i++;
        if (i >= b) return "";
        var name = t[i].K == 5 ? t[i].T.Trim('"') : t[i].L;
        int j = Next(i, b); string arg = j < b && t[j].T == "(" ? Text(j + 1, Close(j)).ToLowerInvariant() : null;
        switch (name)
        {
            case "nvarchar": case "varchar": case "nchar": case "char": case "sysname":
                return arg == null ? "varchar" : arg == "max" ? "text" : "varchar(" + arg + ")";
            case "ntext": case "text": case "xml": case "sql_variant": return "text";
            case "int": case "integer": return "int";
            case "tinyint": case "smallint": return "smallint";
            case "bigint": return "bigint";
            case "bit": return "boolean";
            case "datetime": case "datetime2": case "smalldatetime": return "timestamp";
            case "datetimeoffset": return "timestamptz";
            case "date": return "date";
            case "time": return "time";
            case "uniqueidentifier": return "uuid";
            case "float": return "float8";
            case "real": return "real";
            case "money": case "smallmoney": return "numeric(19,4)";
            case "decimal": case "numeric": return arg == null ? "numeric(18,0)" : "numeric(" + arg + ")";
            case "varbinary": case "binary": case "image": case "timestamp": case "rowversion": return "bytea";
        }
        return Text(a, b);
    }

    // ---------- statements ----------
    string CreateTable(int nameTok)
    {
        int open = nameTok; while (open < t.Count && t[open].T != "(") open++;
        var name = Emit(nameTok, open).Trim();
        bool temp = name.StartsWith("\"tv_");
        int close = Close(open);
        var defs = new List<string>();
        foreach (var (a, b) in Args(open, close))
        {
            int i = a; while (i < b && t[i].K == 0) i++;
            var first = t[i].L;
            if (first is "constraint" or "primary" or "unique" or "foreign" or "check" or "index")
            {
                defs.Add(Emit(i, b, true)); continue;
            }
            var col = t[i].K == 5 ? t[i].T.Trim('"') : t[i].L;
            var asWritten = t[i].K == 5 ? Names[col] : t[i].T;
            if (asWritten != col) NewColumns[col] = asWritten;
            int ty = Next(i, b), te = Next(ty, b);
            if (te < b && t[te].T == "(") te = Next(Close(te), b);
            defs.Add(Q(col) + " " + MapType(ty, te) + " " + Emit(te, b, true));
        }
        return "create " + (temp ? "temp " : "") + "table " + name + " (" + string.Join(", ", defs) + ")";
    }

    string AlterTable(List<int> sig)
    {
        // alter table X add constraint N default (v) for col  /  alter table X add col type ...
        int k = 3; while (k < sig.Count && t[sig[k]].L != "add") k++;
        if (k + 1 >= sig.Count) return Emit(0, t.Count, true);
        var table = Emit(sig[2], sig[k]).Trim();
        int d = sig.FindIndex(x => t[x].L == "default"), f = sig.FindIndex(x => t[x].L == "for");
        if (d > 0 && f > d) return "alter table " + table + " alter column " + Emit(sig[f + 1], t.Count).Trim() + " set default " + Emit(sig[d + 1], sig[f]).Trim();
        if (t[sig[k + 1]].L is "constraint" or "primary" or "unique" or "foreign" or "check") return Emit(0, t.Count, true);
        int c = sig[k + 1], ty = Next(c, t.Count), te = Next(ty, t.Count);
        if (te < t.Count && t[te].T == "(") te = Next(Close(te), t.Count);
        var col = t[c].K == 5 ? t[c].T.Trim('"') : t[c].L;
        if ((t[c].K == 5 ? Names[col] : t[c].T) != col) NewColumns[col] = t[c].K == 5 ? Names[col] : t[c].T;
        return "alter table " + table + " add column " + Q(col) + " " + MapType(ty, te) + " " + Emit(te, t.Count, true);
    }

    static readonly Dictionary<string, string> DateParts = new()
    {
        ["year"] = "year", ["yy"] = "year", ["yyyy"] = "year", ["quarter"] = "quarter", ["qq"] = "quarter", ["q"] = "quarter",
        ["month"] = "month", ["mm"] = "month", ["m"] = "month", ["day"] = "day", ["dd"] = "day", ["d"] = "day",
        ["dayofyear"] = "doy", ["dy"] = "doy", ["y"] = "doy", ["week"] = "week", ["wk"] = "week", ["ww"] = "week",
        ["weekday"] = "dow", ["dw"] = "dow", ["hour"] = "hour", ["hh"] = "hour", ["minute"] = "minute", ["mi"] = "minute", ["n"] = "minute",
        ["second"] = "second", ["ss"] = "second", ["s"] = "second", ["millisecond"] = "millisecond", ["ms"] = "millisecond",
    };

    string DateArg(int a, int b)
    {
        var x = Emit(a, b).Trim();
        return x == "0" ? "timestamp '1900-01-01'" : "(" + x + ")::timestamp";
    }

    // ---------- expressions ----------
    // ddl: inside CREATE/ALTER TABLE column definitions
    string Emit(int from, int to, bool ddl = false)
    {
        var sb = new StringBuilder(); string limit = null;
        // (select x from ... for xml path('')) -> string_agg
        int forXml = -1, selectAt = -1, fromAt = -1, orderAt = -1;
        for (int i = from; i < to; i++)
        {
            if (t[i].T == "(") { i = Close(i); continue; }
            if (t[i].K != 1) continue;
            if (t[i].L == "select" && selectAt < 0) selectAt = i;
            else if (t[i].L == "from" && fromAt < 0) fromAt = i;
            else if (t[i].L == "order" && Is(Next(i, to), to, "by")) orderAt = i;
            else if (t[i].L == "for" && Is(Next(i, to), to, "xml")) forXml = i;
        }
        if (forXml > 0 && selectAt >= 0 && fromAt > selectAt)
        {
            int ob = orderAt > fromAt && orderAt < forXml ? orderAt : forXml;
            return Emit(from, selectAt) + "select string_agg((" + Emit(selectAt + 1, fromAt) + ")::text, ''" +
                   (ob < forXml ? " order by " + Emit(Next(Next(ob, to), to), forXml) : "") + ") " + Emit(fromAt, ob);
        }
        for (int i = from; i < to; i++)
        {
            var k = t[i];
            if (k.K == 6)
            {
                var v = k.T.Substring(1);
                if (tableVars.Contains(v)) sb.Append(Q("tv_" + v)); else { Vars.Add(v); sb.Append(k.T); }
                continue;
            }
            if (k.K == 4 && k.T == "(")
            {
                int c = Close(i); sb.Append("(" + Emit(i + 1, c, ddl) + ")"); i = c; continue;
            }
            if (k.K == 4 && k.T == "+" && i > from) { sb.Append(k.T); continue; }
            if (k.K != 1) { sb.Append(k.T); continue; }
            var l = k.L; int n = Next(i, to);
            bool call = n < to && t[n].T == "(";
            if (call)
            {
                int c = Close(n); var a = Args(n, c);
                string A(int x) => Emit(a[x].a, a[x].b).Trim();
                string r = null;
                switch (l)
                {
                    case "count" when !Is(Next(c, t.Count), t.Count, "over"): r = "cast(count(" + Emit(n + 1, c).Trim() + ") as int)"; break;
                    case "isnull": r = "dbo.isnull(" + A(0) + ", " + A(1) + ")"; break;
                    case "getdate": case "sysdatetime": case "current_timestamp": r = "localtimestamp"; break;
                    case "getutcdate": case "sysutcdatetime": r = "(now() at time zone 'utc')"; break;
                    case "newid": r = "gen_random_uuid()"; break;
                    // IDENT_CURRENT's table argument is ignored here and lastval() gives this
                    // session's last sequence value, whereas SQL Server returns that table's last
                    // identity value from any session.
                    case "scope_identity": case "ident_current": r = "cast(lastval() as numeric(38,0))"; break;
                    case "len": r = "length(rtrim(" + A(0) + "))"; break;
                    case "datalength": r = "octet_length(" + A(0) + ")"; break;
                    case "charindex": r = a.Count > 2 ? "(case when strpos(substr(" + A(1) + ", " + A(2) + "), " + A(0) + ") = 0 then 0 else strpos(substr(" + A(1) + ", " + A(2) + "), " + A(0) + ") + " + A(2) + " - 1 end)" : "strpos(" + A(1) + ", " + A(0) + ")"; break;
                    case "stuff": r = "overlay(" + A(0) + " placing " + A(3) + " from " + A(1) + " for " + A(2) + ")"; break;
                    case "space": r = "repeat(' ', " + A(0) + ")"; break;
                    case "replicate": r = "repeat(" + A(0) + ", " + A(1) + ")"; break;
                    case "iif": r = "(case when " + A(0) + " then " + A(1) + " else " + A(2) + " end)"; break;
                    case "year": case "month": case "day": r = "extract(" + l + " from " + DateArg(a[0].a, a[0].b) + ")::int"; break;
                    case "isnumeric": r = "(case when (" + A(0) + ")::text ~ '^\\s*[-+]?[0-9]*\\.?[0-9]+\\s*$' then 1 else 0 end)"; break;
                    case "object_id": r = "dbo.object_id(" + A(0) + ")"; break;
                    case "datepart":
                        {
                            // An unrecognised datepart silently becomes day here, and in DATEADD
                            // and DATEDIFF below, while SQL Server rejects the statement.
                            var p = DateParts.GetValueOrDefault(Text(a[0].a, a[0].b).ToLowerInvariant(), "day");
                            // The weekday is fixed at Sunday = 1 here, whereas SQL Server numbers
                            // it according to SET DATEFIRST.
                            r = p == "dow" ? "(extract(dow from " + DateArg(a[1].a, a[1].b) + ")::int + 1)" : "extract(" + p + " from " + DateArg(a[1].a, a[1].b) + ")::int"; break;
                        }
                    case "dateadd":
                        {
                            var p = DateParts.GetValueOrDefault(Text(a[0].a, a[0].b).ToLowerInvariant(), "day");
                            var unit = p == "quarter" ? "3 months" : p == "week" ? "7 days" : p == "doy" || p == "dow" ? "1 day" : "1 " + p;
                            r = "(" + DateArg(a[2].a, a[2].b) + " + (" + A(1) + ") * interval '" + unit + "')"; break;
                        }
                    case "datediff":
                        {
                            var p = DateParts.GetValueOrDefault(Text(a[0].a, a[0].b).ToLowerInvariant(), "day");
                            string x = DateArg(a[1].a, a[1].b), y = DateArg(a[2].a, a[2].b);
                            string Y(string d) => "extract(year from " + d + ")::int";
                            r = p switch
                            {
                                "year" => "(" + Y(y) + " - " + Y(x) + ")",
                                "quarter" => "((" + Y(y) + " * 4 + extract(quarter from " + y + ")::int) - (" + Y(x) + " * 4 + extract(quarter from " + x + ")::int))",
                                "month" => "((" + Y(y) + " * 12 + extract(month from " + y + ")::int) - (" + Y(x) + " * 12 + extract(month from " + x + ")::int))",
                                "week" => "((((" + y + ")::date - extract(dow from " + y + ")::int) - ((" + x + ")::date - extract(dow from " + x + ")::int)) / 7)",
                                "hour" or "minute" or "second" => "(floor(extract(epoch from date_trunc('" + p + "', " + y + ") - date_trunc('" + p + "', " + x + ")) / " + (p == "hour" ? 3600 : p == "minute" ? 60 : 1) + ")::int)",
                                "millisecond" => "(floor(extract(epoch from " + y + " - " + x + ") * 1000)::bigint)",
                                _ => "((" + y + ")::date - (" + x + ")::date)",
                            };
                            break;
                        }
                    case "convert":
                        {
                            var ty = MapType(a[0].a, a[0].b);
                            if (a.Count > 2 && (ty.StartsWith("varchar") || ty == "text"))
                            {
                                var fmt = Text(a[2].a, a[2].b) switch
                                {
                                    "120" or "20" => "YYYY-MM-DD HH24:MI:SS", "121" or "21" => "YYYY-MM-DD HH24:MI:SS.MS", "23" => "YYYY-MM-DD",
                                    "102" => "YYYY.MM.DD", "111" => "YYYY/MM/DD", "112" => "YYYYMMDD", "108" => "HH24:MI:SS", "126" => "YYYY-MM-DD\"T\"HH24:MI:SS.MS",
                                    "101" => "MM/DD/YYYY", "103" => "DD/MM/YYYY", _ => null
                                };
                                if (fmt != null) { r = "cast(to_char(" + A(1) + ", '" + fmt + "') as " + ty + ")"; break; }
                            }
                            // A CONVERT style outside the table above is ignored and the value is
                            // cast plainly, whereas SQL Server formats by each style it defines,
                            // such as 104 giving dd.mm.yyyy.
                            r = Cast(A(1), ty); break;
                        }
                    case "cast":
                        {
                            int asAt = -1;
                            for (int j = n + 1; j < c; j++) { if (t[j].T == "(") { j = Close(j); continue; } if (t[j].K == 1 && t[j].L == "as") asAt = j; }
                            var inner = Emit(n + 1, asAt).Trim(); var ty = MapType(asAt + 1, c);
                            if (ty == "bytea" && inner == "0") r = "'\\x00000000'::bytea";
                            else if (ty == "uuid" && inner.StartsWith("'\\x")) r = "'00000000-0000-0000-0000-000000000000'::uuid";
                            else r = Cast(inner, ty);
                            break;
                        }
                }
                if (r != null) { sb.Append(r); i = c; continue; }
            }
            switch (l)
            {
                case "top" when t[Prev(i)].K == 1 && (t[Prev(i)].L is "select" or "distinct"):
                    {
                        int c = n;
                        if (t[n].T == "(") { c = Close(n); limit = Emit(n + 1, c).Trim(); } else limit = t[n].T;
                        int p = Next(c, to); i = c;
                        // TOP with PERCENT drops the row limit altogether here, whereas SQL Server
                        // returns that percentage of the rows.
                        if (Is(p, to, "percent")) { limit = null; i = p; }
                        continue;
                    }
                case "@@identity": sb.Append("cast(lastval() as numeric(38,0))"); continue;
                case "@@rowcount": sb.Append("@__rowcount"); Vars.Add("__rowcount"); continue;
                // @@ERROR and @@TRANCOUNT always read 0 here, whereas SQL Server reports the last
                // statement's error number and the count of open transactions.
                case "@@error": case "@@trancount": sb.Append("0"); continue;
                case "getdate": sb.Append(k.T); continue;
                case "with" when call && Is(Next(n, to), to, "nolock"): i = Close(n); continue;
                case "clustered": case "nonclustered": continue;
                // Matching here is always case-insensitive, whereas SQL Server's LIKE follows the
                // collation of the values being compared.
                case "like": sb.Append("ilike"); continue;
                case "asc" when ddl: continue;
                case "identity" when ddl: sb.Append("generated by default as identity"); if (call) i = Close(n); continue;
                case "collate": i = n; continue;
                case "on" when ddl && Is(n, to, "primary"): i = n; continue;
                case "textimage_on": i = n; continue;
                case "with" when ddl && call: i = Close(n); continue;
                case "outer" when Is(n, to, "apply"):
                case "cross" when Is(n, to, "apply"):
                    {
                        int o = Next(n, to); int c = Close(o); int al = Next(c, to);
                        if (Is(al, to, "as")) al = Next(al, to);
                        sb.Append((l == "outer" ? "left join lateral (" : "cross join lateral (") + Emit(o + 1, c) + ") " + t[al].T + (l == "outer" ? " on true" : ""));
                        i = al; continue;
                    }
            }
            sb.Append(k.T);
        }
        if (limit != null) sb.Append(" limit " + limit);
        return sb.ToString();
    }

    static string Cast(string e, string ty) => "cast(" + e + " as " + ty + ")";
}
