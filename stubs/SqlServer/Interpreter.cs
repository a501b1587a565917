// Stand-in for SQL Server: the batch interpreter. It splits a T-SQL batch into statements (T-SQL
// needs no semicolons), runs the control flow itself (IF/ELSE, WHILE, BEGIN/END, RETURN),
// keeps the variables (sent to PostgreSQL as parameters), stores procedures and runs them on EXEC,
// and hands every other statement to the Translator and then to PostgreSQL.
using System.Data;
using System.Globalization;
using NpgsqlTypes;

namespace SqlServerStandIn
{
    internal abstract record Stmt;

    internal sealed record SimpleStmt(List<Token> T) : Stmt;

    internal sealed record BlockStmt(List<Stmt> Body) : Stmt;

    internal sealed record IfStmt(List<Token> Test, bool Loop, Stmt Then, Stmt Else) : Stmt;

    /// <summary>Splits T-SQL tokens into statements and control-flow blocks.</summary>
    internal static class Parser
    {
        private static readonly HashSet<string> Starts = new HashSet<string>(
            ("SELECT INSERT UPDATE DELETE MERGE DECLARE SET IF ELSE WHILE BEGIN END RETURN EXEC EXECUTE CREATE ALTER DROP " +
             "TRUNCATE PRINT COMMIT ROLLBACK SAVE USE WITH WAITFOR").Split(' '));

        public static BlockStmt Parse(List<Token> t)
        {
            int i = 0;
            var block = new BlockStmt(new List<Stmt>());
            while (i < t.Count)
            {
                var s = Next(t, ref i);
                if (s != null)
                {
                    block.Body.Add(s);
                }
            }
            return block;
        }

        private static Stmt Next(List<Token> t, ref int i)
        {
            while (i < t.Count && t[i].IsSym(";"))
            {
                i++;
            }
            if (i >= t.Count)
            {
                return null;
            }
            var first = t[i];
            bool tran = i + 1 < t.Count && (t[i + 1].Is("TRAN") || t[i + 1].Is("TRANSACTION") || t[i + 1].Is("DISTRIBUTED"));
            if (first.Is("BEGIN") && !tran)
            {
                i++;
                return Block(t, ref i);
            }
            if (first.Is("IF") || first.Is("WHILE"))
            {
                int s = ++i;
                i = End(t, i, null);
                var test = t.GetRange(s, i - s);
                var then = Next(t, ref i);
                int j = i;
                while (j < t.Count && t[j].IsSym(";"))
                {
                    j++;
                }
                Stmt otherwise = null;
                if (first.Is("IF") && j < t.Count && t[j].Is("ELSE"))
                {
                    i = j + 1;
                    otherwise = Next(t, ref i);
                }
                return new IfStmt(test, first.Is("WHILE"), then, otherwise);
            }
            if (IsModule(t, i))
            {
                var all = t.GetRange(i, t.Count - i);
                i = t.Count;
                return new SimpleStmt(all);
            }
            int start = i;
            i = End(t, i + 1, first);
            return new SimpleStmt(t.GetRange(start, i - start));
        }

        /// <summary>CREATE/ALTER PROCEDURE, FUNCTION, VIEW and TRIGGER take the rest of the batch.</summary>
        public static bool IsModule(List<Token> t, int i)
        {
            if (!t[i].Is("CREATE") && !t[i].Is("ALTER"))
            {
                return false;
            }
            int k = i + 1 < t.Count && t[i + 1].Is("OR") ? i + 3 : i + 1;
            return k < t.Count && (t[k].Is("PROC") || t[k].Is("PROCEDURE") || t[k].Is("FUNCTION") || t[k].Is("VIEW") || t[k].Is("TRIGGER"));
        }

        private static BlockStmt Block(List<Token> t, ref int i)
        {
            var b = new BlockStmt(new List<Stmt>());
            while (true)
            {
                while (i < t.Count && t[i].IsSym(";"))
                {
                    i++;
                }
                if (i >= t.Count)
                {
                    throw new SqlServerError("Incorrect syntax near the end of the batch: END expected.", 102);
                }
                if (t[i].Is("END"))
                {
                    i++;
                    return b;
                }
                b.Body.Add(Next(t, ref i));
            }
        }

