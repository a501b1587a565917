// Stand-in for SQL Server: stored procedures and scalar functions for the batch interpreter.
// CREATE PROCEDURE stores its text in dbo.__procs of the database; EXEC reads it back and interprets
// the body with the arguments bound to its parameters (positional, named, defaults, OUTPUT).
// CREATE FUNCTION of a scalar function whose body is one RETURN becomes a PostgreSQL SQL function.
using System.Globalization;

namespace SqlServerStandIn
{
    internal sealed partial class Interpreter
    {
        private static string NameOf(Token t) => (t.Kind == TokenKind.Quoted ? t.Value : t.Text).ToLowerInvariant();

        /// <summary>A name that may be schema-qualified, at t[k]; k moves past it.</summary>
        private static (string schema, string name) QualifiedName(List<Token> t, ref int k)
        {
            string schema = null;
            string name = NameOf(t[k++]);
            while (k + 1 < t.Count && t[k].IsSym("."))
            {
                schema = name;
                name = NameOf(t[k + 1]);
                k += 2;
            }
            return (schema, name);
        }

        private static List<Variable> Text(params string[] values) => values.Select(v => new Variable { Type = "text", Value = v }).ToList();

        /// <summary>CREATE/ALTER/DROP of procedures and functions; false for anything else.</summary>
        private bool Module(List<Token> t, Frame f)
        {
            int k = t[1].Is("OR") ? 3 : 1;
            bool proc = t[k].Is("PROC") || t[k].Is("PROCEDURE");
            if (t[0].Is("DROP"))
            {
                if (!proc)
                {
                    return false;
                }
                bool ifExists = t[k + 1].Is("IF");
                foreach (var item in Split(t, k + (ifExists ? 3 : 1), t.Count))
                {
                    int j = 0;
                    string name = QualifiedName(item, ref j).name;
                    if (_s.Run("DELETE FROM dbo.__procs WHERE name = $1", Text(name)).Affected == 0 && !ifExists)
                    {
                        throw new SqlServerError("Cannot drop the procedure '" + name + "', because it does not exist or you do not have permission.", 3701);
                    }
                }
                return true;
            }
            if (proc)
            {
                string text = string.Join(" ", t.Select(x => x.Text));
                var parsed = Parse(text);
                // The upsert means CREATE of an existing procedure silently replaces it, where SQL
                // Server fails with error 2714. ALTER of a missing procedure creates it, where SQL
                // Server reports an error. Names are stored lowercased and without their schema,
                // so procedures of the same name in different schemas share one row here, unlike
                // SQL Server.
                _s.Run("INSERT INTO dbo.__procs (name, definition) VALUES ($1, $2) ON CONFLICT (name) DO UPDATE SET definition = excluded.definition", Text(parsed.Name, text));
                return true;
            }
            if (t[k].Is("FUNCTION"))
            {
                CreateFunction(t, k + 1);
                return true;
            }
            return false;
        }

        private static Procedure Parse(string text)
        {
            lock (Procedures)
            {
                if (Procedures.TryGetValue(text, out var cached))
                {
                    return cached;
                }
            }
            var t = Lexer.Lex(text);
            int k = t[1].Is("OR") ? 4 : 2;
            var proc = new Procedure { Name = QualifiedName(t, ref k).name };
            proc.Parameters = ParseParameters(t, ref k);
            while (k < t.Count && !t[k].Is("AS"))
            {
                k++;
            }
            proc.Body = Parser.Parse(t.GetRange(k + 1, Math.Max(0, t.Count - k - 1)));
            lock (Procedures)
            {
                Procedures[text] = proc;
            }
            return proc;
        }

