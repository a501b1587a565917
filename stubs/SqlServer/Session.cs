// Stand-in for SQL Server. SQL Server can't be had on these machines, so this project stands in for
// it: a Session is one client connection's T-SQL session, run on its own PostgreSQL connection. The
// T-SQL of a batch is split and interpreted by Interpreter.cs, each statement is translated by
// Translator.cs and executed by PostgreSQL, and the results are typed as SQL Server would type them.
using System.Data;
using System.Globalization;
using System.Text;
using Npgsql;
using NpgsqlTypes;

namespace SqlServerStandIn
{
    /// <summary>
    /// A T-SQL variable (also a parameter of sp_executesql or of a procedure). Type is the
    /// PostgreSQL type it is cast to; Table is set for table variables (a temp table name).
    /// </summary>
    internal sealed class Variable
    {
        public string Name;
        public string Type;
        public object Value;
        public string Table;
    }

    /// <summary>What one PostgreSQL statement gave back.</summary>
    internal sealed class PgResult
    {
        public List<ColumnInfo> Columns;
        public List<object[]> Rows;
        public long Affected = -1;
    }

    public sealed class Session : IDisposable
    {
        private const int HelperVersion = 1;
        private static readonly HashSet<string> Prepared = new HashSet<string>();
        private static readonly bool Trace = Environment.GetEnvironmentVariable("SQLSTANDIN_TRACE") == "1";
        private readonly NpgsqlConnection _pg;
        private NpgsqlTransaction _tx;

        internal int TranCount;
        internal bool NoCount;

        public Session(string pgBaseConnectionString, string database)
        {
            Database = database;
            var csb = new NpgsqlConnectionStringBuilder(pgBaseConnectionString)
            {
                Database = database.ToLowerInvariant(),
                SearchPath = "dbo,public",
                CommandTimeout = 0,
                Enlist = false
            };
            _pg = new NpgsqlConnection(csb.ConnectionString);
            try
            {
                _pg.Open();
                Prepare();
            }
            catch (PostgresException ex)
            {
                _pg.Dispose();
                throw new SqlServerError(ex.MessageText, 4060);
            }
        }

        public string Database { get; }

        public bool InTransaction => _tx != null;

        public void BeginTransaction(IsolationLevel level)
        {
            if (_tx != null)
            {
                TranCount++;
                return;
            }
            // READ UNCOMMITTED, and any level not listed here, becomes READ COMMITTED, and
            // SNAPSHOT becomes REPEATABLE READ. So dirty reads never happen in this stub, unlike
            // SQL Server under READ UNCOMMITTED.
            var pgLevel = level == IsolationLevel.Serializable ? IsolationLevel.Serializable
                : level == IsolationLevel.RepeatableRead || level == IsolationLevel.Snapshot ? IsolationLevel.RepeatableRead
                : IsolationLevel.ReadCommitted;
            _tx = _pg.BeginTransaction(pgLevel);
            TranCount = 1;
        }

        public void Commit()
        {
            if (_tx == null)
            {
                throw new SqlServerError("The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.", 3902);
            }
            if (--TranCount > 0)
            {
                return;
            }
            try
            {
                _tx.Commit();
            }
            catch (PostgresException ex)
            {
                throw Wrap(ex);
            }
            finally
            {
                _tx.Dispose();
                _tx = null;
            }
        }

        public void Rollback()
        {
            if (_tx == null)
            {
                throw new SqlServerError("The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.", 3903);
            }
            _tx.Rollback();
            _tx.Dispose();
            _tx = null;
            TranCount = 0;
        }

        public void Reset()
        {
            if (_tx != null)
            {
                Rollback();
            }
            NoCount = false;
            Run("DISCARD TEMP", new List<Variable>());
        }

        public void Execute(string tsql, IList<SqlParam> parameters, IResultSink sink)
        {
            var scope = new Dictionary<string, Variable>(StringComparer.OrdinalIgnoreCase);
            foreach (var p in parameters)
            {
                scope[p.Name] = new Variable { Name = p.Name, Type = PgTypeOf(p), Value = p.Value };
            }
            new Interpreter(this, sink).RunBatch(tsql, scope);
            foreach (var p in parameters.Where(p => p.IsOutput))
            {
                object value = scope[p.Name].Value;
                p.Value = value == DBNull.Value ? null : value;
            }
        }