        /// <summary>The index where the statement (or IF/WHILE condition) that goes on at i ends.</summary>
        private static int End(List<Token> t, int i, Token first)
        {
            string kind = first?.Upper;
            bool cte = kind == "WITH";
            bool seenSet = false;
            bool seenBody = false;
            int depth = 0;
            int caseDepth = 0;
            for (; i < t.Count; i++)
            {
                var x = t[i];
                if (x.IsSym("("))
                {
                    depth++;
                }
                else if (x.IsSym(")"))
                {
                    depth--;
                }
                if (depth > 0 || x.IsSym(")"))
                {
                    continue;
                }
                if (x.IsSym(";"))
                {
                    return i;
                }
                if (x.Kind != TokenKind.Word)
                {
                    continue;
                }
                string u = x.Upper;
                if (u == "CASE")
                {
                    caseDepth++;
                    continue;
                }
                if ((u == "END" || u == "ELSE") && caseDepth > 0)
                {
                    caseDepth -= u == "END" ? 1 : 0;
                    continue;
                }
                seenBody |= u == "VALUES";
                if (!Starts.Contains(u))
                {
                    continue;
                }
                var prev = t[i - 1];
                var next = i + 1 < t.Count ? t[i + 1] : null;
                switch (u)
                {
                    case "SELECT":
                        if (prev.Is("UNION") || prev.Is("ALL") || prev.Is("EXCEPT") || prev.Is("INTERSECT") || prev.Is("FOR"))
                        {
                            continue;
                        }
                        if (cte || (kind == "INSERT" && !seenBody))
                        {
                            cte = false;
                            seenBody = true;
                            continue;
                        }
                        break;
                    case "INSERT":
                    case "UPDATE":
                    case "DELETE":
                    case "MERGE":
                        bool action = next != null && (next.Is("CASCADE") || next.Is("SET") || next.Is("NO") || next.Is("RESTRICT"));
                        if (prev.Is("ON") && action)
                        {
                            continue;
                        }
                        if (cte)
                        {
                            cte = false;
                            kind = u;
                            continue;
                        }
                        break;
                    case "SET":
                        if ((kind == "UPDATE" && !seenSet) || prev.Is("DELETE") || prev.Is("UPDATE"))
                        {
                            seenSet = true;
                            continue;
                        }
                        break;
                    case "WITH":
                        if (next == null || next.IsSym("(") || !(i + 2 < t.Count && (t[i + 2].Is("AS") || t[i + 2].IsSym("("))))
                        {
                            continue;
                        }
                        break;
                    case "EXEC":
                    case "EXECUTE":
                        if (kind == "INSERT" && !seenBody)
                        {
                            seenBody = true;
                            continue;
                        }
                        break;
                    case "ALTER":
                    case "DROP":
                        if (kind == "ALTER" && next != null && (next.Is("COLUMN") || next.Is("CONSTRAINT")))
                        {
                            continue;
                        }
                        break;
                }
                return i;
            }
            return i;
        }
    }

    /// <summary>Runs a parsed batch on a Session.</summary>
    internal sealed partial class Interpreter
    {
        /// <summary>
        /// Procedures live in this static dictionary for the life of the process, shared by every
        /// session; SQL Server keeps them as objects in the database, where they outlast a restart.
        /// </summary>
        private static readonly Dictionary<string, Procedure> Procedures = new Dictionary<string, Procedure>();
        private static int _tableVariables;

        private readonly Session _s;
        private readonly IResultSink _sink;
        private long _rowCount;

        private enum Flow { Next, Return }

        private sealed class Frame
        {
            public Dictionary<string, Variable> Vars;
            public readonly List<string> Temps = new List<string>();
            public bool InProc;
        }

        private sealed class Parameter
        {
            public string Name;
            public string Type;
            public List<Token> Default;
            public bool Output;
        }

        private sealed class Procedure
        {
            public string Name;
            public List<Parameter> Parameters;
            public BlockStmt Body;
        }

        public Interpreter(Session session, IResultSink sink)
        {
            _s = session;
            _sink = sink;
        }

        public void RunBatch(string tsql, Dictionary<string, Variable> vars)
        {
            var f = new Frame { Vars = vars };
            try
            {
                Run(Parser.Parse(Lexer.Lex(tsql)), f);
            }
            finally
            {
                Leave(f);
            }
        }

        private Flow Run(Stmt s, Frame f)
        {
            switch (s)
            {
                case null:
                    return Flow.Next;
                case BlockStmt b:
                    foreach (var x in b.Body)
                    {
                        var flow = Run(x, f);
                        if (flow != Flow.Next)
                        {
                            return flow;
                        }
                    }
                    return Flow.Next;
                case IfStmt c when c.Loop:
                    while (Test(c.Test, f))
                    {
                        var flow = Run(c.Then, f);
                        if (flow == Flow.Return)
                        {
                            return flow;
                        }
                    }
                    return Flow.Next;
                case IfStmt c:
                    return Run(Test(c.Test, f) ? c.Then : c.Else, f);
                default:
                    return Simple(((SimpleStmt)s).T, f);
            }
        }