        /// <summary>@name [AS] type [= default] [OUTPUT] [READONLY], ... optionally in parentheses.</summary>
        private static List<Parameter> ParseParameters(List<Token> t, ref int k)
        {
            var list = new List<Parameter>();
            bool paren = k < t.Count && t[k].IsSym("(");
            k += paren ? 1 : 0;
            while (k < t.Count && t[k].Kind == TokenKind.Variable)
            {
                var p = new Parameter { Name = t[k++].Text };
                k += t[k].Is("AS") ? 1 : 0;
                p.Type = Translator.TypeAt(t, ref k, false);
                k += k < t.Count && t[k].Is("VARYING") ? 1 : 0;
                if (k < t.Count && t[k].IsSym("="))
                {
                    int s = ++k;
                    while (k < t.Count && !(t[k].IsSym(",") || t[k].IsSym(")") || t[k].Is("OUT") || t[k].Is("OUTPUT") || t[k].Is("READONLY") || t[k].Is("AS") || t[k].Is("WITH")))
                    {
                        k++;
                    }
                    p.Default = t.GetRange(s, k - s);
                }
                while (k < t.Count && (t[k].Is("OUT") || t[k].Is("OUTPUT") || t[k].Is("READONLY")))
                {
                    p.Output |= !t[k++].Is("READONLY");
                }
                list.Add(p);
                k += k < t.Count && t[k].IsSym(",") ? 1 : 0;
            }
            k += paren && k < t.Count && t[k].IsSym(")") ? 1 : 0;
            return list;
        }

        private void Exec(List<Token> t, Frame f)
        {
            int k = 1;
            // The "@r =" part is skipped and never assigned, so the variable keeps its old value,
            // whereas SQL Server stores the procedure's return status in it.
            if (t[k].Kind == TokenKind.Variable && k + 1 < t.Count && t[k + 1].IsSym("="))
            {
                k += 2;
            }
            if (t[k].IsSym("("))
            {
                string sql = Convert.ToString(Eval(t.GetRange(k, t.Count - k), f), CultureInfo.InvariantCulture);
                Call(new Procedure { Name = "EXEC", Parameters = new List<Parameter>(), Body = Parser.Parse(Lexer.Lex(sql)) }, new List<List<Token>>(), f);
                return;
            }
            string name = QualifiedName(t, ref k).name;
            var args = Split(t, k, t.Count);
            switch (name)
            {
                case "sp_executesql":
                    string sql = Convert.ToString(Eval(Value(args[0]), f), CultureInfo.InvariantCulture);
                    var parameters = new List<Parameter>();
                    if (args.Count > 1)
                    {
                        int j = 0;
                        parameters = ParseParameters(Lexer.Lex(Convert.ToString(Eval(Value(args[1]), f), CultureInfo.InvariantCulture)), ref j);
                    }
                    Call(new Procedure { Name = name, Parameters = parameters, Body = Parser.Parse(Lexer.Lex(sql)) }, args.Skip(2).ToList(), f);
                    return;
                // These calls are accepted and ignored, so no extended property is ever stored,
                // unlike SQL Server.
                case "sp_addextendedproperty":
                case "sp_updateextendedproperty":
                case "sp_dropextendedproperty":
                    return;
            }
            var r = _s.Run("SELECT definition FROM dbo.__procs WHERE name = $1", Text(name));
            if (r.Rows.Count == 0)
            {
                throw new SqlServerError("Could not find stored procedure '" + name + "'.", 2812);
            }
            Call(Parse((string)r.Rows[0][0]), args, f);
        }

        /// <summary>The value part of an argument: without "@name =" and without OUTPUT.</summary>
        private static List<Token> Value(List<Token> arg)
        {
            int s = arg.Count > 2 && arg[0].Kind == TokenKind.Variable && arg[1].IsSym("=") ? 2 : 0;
            bool output = arg[arg.Count - 1].Is("OUTPUT") || arg[arg.Count - 1].Is("OUT");
            return arg.GetRange(s, arg.Count - s - (output ? 1 : 0));
        }