        public void Dispose()
        {
            _tx?.Dispose();
            _pg.Dispose();
        }

        public static void RunScript(string pgBaseConnectionString, string database, string script)
        {
            using var session = new Session(pgBaseConnectionString, database);
            var batch = new StringBuilder();
            int number = 1;
            int line = 1;
            int start = 1;
            foreach (string text in (script.Replace("\r\n", "\n") + "\nGO").Split('\n'))
            {
                if (text.Trim().Equals("GO", StringComparison.OrdinalIgnoreCase))
                {
                    if (batch.ToString().Trim().Length > 0)
                    {
                        try
                        {
                            session.Execute(batch.ToString(), new List<SqlParam>(), new NullSink());
                        }
                        catch (SqlServerError ex)
                        {
                            throw new SqlServerError("batch " + number + " (line " + start + "): " + ex.Message, ex.Number);
                        }
                        number++;
                    }
                    batch.Clear();
                    start = line + 1;
                }
                else
                {
                    batch.Append(text).Append('\n');
                }
                line++;
            }
        }

        private sealed class NullSink : IResultSink
        {
            public void ResultSet(IReadOnlyList<ColumnInfo> columns, IReadOnlyList<object[]> rows)
            {
            }

            public void RowsAffected(long count)
            {
            }
        }

        /// <summary>
        /// Runs one PostgreSQL statement with positional parameters ($1, $2, ... in the order of
        /// binds). Inside a transaction the statement runs under a savepoint, so that a failing
        /// statement leaves the transaction usable, as SQL Server does.
        /// </summary>
        internal PgResult Run(string sql, IList<Variable> binds)
        {
            if (Trace)
            {
                Console.Error.WriteLine("pg> " + sql);
            }
            var tx = _tx;
            using var batch = new NpgsqlBatch(_pg, tx);
            var cmd = new NpgsqlBatchCommand(sql);
            foreach (var b in binds)
            {
                cmd.Parameters.Add(MakeParam(b.Type, b.Value));
            }
            if (tx != null)
            {
                batch.BatchCommands.Add(new NpgsqlBatchCommand("SAVEPOINT ss"));
            }
            batch.BatchCommands.Add(cmd);
            if (tx != null)
            {
                batch.BatchCommands.Add(new NpgsqlBatchCommand("RELEASE SAVEPOINT ss"));
            }
            try
            {
                var result = new PgResult();
                using (var r = batch.ExecuteReader())
                {
                    do
                    {
                        if (r.FieldCount == 0)
                        {
                            continue;
                        }
                        result.Rows = new List<object[]>();
                        var types = Enumerable.Range(0, r.FieldCount).Select(r.GetDataTypeName).ToArray();
                        while (r.Read())
                        {
                            var row = new object[r.FieldCount];
                            for (int i = 0; i < row.Length; i++)
                            {
                                row[i] = ReadValue(r, i, types[i]);
                            }
                            result.Rows.Add(row);
                        }
                        result.Columns = Enumerable.Range(0, r.FieldCount).Select(i => Column(r.GetName(i), types[i], result.Rows, i)).ToList();
                    }
                    while (r.NextResult());
                }
                result.Affected = (long)cmd.Rows;
                return result;
            }
            catch (PostgresException ex)
            {
                if (tx != null && tx.Connection != null)
                {
                    using var undo = new NpgsqlCommand("ROLLBACK TO SAVEPOINT ss; RELEASE SAVEPOINT ss", _pg, tx);
                    undo.ExecuteNonQuery();
                }
                throw Wrap(ex);
            }
        }

        /// <summary>
        /// The message text stays PostgreSQL's own. Any SQLSTATE not listed gets 50000, the number
        /// SQL Server gives RAISERROR messages passed as text, not its own engine errors. Every
        /// unique violation gets 2627, where SQL Server gives 2601 when a unique index rather than
        /// a constraint is violated.
        /// </summary>
        internal static SqlServerError Wrap(PostgresException ex)
        {
            int number = ex.SqlState switch
            {
                "23505" => 2627,
                "23502" => 515,
                "23503" => 547,
                "22012" => 8134,
                "42P01" => 208,
                "42703" => 207,
                "42P07" => 2714,
                "22001" => 8152,
                _ => 50000
            };
            return new SqlServerError(ex.MessageText, number);
        }