        private Flow Simple(List<Token> t, Frame f)
        {
            string first = t[0].Kind == TokenKind.Word ? t[0].Upper : "";
            switch (first)
            {
                case "DECLARE":
                    Declare(t, f);
                    break;
                case "SET":
                    Set(t, f);
                    break;
                case "SELECT" when IsAssignment(t):
                    SelectAssign(t, f);
                    break;
                case "EXEC":
                case "EXECUTE":
                    Exec(t, f);
                    break;
                case "RETURN":
                    return Flow.Return;
                case "BEGIN":
                    // Always read committed here; SQL Server's BEGIN TRANSACTION uses the
                    // session's current isolation level.
                    _s.BeginTransaction(IsolationLevel.ReadCommitted);
                    break;
                case "COMMIT":
                    _s.Commit();
                    break;
                case "ROLLBACK":
                    _s.Rollback();
                    break;
                // These do nothing here; SQL Server sets a savepoint (SAVE), sends a message
                // (PRINT), changes the current database (USE) or waits (WAITFOR).
                case "SAVE":
                case "PRINT":
                case "USE":
                case "WAITFOR":
                    break;
                case "CREATE":
                case "ALTER":
                case "DROP":
                    if (!Module(t, f))
                    {
                        Sql(t, f);
                    }
                    break;
                default:
                    Sql(t, f);
                    break;
            }
            return Flow.Next;
        }

        // ---- values ----

        private string Bind(Token t, Frame f, List<Variable> binds)
        {
            string name = t.Text.ToLowerInvariant();
            if (name == "@@identity")
            {
                return "ss_scope_identity()";
            }
            // @@ERROR is always 0 here; in SQL Server it holds the error number of the statement
            // just run, 0 only when that statement succeeded.
            var v = name switch
            {
                "@@rowcount" => new Variable { Type = "int", Value = (int)_rowCount },
                "@@trancount" => new Variable { Type = "int", Value = _s.TranCount },
                "@@error" => new Variable { Type = "int", Value = 0 },
                _ => Lookup(t, f)
            };
            if (v.Table != null)
            {
                return v.Table;
            }
            binds.Add(v);
            return "$" + binds.Count;
        }

        private static Variable Lookup(Token t, Frame f)
        {
            return f.Vars.TryGetValue(t.Text, out var v) ? v : throw new SqlServerError("Must declare the scalar variable \"" + t.Text + "\".", 137);
        }

        /// <summary>The value of an expression: constants and variables here, the rest by PostgreSQL.</summary>
        private object Eval(List<Token> t, Frame f)
        {
            bool negative = t.Count == 2 && t[0].IsSym("-") && t[1].Kind == TokenKind.Number;
            if (t.Count == 1 || negative)
            {
                var x = t[t.Count - 1];
                if (x.Kind == TokenKind.String)
                {
                    return x.Value;
                }
                if (x.Is("NULL"))
                {
                    return DBNull.Value;
                }
                if (x.Kind == TokenKind.Number && decimal.TryParse(x.Text, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out decimal d))
                {
                    d = negative ? -d : d;
                    return x.Text.Contains('.') ? d : d >= int.MinValue && d <= int.MaxValue ? (int)d : (object)(long)d;
                }
                if (x.Kind == TokenKind.Variable && !x.Text.StartsWith("@@") && Lookup(x, f).Table == null)
                {
                    return Lookup(x, f).Value;
                }
            }
            var binds = new List<Variable>();
            string sql = "SELECT " + Translator.Expression(t, tok => Bind(tok, f, binds));
            var r = _s.Run(sql, binds);
            return r.Rows.Count > 0 ? r.Rows[0][0] : DBNull.Value;
        }

        private bool Test(List<Token> condition, Frame f)
        {
            var t = new List<Token>(Lexer.Lex("CASE WHEN ("));
            t.AddRange(condition);
            t.AddRange(Lexer.Lex(") THEN 1 ELSE 0 END"));
            return Convert.ToInt32(Eval(t, f)) == 1;
        }