        private void Call(Procedure proc, List<List<Token>> args, Frame caller)
        {
            var frame = new Frame { Vars = new Dictionary<string, Variable>(StringComparer.OrdinalIgnoreCase), InProc = true };
            var outputs = new List<(Variable target, string parameter)>();
            int position = 0;
            foreach (var arg in args)
            {
                Parameter p;
                if (arg.Count > 2 && arg[0].Kind == TokenKind.Variable && arg[1].IsSym("="))
                {
                    p = proc.Parameters.FirstOrDefault(x => x.Name.Equals(arg[0].Text, StringComparison.OrdinalIgnoreCase))
                        ?? throw new SqlServerError(arg[0].Text + " is not a parameter for procedure " + proc.Name + ".", 8145);
                }
                else if (position < proc.Parameters.Count)
                {
                    // Positional arguments are accepted even after named ones here, whereas SQL
                    // Server raises error 119 once a named argument has been used.
                    p = proc.Parameters[position++];
                }
                else
                {
                    throw new SqlServerError("Procedure or function " + proc.Name + " has too many arguments specified.", 8144);
                }
                var value = Value(arg);
                if (value.Count == 1 && value[0].Is("DEFAULT"))
                {
                    continue;
                }
                frame.Vars[p.Name] = new Variable { Name = p.Name, Type = p.Type, Value = Coerce(Eval(value, caller), p.Type) };
                bool output = arg[arg.Count - 1].Is("OUTPUT") || arg[arg.Count - 1].Is("OUT");
                // An argument marked OUTPUT is copied back even when its parameter was not
                // declared OUTPUT, whereas SQL Server raises error 8162 for that case.
                if (output && value.Count == 1 && value[0].Kind == TokenKind.Variable)
                {
                    outputs.Add((Lookup(value[0], caller), p.Name));
                }
            }
            foreach (var p in proc.Parameters.Where(x => !frame.Vars.ContainsKey(x.Name)))
            {
                if (p.Default == null)
                {
                    throw new SqlServerError("Procedure or function '" + proc.Name + "' expects parameter '" + p.Name + "', which was not supplied.", 201);
                }
                // Defaults are evaluated as full expressions in the new frame, so they may use
                // earlier parameters, whereas SQL Server accepts only constants or NULL as
                // defaults.
                frame.Vars[p.Name] = new Variable { Name = p.Name, Type = p.Type, Value = Coerce(Eval(p.Default, frame), p.Type) };
            }
            bool noCount = _s.NoCount;
            try
            {
                Run(proc.Body, frame);
            }
            finally
            {
                _s.NoCount = noCount;
                Leave(frame);
            }
            foreach (var (target, parameter) in outputs)
            {
                target.Value = Coerce(frame.Vars[parameter].Value, target.Type);
            }
        }

        private void CreateFunction(List<Token> t, int k)
        {
            var (schema, name) = QualifiedName(t, ref k);
            var parameters = ParseParameters(t, ref k);
            if (!t[k].Is("RETURNS"))
            {
                throw new SqlServerError("Incorrect syntax near '" + t[k].Text + "': RETURNS expected.", 102);
            }
            k++;
            string type = Translator.TypeAt(t, ref k, false);
            while (k < t.Count && !t[k].Is("AS"))
            {
                k++;
            }
            int s = k + 1;
            int e = t.Count;
            if (s < e && t[s].Is("BEGIN"))
            {
                s++;
                e = t.FindLastIndex(x => x.Is("END"));
            }
            while (e > s && t[e - 1].IsSym(";"))
            {
                e--;
            }
            if (s >= e || !t[s].Is("RETURN") || type == "table")
            {
                throw new SqlServerError("Only scalar functions whose body is one RETURN are supported by this server.");
            }
            string body = Translator.Expression(t.GetRange(s + 1, e - s - 1), tok =>
            {
                int i = parameters.FindIndex(p => p.Name.Equals(tok.Text, StringComparison.OrdinalIgnoreCase));
                return i >= 0 ? "$" + (i + 1) : throw new SqlServerError("Must declare the scalar variable \"" + tok.Text + "\".", 137);
            });
            _s.Run("CREATE OR REPLACE FUNCTION " + Translator.Ident(schema ?? "dbo") + "." + Translator.Ident(name) +
                   "(" + string.Join(", ", parameters.Select(p => p.Type)) + ") RETURNS " + type +
                   " LANGUAGE sql AS $fn$ SELECT CAST((" + body + ") AS " + type + ") $fn$", new List<Variable>());
        }
    }
}