        // ---- types ----

        /// <summary>The PostgreSQL type an sp_executesql parameter is bound with.</summary>
        private static string PgTypeOf(SqlParam p) => p.Type switch
        {
            SqlDbType.Int => "int",
            SqlDbType.BigInt => "bigint",
            SqlDbType.SmallInt or SqlDbType.TinyInt => "smallint",
            SqlDbType.Bit => "boolean",
            SqlDbType.Decimal or SqlDbType.Money or SqlDbType.SmallMoney => "numeric",
            SqlDbType.Float => "float8",
            SqlDbType.Real => "float4",
            SqlDbType.DateTime or SqlDbType.DateTime2 or SqlDbType.SmallDateTime => "timestamp",
            SqlDbType.Date => "date",
            SqlDbType.UniqueIdentifier => "uuid",
            SqlDbType.Binary or SqlDbType.VarBinary or SqlDbType.Image or SqlDbType.Timestamp => "bytea",
            _ => p.Size > 0 && p.Size < 8000 ? "varchar(" + p.Size + ")" : "text"
        };

        /// <summary>
        /// Parameters of string types are sent untyped, so that PostgreSQL coerces them to what
        /// they are compared with, as SQL Server converts strings implicitly.
        /// </summary>
        internal static NpgsqlDbType DbTypeOf(string pgType)
        {
            string t = pgType.ToLowerInvariant();
            if (t == "int" || t == "integer") return NpgsqlDbType.Integer;
            if (t == "bigint") return NpgsqlDbType.Bigint;
            if (t == "smallint") return NpgsqlDbType.Smallint;
            if (t == "boolean") return NpgsqlDbType.Boolean;
            if (t.StartsWith("numeric")) return NpgsqlDbType.Numeric;
            if (t == "float8") return NpgsqlDbType.Double;
            if (t == "float4") return NpgsqlDbType.Real;
            if (t.StartsWith("timestamp")) return NpgsqlDbType.Timestamp;
            if (t == "date") return NpgsqlDbType.Date;
            if (t == "uuid") return NpgsqlDbType.Uuid;
            if (t == "bytea") return NpgsqlDbType.Bytea;
            return NpgsqlDbType.Unknown;
        }

        private static NpgsqlParameter MakeParam(string pgType, object value)
        {
            var type = DbTypeOf(pgType);
            var p = new NpgsqlParameter { NpgsqlDbType = type };
            p.Value = value == null || value == DBNull.Value ? DBNull.Value : ClrValue(value, type, pgType);
            return p;
        }

        /// <summary>Converts a value to the CLR type that goes with a PostgreSQL type.</summary>
        internal static object ClrValue(object value, NpgsqlDbType type, string pgType)
        {
            var inv = CultureInfo.InvariantCulture;
            switch (type)
            {
                case NpgsqlDbType.Boolean:
                    // A string other than "1" or "true" (in any case) gives false. So "2" and
                    // "yes" both become false, where SQL Server turns "2" into 1 and rejects "yes"
                    // with a conversion error.
                    return value is string s ? s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase) : Convert.ToBoolean(value, inv);
                case NpgsqlDbType.Uuid:
                    return value is Guid g ? g : Guid.Parse(Convert.ToString(value, inv));
                case NpgsqlDbType.Unknown:
                    string text = value is DateTime d ? d.ToString("yyyy-MM-dd HH:mm:ss.fff", inv) : value is bool b ? (b ? "1" : "0") : Convert.ToString(value, inv);
                    return pgType.StartsWith("char") ? text.TrimEnd() : text;
                default:
                    return type switch
                    {
                        NpgsqlDbType.Integer => Convert.ToInt32(value, inv),
                        NpgsqlDbType.Bigint => Convert.ToInt64(value, inv),
                        NpgsqlDbType.Smallint => Convert.ToInt16(value, inv),
                        NpgsqlDbType.Numeric => Convert.ToDecimal(value, inv),
                        NpgsqlDbType.Double => Convert.ToDouble(value, inv),
                        NpgsqlDbType.Real => Convert.ToSingle(value, inv),
                        NpgsqlDbType.Timestamp or NpgsqlDbType.Date => Convert.ToDateTime(value, inv),
                        _ => value
                    };
            }
        }