        /// <summary>Converts a value to a variable's type, with T-SQL's truncation of strings.</summary>
        private object Coerce(object v, string type)
        {
            if (v == null || v == DBNull.Value)
            {
                return DBNull.Value;
            }
            var kind = Session.DbTypeOf(type);
            int open = type.IndexOf('(');
            int[] size = open < 0 ? new int[0] : type.Substring(open + 1).TrimEnd(')').Split(',').Select(int.Parse).ToArray();
            if (kind == NpgsqlDbType.Unknown)
            {
                string s = (string)Session.ClrValue(v, kind, "text");
                return size.Length == 1 && s.Length > size[0] ? s.Substring(0, size[0]) : s;
            }
            if (v is string && kind != NpgsqlDbType.Bytea)
            {
                var r = _s.Run("SELECT CAST($1 AS " + type + ")", new List<Variable> { new Variable { Type = "text", Value = v } });
                return r.Rows[0][0];
            }
            if ((kind == NpgsqlDbType.Integer || kind == NpgsqlDbType.Bigint || kind == NpgsqlDbType.Smallint) && (v is decimal || v is double || v is float))
            {
                v = Math.Truncate(Convert.ToDecimal(v));
            }
            object c = Session.ClrValue(v, kind, type);
            return c is decimal dec && size.Length == 2 ? Math.Round(dec, size[1], MidpointRounding.AwayFromZero) : c;
        }

        /// <summary>Ranges of t[s..e) split on commas outside parentheses.</summary>
        private static List<List<Token>> Split(List<Token> t, int s, int e)
        {
            var result = new List<List<Token>>();
            int start = s;
            for (int k = s, depth = 0; k <= e; k++)
            {
                if (k == e || (depth == 0 && t[k].IsSym(",")))
                {
                    if (k > start)
                    {
                        result.Add(t.GetRange(start, k - start));
                    }
                    start = k + 1;
                }
                else
                {
                    depth += t[k].IsSym("(") ? 1 : t[k].IsSym(")") ? -1 : 0;
                }
            }
            return result;
        }

        // ---- statements ----

        private void Sql(List<Token> t, Frame f)
        {
            var binds = new List<Variable>();
            var statements = Translator.Statement(t, tok => Bind(tok, f, binds), out string temp);
            PgResult r = null;
            foreach (string sql in statements)
            {
                r = _s.Run(sql, sql.Contains('$') ? binds : new List<Variable>());
            }
            if (temp != null && f.InProc)
            {
                f.Temps.Add(temp);
            }
            if (r == null)
            {
                return;
            }
            if (r.Columns != null)
            {
                r.Columns.ForEach(c => c.Name = Spelling(t, c.Name));
                _sink.ResultSet(r.Columns, r.Rows);
                _rowCount = r.Rows.Count;
            }
            else if (new[] { "INSERT", "UPDATE", "DELETE", "MERGE", "SELECT", "WITH" }.Any(t[0].Is))
            {
                _rowCount = r.Affected;
                if (!_s.NoCount)
                {
                    _sink.RowsAffected(r.Affected);
                }
            }
            else
            {
                _rowCount = 0;
            }
        }

        /// <summary>
        /// A result column's name as the statement spells it (an AS alias first), as SQL Server
        /// returns it; PostgreSQL gives it folded to lower case.
        /// </summary>
        private static string Spelling(List<Token> t, string name)
        {
            Func<Token, bool> spells = x => (x.Kind == TokenKind.Word || x.Kind == TokenKind.Quoted) && string.Equals(x.Value, name, StringComparison.OrdinalIgnoreCase);
            var spelled = t.Where((x, k) => k > 0 && t[k - 1].Is("AS") && spells(x)).FirstOrDefault() ?? t.FirstOrDefault(spells);
            return spelled?.Value ?? name;
        }

        private void Declare(List<Token> t, Frame f)
        {
            foreach (var item in Split(t, 1, t.Count))
            {
                string name = item[0].Text;
                int k = item.Count > 1 && item[1].Is("AS") ? 2 : 1;
                if (item[k].Is("TABLE"))
                {
                    string table = "#tv" + Interlocked.Increment(ref _tableVariables);
                    var create = new List<Token>(Lexer.Lex("CREATE TABLE " + table));
                    create.AddRange(item.Skip(k + 1));
                    Sql(create, new Frame { Vars = f.Vars });
                    f.Temps.Add(table);
                    f.Vars[name] = new Variable { Name = name, Table = Translator.Ident(table) };
                    continue;
                }
                string type = Translator.TypeAt(item, ref k, false);
                object value = DBNull.Value;
                if (k < item.Count && item[k].IsSym("="))
                {
                    value = Coerce(Eval(item.GetRange(k + 1, item.Count - k - 1), f), type);
                }
                f.Vars[name] = new Variable { Name = name, Type = type, Value = value };
            }
        }

