// Stand-in for SQL Server: translates one T-SQL statement, token by token, into PostgreSQL SQL.
// Names are folded to lower case (PostgreSQL folds unquoted names too, so tables and columns stay
// case-insensitive), #temp tables become TEMP tables, variables become $n parameters (through a
// callback of the interpreter), and T-SQL functions, types and clauses get their PostgreSQL forms.
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>
    /// Every translation works on the token list in _t, and any PIVOT clauses in it are first
    /// rewritten into grouped CASE queries. Statement sends DDL, and DML that needs reshaping, to
    /// dedicated builders; everything else goes through Tr. Tr walks a token range and lets EmitOne
    /// consume either one token or a whole construct, such as a function call, a TOP clause or a
    /// hint list, and EmitOne returns the next index. Put joins the emitted pieces with single
    /// spaces, except next to brackets, commas and dots. CreatedTemp is set as a side effect of
    /// emission, so callers read it only after translation has finished.
    /// </summary>
    internal sealed class Translator
    {
        private static readonly HashSet<string> Reserved = new HashSet<string>(
            ("all analyse analyze and any array as asc asymmetric both case cast check collate column constraint create " +
             "current_catalog current_date current_role current_time current_timestamp current_user default deferrable desc " +
             "distinct do else end except false fetch for foreign from grant group having in initially intersect into lateral " +
             "leading limit localtime localtimestamp not null offset on only or order placing primary references returning " +
             "select session_user some symmetric table then to trailing true union unique user using variadic when where window " +
             "with authorization binary collation concurrently cross current_schema freeze full ilike inner is isnull join left " +
             "like natural notnull outer overlaps right similar tablesample verbose").Split(' '));

        private static readonly HashSet<string> Hints = new HashSet<string>(
            ("NOLOCK ROWLOCK UPDLOCK HOLDLOCK READPAST TABLOCK TABLOCKX XLOCK PAGLOCK READUNCOMMITTED READCOMMITTED " +
             "REPEATABLEREAD SERIALIZABLE NOWAIT NOEXPAND FORCESEEK FORCESCAN").Split(' '));

        private static readonly HashSet<string> Functions = new HashSet<string>(
            ("ISNULL LEN DATALENGTH CHARINDEX IIF GETDATE SYSDATETIME CURRENT_TIMESTAMP YEAR MONTH DAY " +
             "DATEPART DATEADD DATEDIFF CONVERT CAST TRY_CAST TRY_CONVERT COUNT COUNT_BIG SUM OBJECT_ID SCOPE_IDENTITY " +
             "IDENT_CURRENT SERVERPROPERTY DB_NAME REPLICATE ROUND CHAR").Split(' '));

        private const string Now = "CAST(statement_timestamp() AS timestamp(3))";

        private readonly List<Token> _t;
        private readonly Func<Token, string> _variable;

        /// <summary>The #temp table this statement creates, if any (lower case, with its #).</summary>
        public string CreatedTemp;

        private Translator(List<Token> tokens, Func<Token, string> variable)
        {
            _t = RewritePivots(tokens);
            _variable = variable;
        }

        /// <summary>Translates an expression or a query.</summary>
        public static string Expression(List<Token> tokens, Func<Token, string> variable)
        {
            var tr = new Translator(tokens, variable);
            return tr.Tr(0, tr._t.Count);
        }

        /// <summary>Translates one statement; DDL may need more than one PostgreSQL statement.</summary>
        public static List<string> Statement(List<Token> tokens, Func<Token, string> variable, out string createdTemp)
        {
            var tr = new Translator(tokens, variable);
            var result = tr.Statement();
            createdTemp = tr.CreatedTemp;
            return result;
        }

        private List<string> Statement()
        {
            int n = _t.Count;
            var first = _t[0];
            if (first.Is("CREATE") || first.Is("ALTER"))
            {
                int k = 1;
                if (_t[k].Is("OR"))
                {
                    k += 2;
                }
                if (_t[k].Is("TABLE"))
                {
                    return first.Is("CREATE") ? CreateTable(k + 1) : AlterTable(k + 1);
                }
                if (_t[k].Is("VIEW"))
                {
                    string name = Tr(k + 1, k + 2 + (k + 2 < n && _t[k + 2].IsSym(".") ? 2 : 0));
                    var view = new List<string>();
                    if (k > 1 || first.Is("ALTER"))
                    {
                        view.Add("DROP VIEW IF EXISTS " + name);
                    }
                    view.Add("CREATE VIEW " + Tr(k + 1, n));
                    return view;
                }
                if (first.Is("CREATE") && _t.Skip(k).TakeWhile(x => !x.Is("ON")).Any(x => x.Is("INDEX")))
                {
                    return new List<string> { CreateIndex(k) };
                }
            }
            if (first.Is("DROP") && n > 2 && _t[1].Is("INDEX"))
            {
                int k = _t[2].Is("IF") ? 4 : 2;
                int on = _t.FindIndex(x => x.Is("ON"));
                string table = on > 0 ? NameOf(_t[n - 1]) : NameOf(_t[k]);
                string index = NameOf(_t[on > 0 ? k : n - 1]);
                return new List<string> { "DROP INDEX IF EXISTS " + Ident(table + "__" + index) };
            }
            if (first.Is("DROP") && (_t[1].Is("TABLE") || _t[1].Is("VIEW")))
            {
                // CASCADE also drops dependent views and foreign keys, unlike SQL Server, which
                // refuses to drop a table referenced by a foreign key and leaves dependent views
                // in place.
                return new List<string> { Tr(0, n) + " CASCADE" };
            }
            if (first.Is("INSERT") && !_t[1].Is("INTO"))
            {
                return new List<string> { "INSERT INTO " + Tr(1, n) };
            }
            if (first.Is("DELETE") && !_t[1].Is("FROM"))
            {
                int from = IndexAtDepth0(1, n, "FROM");
                return new List<string> { from > 0 ? "DELETE " + Tr(from, n) : "DELETE FROM " + Tr(1, n) };
            }
            if (first.Is("UPDATE"))
            {
                return new List<string> { Update() };
            }
            return new List<string> { Tr(0, n) };
        }

        // ---- emission ----

        private string Tr(int s, int e)
        {
            var sb = new StringBuilder();
            for (int i = s; i < e;)
            {
                i = EmitOne(i, e, sb);
            }
            return sb.ToString();
        }

        private static void Put(StringBuilder sb, string s)
        {
            if (sb.Length > 0 && s.Length > 0)
            {
                char last = sb[sb.Length - 1];
                bool tight = s[0] == ',' || s[0] == ')' || (s[0] == '.' && !(s.Length > 1 && char.IsDigit(s[1])));
                if (last != '(' && last != '.' && last != ' ' && !tight)
                {
                    sb.Append(' ');
                }
            }
            sb.Append(s);
        }

        private int EmitOne(int i, int e, StringBuilder sb)
        {
            var t = _t[i];
            switch (t.Kind)
            {
                case TokenKind.Quoted:
                    Put(sb, Ident(t.Value));
                    return i + 1;
                case TokenKind.Variable:
                    string v = _variable(t);
                    bool isNull = i + 1 < e && _t[i + 1].Is("IS") && v.StartsWith("$");
                    Put(sb, isNull ? "CAST(" + v + " AS text)" : v);
                    return i + 1;
                case TokenKind.String:
                    Put(sb, Literal(t.Value));
                    return i + 1;
                case TokenKind.Binary:
                    Put(sb, "'\\x" + t.Text.Substring(2) + "'::bytea");
                    return i + 1;
                case TokenKind.Number:
                    Put(sb, t.Text);
                    return i + 1;
                case TokenKind.Symbol:
                    // A parenthesised table hint list is dropped and has no effect here, whereas
                    // SQL Server applies its locking and index choices.
                    if (t.Text == "(" && IsHint(i))
                    {
                        return Match(i) + 1;
                    }
                    Put(sb, t.Text == "!<" ? ">=" : t.Text == "!>" ? "<=" : t.Text);
                    return i + 1;
            }
            string u = t.Upper;
            bool call = i + 1 < e && _t[i + 1].IsSym("(");
            if (call && Functions.Contains(u))
            {
                return Function(i, sb);
            }
            switch (u)
            {
                case "SELECT":
                    return Select(i, e, sb);
                case "WITH" when call && IsHint(i + 1):
                // OPTION query hints are discarded, unlike SQL Server, which applies them.
                case "OPTION" when call:
                    return Match(i + 1) + 1;
                case "INTO" when !(i > 0 && (_t[i - 1].Is("INSERT") || _t[i - 1].Is("MERGE"))):
                    bool temp = i + 1 < e && _t[i + 1].Text.StartsWith("#") && !_t[i + 1].Text.StartsWith("##");
                    if (temp)
                    {
                        CreatedTemp = _t[i + 1].Text.ToLowerInvariant();
                    }
                    Put(sb, temp ? "INTO TEMP" : "INTO");
                    return i + 1;
                case "LIKE":
                    Put(sb, "ILIKE");
                    return i + 1;
                case "CURRENT_TIMESTAMP":
                    Put(sb, Now);
                    return i + 1;
            }
            Put(sb, t.Text.StartsWith("#") ? Ident(t.Text) : t.Text);
            return i + 1;
        }

        /// <summary>SELECT [DISTINCT] TOP (n) ... becomes SELECT [DISTINCT] ... LIMIT n.</summary>
        private int Select(int i, int e, StringBuilder sb)
        {
            Put(sb, "SELECT");
            int j = i + 1;
            if (j < e && (_t[j].Is("DISTINCT") || _t[j].Is("ALL")))
            {
                Put(sb, _t[j++].Text);
            }
            if (j >= e || !_t[j].Is("TOP"))
            {
                return j;
            }
            j++;
            string limit;
            if (_t[j].IsSym("("))
            {
                int close = Match(j);
                limit = Tr(j + 1, close);
                j = close + 1;
            }
            else
            {
                limit = Tr(j, j + 1);
                j++;
            }
            // With PERCENT no LIMIT is emitted at all, so every row is returned, unlike SQL
            // Server, which returns only that percentage of the rows.
            if (j < e && _t[j].Is("PERCENT"))
            {
                limit = null;
                j++;
            }
            // WITH TIES is skipped, so rows that tie with the last one are cut off by the plain
            // LIMIT, unlike SQL Server, which includes them.
            if (j + 1 < e && _t[j].Is("WITH") && _t[j + 1].Is("TIES"))
            {
                j += 2;
            }
            int end = j;
            for (int depth = 0; end < e; end++)
            {
                if (_t[end].IsSym("("))
                {
                    depth++;
                }
                else if (_t[end].IsSym(")") && depth-- == 0)
                {
                    break;
                }
            }
            Put(sb, Tr(j, end));
            if (limit != null)
            {
                Put(sb, "LIMIT " + limit);
            }
            return end;
        }

        private bool IsHint(int open)
        {
            int close = Match(open);
            if (close == open + 1)
            {
                return false;
            }
            for (int k = open + 1; k < close; k++)
            {
                if (_t[k].Is("INDEX"))
                {
                    k = _t[k + 1].IsSym("(") ? Match(k + 1) : k + 2;
                }
                else if (!_t[k].IsSym(",") && !(_t[k].Kind == TokenKind.Word && Hints.Contains(_t[k].Upper)))
                {
                    return false;
                }
            }
            return true;
        }

        private int Match(int open) => Match(_t, open);

        private static int Match(List<Token> t, int open)
        {
            int depth = 0;
            for (int k = open; k < t.Count; k++)
            {
                if (t[k].IsSym("("))
                {
                    depth++;
                }
                else if (t[k].IsSym(")") && --depth == 0)
                {
                    return k;
                }
            }
            throw new SqlServerError("Incorrect syntax: missing ')'.", 102);
        }

        /// <summary>The argument ranges of a parenthesised list, split on commas at its own level.</summary>
        private List<(int s, int e)> Args(int open)
        {
            var result = new List<(int, int)>();
            int close = Match(open);
            int start = open + 1;
            for (int k = start, depth = 0; k <= close; k++)
            {
                if (_t[k].IsSym("("))
                {
                    depth++;
                }
                else if (_t[k].IsSym(")"))
                {
                    depth--;
                }
                if ((depth == 0 && _t[k].IsSym(",")) || k == close)
                {
                    if (k > start)
                    {
                        result.Add((start, k));
                    }
                    start = k + 1;
                }
            }
            return result;
        }

        private int IndexAtDepth0(int s, int e, string word)
        {
            for (int k = s, depth = 0; k < e; k++)
            {
                if (_t[k].IsSym("("))
                {
                    depth++;
                }
                else if (_t[k].IsSym(")"))
                {
                    depth--;
                }
                else if (depth == 0 && _t[k].Is(word))
                {
                    return k;
                }
            }
            return -1;
        }

        public static string Ident(string name)
        {
            string n = name.ToLowerInvariant();
            bool plain = n.Length > 0 && (char.IsLetter(n[0]) || n[0] == '_') && n.All(c => char.IsLetterOrDigit(c) || c == '_') && !Reserved.Contains(n);
            return plain ? n : "\"" + n.Replace("\"", "\"\"") + "\"";
        }

        public static string Literal(string value) => "'" + value.Replace("'", "''") + "'";

        private static string NameOf(Token t) => t.Kind == TokenKind.Quoted ? t.Value.ToLowerInvariant() : t.Text.ToLowerInvariant();

        // ---- functions ----

        private int Function(int i, StringBuilder sb)
        {
            string name = _t[i].Upper;
            int open = i + 1;
            int close = Match(open);
            var a = Args(open);
            string A(int k) => Tr(a[k].s, a[k].e);
            string Part() => DatePart(_t[a[0].s].Text);
            string All() => Tr(open + 1, close);
            string text;
            switch (name)
            {
                // TRY_CONVERT and TRY_CAST both become a plain CAST, so a value that cannot be
                // converted raises an error here, unlike SQL Server, which gives NULL.
                case "CONVERT":
                case "TRY_CONVERT":
                    int k0 = a[0].s;
                    string type = TypeAt(_t, ref k0, true);
                    bool toText = type.StartsWith("varchar") || type.StartsWith("char") || type == "text";
                    text = a.Count > 2 && toText ? "CAST(ss_fmt(" + A(1) + ", " + A(2) + ") AS " + type + ")" : "CAST(" + A(1) + " AS " + type + ")";
                    break;
                case "CAST":
                case "TRY_CAST":
                    int asAt = IndexAtDepth0(open + 1, close, "AS");
                    int k1 = asAt + 1;
                    text = "CAST(" + Tr(open + 1, asAt) + " AS " + TypeAt(_t, ref k1, true) + ")";
                    break;
                case "COUNT":
                case "COUNT_BIG":
                    text = "count(" + All() + ")";
                    if (close + 2 < _t.Count && _t[close + 1].Is("OVER") && _t[close + 2].IsSym("("))
                    {
                        int overEnd = Match(close + 2);
                        text += " " + Tr(close + 1, overEnd + 1);
                        close = overEnd;
                    }
                    text = name == "COUNT" ? "CAST(" + text + " AS int)" : text;
                    break;
                default:
                    // IDENT_CURRENT's table argument and any argument of DB_NAME are ignored here,
                    // unlike SQL Server, where they select the table or the database. DATEADD
                    // multiplies the interval by the number as given, while SQL Server first
                    // truncates a fractional number.
                    text = name switch
                    {
                        "ISNULL" => "COALESCE(" + A(0) + ", " + A(1) + ")",
                        "LEN" => "ss_len(" + A(0) + ")",
                        "DATALENGTH" => "octet_length(" + A(0) + ")",
                        // Case-insensitive, as LIKE (ILIKE): SQL Server's default collation.
                        "CHARINDEX" => a.Count == 2 ? "strpos(lower(" + A(1) + "), lower(" + A(0) + "))" : "ss_charindex(" + All() + ")",
                        "IIF" => "(CASE WHEN " + A(0) + " THEN " + A(1) + " ELSE " + A(2) + " END)",
                        "GETDATE" or "SYSDATETIME" or "CURRENT_TIMESTAMP" => Now,
                        "YEAR" or "MONTH" or "DAY" => "CAST(date_part('" + name.ToLowerInvariant() + "', CAST(" + A(0) + " AS timestamp)) AS int)",
                        "DATEPART" => "CAST(date_part('" + Part() + "', CAST(" + A(1) + " AS timestamp))" + (Part() == "dow" ? " + 1" : "") + " AS int)",
                        "DATEADD" => "(CAST(" + A(2) + " AS timestamp) + (" + A(1) + ") * INTERVAL '" + Interval(Part()) + "')",
                        "DATEDIFF" => "ss_datediff('" + (Part() == "doy" || Part() == "dow" ? "day" : Part()) + "', CAST(" + A(1) + " AS timestamp), CAST(" + A(2) + " AS timestamp))",
                        "SUM" => "ss_sum(" + All() + ")",
                        "OBJECT_ID" => "ss_object_id(" + A(0) + ")",
                        "SCOPE_IDENTITY" or "IDENT_CURRENT" => "ss_scope_identity()",
                        "SERVERPROPERTY" => "ss_serverproperty(" + A(0) + ")",
                        "DB_NAME" => "current_database()",
                        "REPLICATE" => "repeat(" + All() + ")",
                        "ROUND" => a.Count > 2 && _t[a[2].s].Text != "0" ? "trunc(" + A(0) + ", " + A(1) + ")" : "round(" + A(0) + ", " + A(1) + ")",
                        "CHAR" => "chr(" + A(0) + ")",
                        _ => _variable(new Token { Kind = TokenKind.Variable, Text = "@@" + name.ToLowerInvariant(), Value = name })
                    };
                    break;
            }
            Put(sb, text);
            return close + 1;
        }

        private static string DatePart(string p) => p.ToLowerInvariant() switch
        {
            "yy" or "yyyy" => "year",
            "qq" or "q" => "quarter",
            "mm" or "m" => "month",
            "dayofyear" or "dy" or "y" => "doy",
            "dd" or "d" => "day",
            "wk" or "ww" => "week",
            "weekday" or "dw" => "dow",
            "hh" => "hour",
            "mi" or "n" => "minute",
            "ss" or "s" => "second",
            "ms" => "millisecond",
            var other => other
        };

        private static string Interval(string part) => part switch
        {
            "quarter" => "3 months",
            "week" => "7 days",
            "doy" or "dow" => "1 day",
            _ => "1 " + part
        };

        /// <summary>
        /// Reads a T-SQL type at t[i] (name and optional length/precision) and gives its
        /// PostgreSQL form. In casts an unsized varchar is varchar(30), elsewhere varchar(1).
        /// </summary>
        public static string TypeAt(List<Token> t, ref int i, bool cast)
        {
            string name = NameOf(t[i++]);
            if (name == "dbo" && i < t.Count && t[i].IsSym("."))
            {
                name = NameOf(t[i + 1]);
                i += 2;
            }
            var size = new List<string>();
            if (i < t.Count && t[i].IsSym("("))
            {
                int close = Match(t, i);
                size = t.Skip(i + 1).Take(close - i - 1).Where(x => !x.IsSym(",")).Select(x => x.Text.ToLowerInvariant()).ToList();
                i = close + 1;
            }
            if (name == "double" && i < t.Count && t[i].Is("PRECISION"))
            {
                i++;
            }
            string len = size.Count > 0 ? size[0] : null;
            string unsized = cast ? "30" : "1";
            // Several mappings are looser than SQL Server. tinyint becomes smallint, so values
            // below 0 or above 255 are accepted. smalldatetime becomes timestamp(0), which keeps
            // seconds, whereas SQL Server rounds to the minute. datetimeoffset becomes
            // timestamptz, which does not keep the original offset. timestamp and rowversion
            // become plain bytea, with no value generated automatically on each write.
            return name switch
            {
                "varchar" or "nvarchar" => len == "max" ? "text" : "varchar(" + (len ?? unsized) + ")",
                "sysname" => "varchar(128)",
                "char" or "nchar" => "char(" + (len ?? unsized) + ")",
                "text" or "ntext" or "xml" or "sql_variant" => "text",
                "int" or "integer" => "int",
                "tinyint" or "smallint" => "smallint",
                "bigint" => "bigint",
                "bit" => "boolean",
                "decimal" or "numeric" or "dec" => "numeric(" + (len ?? "18") + "," + (size.Count > 1 ? size[1] : "0") + ")",
                "money" => "numeric(19,4)",
                "smallmoney" => "numeric(10,4)",
                "float" => len != null && int.Parse(len) <= 24 ? "float4" : "float8",
                "double" => "float8",
                "real" => "float4",
                "datetime" or "datetime2" => "timestamp",
                "smalldatetime" => "timestamp(0)",
                "datetimeoffset" => "timestamptz",
                "uniqueidentifier" => "uuid",
                "binary" or "varbinary" or "image" or "timestamp" or "rowversion" => "bytea",
                _ => name
            };
        }

        // ---- statements that need reshaping ----

        /// <summary>UPDATE t SET a.x = ... : PostgreSQL takes no qualifier on the SET targets.</summary>
        private string Update()
        {
            int set = IndexAtDepth0(1, _t.Count, "SET");
            int end = _t.Count;
            foreach (string w in new[] { "FROM", "WHERE", "OUTPUT" })
            {
                int k = IndexAtDepth0(set + 1, _t.Count, w);
                if (k > 0 && k < end)
                {
                    end = k;
                }
            }
            var sb = new StringBuilder("UPDATE " + Tr(1, set) + " SET");
            bool target = true;
            for (int k = set + 1, depth = 0; k < end;)
            {
                if (target && k + 3 < end && _t[k + 1].IsSym(".") && _t[k + 3].Kind == TokenKind.Symbol && _t[k + 3].Text.EndsWith("="))
                {
                    k += 2;
                }
                target = false;
                int next = EmitOne(k, end, sb);
                if (next == k + 1)
                {
                    depth += _t[k].IsSym("(") ? 1 : _t[k].IsSym(")") ? -1 : 0;
                    target = depth == 0 && _t[k].IsSym(",");
                }
                k = next;
            }
            Put(sb, Tr(end, _t.Count));
            return sb.ToString();
        }

        private List<string> CreateTable(int k)
        {
            int open = _t.FindIndex(k, x => x.IsSym("("));
            string name = Tr(k, open);
            string table = NameOf(_t[open - 1]);
            // Only a single # marks a temp table. A ##global table is created as an ordinary
            // permanent table with a quoted name, unlike SQL Server, where it is a global
            // temporary table.
            bool temp = table.StartsWith("#") && !table.StartsWith("##");
            var pre = new List<string>();
            var post = new List<string>();
            var items = new List<string>();
            foreach (var (s, e) in Args(open))
            {
                items.Add(IsConstraint(_t[s]) ? Constraint(s, e) : ColumnDef(s, e, table, temp, name, pre, post));
            }
            if (temp)
            {
                CreatedTemp = table;
            }
            pre.Add("CREATE " + (temp ? "TEMP " : "") + "TABLE " + name + " (" + string.Join(", ", items) + ")");
            pre.AddRange(post);
            return pre;
        }

        private static bool IsConstraint(Token t) => t.Is("CONSTRAINT") || t.Is("PRIMARY") || t.Is("UNIQUE") || t.Is("FOREIGN") || t.Is("CHECK") || t.Is("INDEX");

        private string ColumnDef(int s, int e, string table, bool temp, string tableName, List<string> pre, List<string> post)
        {
            string column = NameOf(_t[s]);
            int k = s + 1;
            string type = TypeAt(_t, ref k, false);
            var sb = new StringBuilder(Ident(column) + " " + type);
            while (k < e)
            {
                var t = _t[k];
                if (t.Is("IDENTITY"))
                {
                    string seed = "1", step = "1";
                    k++;
                    if (k < e && _t[k].IsSym("("))
                    {
                        var a = Args(k);
                        seed = Tr(a[0].s, a[0].e);
                        step = a.Count > 1 ? Tr(a[1].s, a[1].e) : "1";
                        k = Match(k) + 1;
                    }
                    if (type == "int" || type == "bigint" || type == "smallint")
                    {
                        Put(sb, "GENERATED BY DEFAULT AS IDENTITY (START WITH " + seed + " INCREMENT BY " + step + ")");
                    }
                    else
                    {
                        string seq = Ident(table.TrimStart('#') + "_" + column + "_seq");
                        pre.Add("CREATE " + (temp ? "TEMP " : "") + "SEQUENCE IF NOT EXISTS " + seq + " START WITH " + seed + " INCREMENT BY " + step);
                        post.Add("ALTER SEQUENCE " + seq + " OWNED BY " + tableName + "." + Ident(column));
                        Put(sb, "DEFAULT nextval('" + seq.Replace("'", "''") + "')");
                    }
                }
                else if (t.Is("CLUSTERED") || t.Is("NONCLUSTERED") || t.Is("ROWGUIDCOL"))
                {
                    k++;
                }
                else if (t.Is("COLLATE"))
                {
                    k += 2;
                }
                else if (t.Is("CONSTRAINT") && k + 2 < e && _t[k + 2].Is("DEFAULT"))
                {
                    k += 2;
                }
                else
                {
                    k = EmitOne(k, e, sb);
                }
            }
            return sb.ToString();
        }

        /// <summary>A table constraint without SQL Server's storage options.</summary>
        private string Constraint(int s, int e)
        {
            var sb = new StringBuilder();
            for (int k = s; k < e;)
            {
                var t = _t[k];
                if (t.Is("CLUSTERED") || t.Is("NONCLUSTERED") || t.Is("ASC") || t.Is("DESC"))
                {
                    k++;
                }
                else if (t.Is("WITH") && k + 1 < e && _t[k + 1].IsSym("("))
                {
                    k = Match(k + 1) + 1;
                }
                else if (t.Is("ON") && k + 1 < e && !_t[k + 1].Is("DELETE") && !_t[k + 1].Is("UPDATE"))
                {
                    k += 2;
                }
                else
                {
                    k = EmitOne(k, e, sb);
                }
            }
            return sb.ToString();
        }

        private string CreateIndex(int k)
        {
            bool unique = _t[k].Is("UNIQUE");
            int at = _t.FindIndex(k, x => x.Is("INDEX"));
            int on = _t.FindIndex(at, x => x.Is("ON"));
            int open = _t.FindIndex(on, x => x.IsSym("("));
            int close = Match(open);
            string table = NameOf(_t[open - 1]);
            var sb = new StringBuilder("CREATE " + (unique ? "UNIQUE " : "") + "INDEX " + Ident(table.TrimStart('#') + "__" + NameOf(_t[at + 1])) + " ON " + Tr(on + 1, open) + " (" + Tr(open + 1, close) + ")");
            for (int j = close + 1; j < _t.Count;)
            {
                if (_t[j].Is("INCLUDE"))
                {
                    int c = Match(j + 1);
                    Put(sb, "INCLUDE " + Tr(j + 1, c + 1));
                    j = c + 1;
                }
                else if (_t[j].Is("WHERE"))
                {
                    int end = _t.FindIndex(j, x => x.Is("WITH") || x.Is("ON"));
                    end = end < 0 ? _t.Count : end;
                    Put(sb, Tr(j, end));
                    j = end;
                }
                else
                {
                    j = _t[j].Is("WITH") && j + 1 < _t.Count && _t[j + 1].IsSym("(") ? Match(j + 1) + 1 : j + 1;
                }
            }
            return sb.ToString();
        }

        private List<string> AlterTable(int k)
        {
            int nameStart = k;
            k += k + 1 < _t.Count && _t[k + 1].IsSym(".") ? 3 : 1;
            string table = Tr(nameStart, k);
            string tableBase = NameOf(_t[k - 1]);
            string prefix = "ALTER TABLE " + table + " ";
            if (_t[k].Is("WITH"))
            {
                k += 2;
            }
            // WITH CHECK or NOCHECK ... CONSTRAINT produces no statement, so the constraint stays
            // enforced here, whereas SQL Server enables or disables it.
            if (_t[k].Is("CHECK") || _t[k].Is("NOCHECK"))
            {
                return new List<string>();
            }
            if (_t[k].Is("ADD"))
            {
                k++;
                if (_t[k].Is("CONSTRAINT") && _t[k + 2].Is("DEFAULT"))
                {
                    int forAt = IndexAtDepth0(k + 3, _t.Count, "FOR");
                    return new List<string> { prefix + "ALTER COLUMN " + Ident(NameOf(_t[forAt + 1])) + " SET DEFAULT " + Tr(k + 3, forAt) };
                }
                if (IsConstraint(_t[k]))
                {
                    return new List<string> { prefix + "ADD " + Constraint(k, _t.Count) };
                }
                var pre = new List<string>();
                var post = new List<string>();
                var columns = new List<string>();
                int start = k;
                for (int depth = 0; k <= _t.Count; k++)
                {
                    if (k == _t.Count || (depth == 0 && _t[k].IsSym(",")))
                    {
                        columns.Add("ADD COLUMN " + ColumnDef(start, k, tableBase, false, table, pre, post));
                        start = k + 1;
                    }
                    else if (_t[k].IsSym("("))
                    {
                        depth++;
                    }
                    else if (_t[k].IsSym(")"))
                    {
                        depth--;
                    }
                }
                pre.Add(prefix + string.Join(", ", columns));
                pre.AddRange(post);
                return pre;
            }
            if (_t[k].Is("ALTER") && _t[k + 1].Is("COLUMN"))
            {
                string column = Ident(NameOf(_t[k + 2]));
                int j = k + 3;
                string type = TypeAt(_t, ref j, false);
                var result = new List<string> { prefix + "ALTER COLUMN " + column + " TYPE " + type };
                if (j < _t.Count)
                {
                    result.Add(prefix + "ALTER COLUMN " + column + (_t[j].Is("NOT") ? " SET NOT NULL" : " DROP NOT NULL"));
                }
                return result;
            }
            return new List<string> { prefix + Tr(k, _t.Count) };
        }

        // ---- PIVOT ----

        /// <summary>
        /// ( derived ) t PIVOT ( AGG(value) FOR column IN ([v1], ...) ) a becomes
        /// ( SELECT others, AGG(CASE WHEN column = 'v1' THEN value END) AS [v1], ... FROM ( derived ) t GROUP BY others ) a.
        /// </summary>
        private static List<Token> RewritePivots(List<Token> t)
        {
            for (int p = t.FindIndex(x => x.Is("PIVOT")); p > 0; p = t.FindIndex(x => x.Is("PIVOT")))
            {
                int close = t[p - 2].Is("AS") ? p - 3 : p - 2;
                if (close < 0 || !t[close].IsSym(")"))
                {
                    throw new SqlServerError("PIVOT is supported over a derived table only.");
                }
                int open = close;
                for (int depth = 0; ; open--)
                {
                    depth += t[open].IsSym(")") ? 1 : t[open].IsSym("(") ? -1 : 0;
                    if (depth == 0)
                    {
                        break;
                    }
                }
                int pivotOpen = p + 1;
                int pivotClose = Match(t, pivotOpen);
                string agg = t[pivotOpen + 1].Text;
                int aggregateClose = Match(t, pivotOpen + 2);
                string value = Join(t, pivotOpen + 3, aggregateClose);
                string valueName = NameOf(t[aggregateClose - 1]);
                var column = t[aggregateClose + 2];
                int listClose = Match(t, aggregateClose + 4);
                var values = t.Skip(aggregateClose + 5).Take(listClose - aggregateClose - 5).Where(x => !x.IsSym(",")).ToList();
                int end = pivotClose + 1;
                string alias = "";
                if (end < t.Count && t[end].Is("AS"))
                {
                    end++;
                }
                if (end < t.Count && (t[end].Kind == TokenKind.Word || t[end].Kind == TokenKind.Quoted) && !IsClauseWord(t[end]))
                {
                    alias = t[end++].Text;
                }
                var groups = SelectNames(t, open + 1, close).Where(n => n != NameOf(column) && n != valueName).Select(n => "[" + n + "]").ToList();
                var sb = new StringBuilder("( SELECT ");
                foreach (string g in groups)
                {
                    sb.Append(g).Append(", ");
                }
                sb.Append(string.Join(", ", values.Select(v => agg + "(CASE WHEN " + column.Text + " = " + (v.Kind == TokenKind.Number || v.Kind == TokenKind.String ? v.Text : "N'" + v.Value.Replace("'", "''") + "'") + " THEN " + value + " END) AS [" + v.Value.Replace("]", "]]") + "]")));
                sb.Append(" FROM " + Join(t, open, p));
                if (groups.Count > 0)
                {
                    sb.Append(" GROUP BY " + string.Join(", ", groups));
                }
                sb.Append(" ) " + alias);
                t = t.Take(open).Concat(Lexer.Lex(sb.ToString())).Concat(t.Skip(end)).ToList();
            }
            return t;
        }

        private static bool IsClauseWord(Token t) =>
            new[] { "INNER", "LEFT", "RIGHT", "FULL", "CROSS", "JOIN", "WHERE", "GROUP", "ORDER", "ON", "UNION" }.Any(t.Is);

        private static string Join(List<Token> t, int s, int e) => string.Join(" ", t.Skip(s).Take(e - s).Select(x => x.Text));

        /// <summary>The output names of the select list of the query in t[s..e).</summary>
        private static List<string> SelectNames(List<Token> t, int s, int e)
        {
            int k = s;
            if (t[k].Is("SELECT"))
            {
                k++;
            }
            if (t[k].Is("DISTINCT"))
            {
                k++;
            }
            if (t[k].Is("TOP"))
            {
                k = t[k + 1].IsSym("(") ? Match(t, k + 1) + 1 : k + 2;
            }
            var names = new List<string>();
            int depth = 0;
            for (; k < e; k++)
            {
                bool atEnd = depth == 0 && (t[k].Is("FROM") || t[k].IsSym(","));
                if (atEnd || k == e - 1)
                {
                    var last = atEnd ? t[k - 1] : t[k];
                    if (last.IsSym("*"))
                    {
                        throw new SqlServerError("PIVOT over SELECT * is not supported.");
                    }
                    names.Add(NameOf(last));
                    if (t[k].Is("FROM"))
                    {
                        break;
                    }
                }
                depth += t[k].IsSym("(") ? 1 : t[k].IsSym(")") ? -1 : 0;
            }
            return names;
        }
    }
}