        private static object ReadValue(NpgsqlDataReader r, int i, string typeName)
        {
            if (r.IsDBNull(i))
            {
                return DBNull.Value;
            }
            switch (BaseName(typeName))
            {
                case "date":
                case "timestamp without time zone":
                    return r.GetDateTime(i);
                case "timestamp with time zone":
                    return r.GetDateTime(i).ToLocalTime();
                case "oid":
                    return Convert.ToInt64(r.GetValue(i));
            }
            object v = r.GetValue(i);
            return v is int || v is long || v is short || v is bool || v is decimal || v is double || v is float || v is Guid || v is byte[] || v is string
                ? v
                : Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        /// <summary>The type name without its modifier: "timestamp(3) without time zone" gives "timestamp without time zone".</summary>
        private static string BaseName(string typeName)
        {
            int open = typeName.IndexOf('(');
            return open < 0 ? typeName : (typeName.Substring(0, open) + typeName.Substring(typeName.IndexOf(')') + 1)).Trim();
        }

        /// <summary>The column as SQL Server would type it, from the PostgreSQL type and typmod.</summary>
        private static ColumnInfo Column(string name, string typeName, List<object[]> rows, int index)
        {
            var c = new ColumnInfo { Name = name == "?column?" || name.StartsWith("ss_") ? "" : name, Size = -1 };
            int open = typeName.IndexOf('(');
            int[] mods = open < 0
                ? new int[0]
                : typeName.Substring(open + 1, typeName.IndexOf(')') - open - 1).Split(',').Select(x => int.Parse(x.Trim())).ToArray();
            string baseName = BaseName(typeName);
            c.Type = baseName switch
            {
                "integer" => SqlDbType.Int,
                "bigint" or "oid" => SqlDbType.BigInt,
                "smallint" => SqlDbType.SmallInt,
                "boolean" => SqlDbType.Bit,
                "double precision" => SqlDbType.Float,
                "real" => SqlDbType.Real,
                "timestamp without time zone" or "timestamp with time zone" => SqlDbType.DateTime,
                "date" => SqlDbType.Date,
                "uuid" => SqlDbType.UniqueIdentifier,
                "bytea" => SqlDbType.VarBinary,
                "numeric" => SqlDbType.Decimal,
                _ => SqlDbType.NVarChar
            };
            if (c.Type == SqlDbType.NVarChar)
            {
                c.Size = mods.Length == 1 ? mods[0] : typeName == "character" ? 1 : -1;
            }
            else if (c.Type == SqlDbType.Decimal)
            {
                // An unconstrained numeric (a sum, a division) gets the scale its values need.
                int scale = rows.Select(row => row[index]).OfType<decimal>().Select(d => (int)d.Scale).DefaultIfEmpty(0).Max();
                // A numeric with no typmod is reported with precision 38 and the largest scale
                // among the returned values, capped at 28. For example, rows holding 1.5 and 2.125
                // report scale 3, so the same query can report different scales on different data.
                // SQL Server derives precision and scale from the expression's operand types only.
                c.Precision = (byte)(mods.Length > 0 ? mods[0] : 38);
                c.Scale = (byte)(mods.Length > 1 ? mods[1] : mods.Length > 0 ? 0 : Math.Min(scale, 28));
            }
            return c;
        }

        // ---- helpers created in each database ----

        private void Prepare()
        {
            lock (Prepared)
            {
                if (Prepared.Contains(_pg.Database))
                {
                    return;
                }
                using (var check = new NpgsqlCommand("SELECT prosrc FROM pg_proc WHERE proname = 'ss_version'", _pg))
                {
                    if (!string.Equals((check.ExecuteScalar() as string)?.Trim(), "SELECT " + HelperVersion))
                    {
                        using var install = new NpgsqlCommand("SELECT pg_advisory_lock(7013);\n" + HelperSql() + "SELECT pg_advisory_unlock(7013);", _pg);
                        install.ExecuteNonQuery();
                    }
                }
                Prepared.Add(_pg.Database);
            }
        }