        private void Set(List<Token> t, Frame f)
        {
            if (t[1].Kind == TokenKind.Variable)
            {
                var v = Lookup(t[1], f);
                string op = t[2].Text;
                var expr = t.GetRange(3, t.Count - 3);
                if (op != "=")
                {
                    expr.Insert(0, new Token { Kind = TokenKind.Symbol, Text = "(", Value = "(" });
                    expr.Add(new Token { Kind = TokenKind.Symbol, Text = ")", Value = ")" });
                    expr.Insert(0, new Token { Kind = TokenKind.Symbol, Text = op.Substring(0, 1), Value = op.Substring(0, 1) });
                    expr.Insert(0, t[1]);
                }
                v.Value = Coerce(Eval(expr, f), v.Type);
                return;
            }
            // SET options other than NOCOUNT and IDENTITY_INSERT … OFF are ignored here, so SET
            // XACT_ABORT ON or SET TRANSACTION ISOLATION LEVEL has no effect, unlike SQL Server,
            // which applies them to the session.
            if (t[1].Is("NOCOUNT"))
            {
                _s.NoCount = t[2].Is("ON");
            }
            else if (t[1].Is("IDENTITY_INSERT") && t[t.Count - 1].Is("OFF"))
            {
                // Explicit values went into identity columns: move their sequences past them.
                string table = Translator.Expression(t.GetRange(2, t.Count - 3), tok => throw new SqlServerError("Incorrect syntax near " + tok.Text));
                string lit = Translator.Literal(table);
                _s.Run("DO $$ DECLARE c record; BEGIN FOR c IN SELECT a.attname, pg_get_serial_sequence(" + lit +
                       ", a.attname) AS seq FROM pg_attribute a WHERE a.attrelid = " + lit + "::regclass AND a.attnum > 0 AND NOT a.attisdropped LOOP " +
                       "IF c.seq IS NOT NULL THEN EXECUTE format('SELECT setval(%L, (SELECT max(%I) FROM " + table.Replace("'", "''") + ")::bigint)', c.seq, c.attname); END IF; END LOOP; END $$",
                       new List<Variable>());
            }
        }

        private static bool IsAssignment(List<Token> t)
        {
            int k = 1;
            if (t[k].Is("DISTINCT"))
            {
                k++;
            }
            if (t[k].Is("TOP"))
            {
                k += t[k + 1].IsSym("(") ? 4 : 2;
            }
            return k + 1 < t.Count && t[k].Kind == TokenKind.Variable && t[k + 1].IsSym("=");
        }

        /// <summary>SELECT @a = x, @b = y FROM ...: the last row's values go to the variables.</summary>
        private void SelectAssign(List<Token> t, Frame f)
        {
            var targets = new List<Variable>();
            var query = new List<Token>();
            int first = t[1].Is("DISTINCT") ? 2 : 1;
            if (t[first].Is("TOP"))
            {
                first += t[first + 1].IsSym("(") ? 4 : 2;
            }
            bool itemStart = false;
            for (int k = 0, depth = 0; k < t.Count; k++)
            {
                itemStart |= k == first;
                if (itemStart && t[k].Kind == TokenKind.Variable && k + 1 < t.Count && t[k + 1].IsSym("="))
                {
                    targets.Add(Lookup(t[k], f));
                    k++;
                    itemStart = false;
                    continue;
                }
                depth += t[k].IsSym("(") ? 1 : t[k].IsSym(")") ? -1 : 0;
                itemStart = depth == 0 && t[k].IsSym(",");
                query.Add(t[k]);
            }
            var binds = new List<Variable>();
            var r = _s.Run(Translator.Expression(query, tok => Bind(tok, f, binds)), binds);
            _rowCount = r.Rows.Count;
            if (r.Rows.Count > 0)
            {
                var last = r.Rows[r.Rows.Count - 1];
                for (int i = 0; i < targets.Count; i++)
                {
                    targets[i].Value = Coerce(last[i], targets[i].Type);
                }
            }
        }

        private void Leave(Frame f)
        {
            foreach (string table in f.Temps)
            {
                _s.Run("DROP TABLE IF EXISTS " + Translator.Ident(table), new List<Variable>());
            }
        }
    }
}