        /// <summary>
        /// SCOPE_IDENTITY is backed by lastval(), which gives the latest sequence value drawn
        /// anywhere in the session, triggers included, and NULL until one is drawn. SQL Server's
        /// SCOPE_IDENTITY is limited to identity values inserted in the current scope.
        /// </summary>
        private static string HelperSql()
        {
            // ss_object_id never reads its second argument, so OBJECT_ID ignores the object type
            // that SQL Server filters by, and it returns -1 for a procedure kept only in
            // dbo.__procs. ss_serverproperty answers only EngineEdition and gives NULL for every
            // other property SQL Server reports.
            var sb = new StringBuilder(@"
CREATE SCHEMA IF NOT EXISTS dbo;
CREATE TABLE IF NOT EXISTS dbo.__procs (name text PRIMARY KEY, definition text NOT NULL);
UPDATE pg_cast SET castcontext = 'a' WHERE castsource = 'integer'::regtype AND casttarget = 'boolean'::regtype;
CREATE OR REPLACE FUNCTION public.ss_len(text) RETURNS int LANGUAGE sql IMMUTABLE AS 'SELECT length(rtrim($1))';
CREATE OR REPLACE FUNCTION public.ss_len(numeric) RETURNS int LANGUAGE sql IMMUTABLE AS 'SELECT length($1::text)';
CREATE OR REPLACE FUNCTION public.ss_charindex(text, text, int) RETURNS int LANGUAGE sql IMMUTABLE AS
  'SELECT CASE WHEN strpos(lower(substr($2, greatest($3, 1))), lower($1)) = 0 THEN 0 ELSE strpos(lower(substr($2, greatest($3, 1))), lower($1)) + greatest($3, 1) - 1 END';
CREATE OR REPLACE FUNCTION public.ss_fmt(timestamp, int) RETURNS text LANGUAGE sql IMMUTABLE AS $$
  SELECT to_char($1, CASE $2 WHEN 23 THEN 'YYYY-MM-DD' WHEN 112 THEN 'YYYYMMDD' WHEN 121 THEN 'YYYY-MM-DD HH24:MI:SS.MS'
    WHEN 21 THEN 'YYYY-MM-DD HH24:MI:SS.MS' WHEN 102 THEN 'YYYY.MM.DD' WHEN 111 THEN 'YYYY/MM/DD' WHEN 108 THEN 'HH24:MI:SS'
    WHEN 8 THEN 'HH24:MI:SS' WHEN 126 THEN 'YYYY-MM-DD""T""HH24:MI:SS.MS' ELSE 'YYYY-MM-DD HH24:MI:SS' END) $$;
CREATE OR REPLACE FUNCTION public.ss_fmt(text, int) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT $1';
CREATE OR REPLACE FUNCTION public.ss_fmt(numeric, int) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT $1::text';
CREATE OR REPLACE FUNCTION public.ss_fmt(double precision, int) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT $1::text';
CREATE OR REPLACE FUNCTION public.ss_datediff(text, timestamp, timestamp) RETURNS int LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE $1
    WHEN 'year' THEN date_part('year', $3) - date_part('year', $2)
    WHEN 'quarter' THEN (date_part('year', $3) - date_part('year', $2)) * 4 + date_part('quarter', $3) - date_part('quarter', $2)
    WHEN 'month' THEN (date_part('year', $3) - date_part('year', $2)) * 12 + date_part('month', $3) - date_part('month', $2)
    WHEN 'week' THEN (($3::date - date_part('dow', $3)::int) - ($2::date - date_part('dow', $2)::int)) / 7
    WHEN 'day' THEN $3::date - $2::date
    WHEN 'hour' THEN date_part('epoch', date_trunc('hour', $3) - date_trunc('hour', $2)) / 3600
    WHEN 'minute' THEN date_part('epoch', date_trunc('minute', $3) - date_trunc('minute', $2)) / 60
    WHEN 'second' THEN date_part('epoch', date_trunc('second', $3) - date_trunc('second', $2))
    ELSE date_part('epoch', $3 - $2) * 1000 END::int $$;
CREATE OR REPLACE FUNCTION public.ss_scope_identity() RETURNS numeric LANGUAGE plpgsql VOLATILE AS
  'BEGIN RETURN lastval(); EXCEPTION WHEN others THEN RETURN NULL; END';
CREATE OR REPLACE FUNCTION public.ss_serverproperty(text) RETURNS text LANGUAGE sql STABLE AS $$
  SELECT CASE lower($1) WHEN 'engineedition' THEN '3' END $$;
CREATE OR REPLACE FUNCTION public.ss_object_id(text, text DEFAULT NULL) RETURNS int LANGUAGE plpgsql STABLE AS $$
DECLARE n text := regexp_replace(regexp_replace(lower(replace(replace($1, '[', ''), ']', '')), '^tempdb\.[^.]*\.', ''), '^dbo\.', '');
BEGIN
  RETURN coalesce(
    (SELECT (c.oid::bigint % 2147483647)::int FROM pg_class c WHERE c.relname = n AND c.relkind IN ('r', 'v', 'p', 'm')
      AND (c.relnamespace = pg_my_temp_schema() OR c.relnamespace::regnamespace::text IN ('dbo', 'public')) LIMIT 1),
    (SELECT (p.oid::bigint % 2147483647)::int FROM pg_proc p WHERE p.proname = n AND p.pronamespace = 'dbo'::regnamespace LIMIT 1),
    (SELECT -1 FROM dbo.__procs WHERE name = n));
END $$;
CREATE OR REPLACE FUNCTION public.ss_add_i2(int, smallint) RETURNS int LANGUAGE sql IMMUTABLE AS
  'SELECT CASE WHEN $2 IS NULL THEN $1 ELSE coalesce($1, 0) + $2 END';
CREATE OR REPLACE AGGREGATE public.ss_sum(int) (sfunc = int4pl, stype = int);
CREATE OR REPLACE AGGREGATE public.ss_sum(smallint) (sfunc = ss_add_i2, stype = int);
CREATE OR REPLACE AGGREGATE public.ss_sum(bigint) (sfunc = int8pl, stype = bigint);
CREATE OR REPLACE AGGREGATE public.ss_sum(numeric) (sfunc = numeric_add, stype = numeric);
CREATE OR REPLACE AGGREGATE public.ss_sum(double precision) (sfunc = float8pl, stype = double precision);
CREATE OR REPLACE AGGREGATE public.ss_sum(real) (sfunc = float4pl, stype = real);
CREATE OR REPLACE FUNCTION public.ss_add_days(timestamp, int) RETURNS timestamp LANGUAGE sql IMMUTABLE AS 'SELECT $1 + $2 * interval ''1 day''';
CREATE OR REPLACE FUNCTION public.ss_sub_days(timestamp, int) RETURNS timestamp LANGUAGE sql IMMUTABLE AS 'SELECT $1 - $2 * interval ''1 day''';
");
            // T-SQL's implicit conversions: strings compared with dates and numbers are converted,
            // bit compares with 0/1, string + string concatenates, datetime + n adds days.
            var operators = new List<string> { "+|text|text|textcat", "+|timestamp|int|ss_add_days", "-|timestamp|int|ss_sub_days" };
            var pairs = new[]
            {
                ("text", "timestamp", "$1::timestamp", "$2"), ("timestamp", "text", "$1", "$2::timestamp"),
                ("text", "numeric", "$1::numeric", "$2"), ("numeric", "text", "$1", "$2::numeric"),
                ("boolean", "int", "$1", "($2 <> 0)"), ("int", "boolean", "($1 <> 0)", "$2")
            };
            var comparisons = new[] { ("=", "eq"), ("<>", "ne"), ("<", "lt"), ("<=", "le"), (">", "gt"), (">=", "ge") };
            foreach (var (left, right, l, r) in pairs)
            {
                foreach (var (op, name) in comparisons)
                {
                    string fn = "ss_" + name + "_" + left.Substring(0, 3) + "_" + right.Substring(0, 3);
                    sb.Append("CREATE OR REPLACE FUNCTION public." + fn + "(" + left + ", " + right + ") RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT " + l + " " + op + " " + r + "';\n");
                    operators.Add(op + "|" + left + "|" + right + "|" + fn);
                }
            }
            foreach (string o in operators)
            {
                string[] p = o.Split('|');
                sb.Append("DO $$ BEGIN CREATE OPERATOR public." + p[0] + " (leftarg = " + p[1] + ", rightarg = " + p[2] + ", function = " + p[3] + "); EXCEPTION WHEN duplicate_function THEN NULL; END $$;\n");
            }
            sb.Append("CREATE OR REPLACE FUNCTION public.ss_version() RETURNS int LANGUAGE sql AS 'SELECT " + HelperVersion + "';\n");
            return sb.ToString();
        }
    }
}
