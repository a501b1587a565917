// Stand-in for SQL Server: splits T-SQL text into tokens, so that translation never looks inside
// string literals or comments.
using System.Text;

namespace SqlServerStandIn
{
    public enum TokenKind
    {
        Word,      // keyword or plain identifier, also #temp and ##temp names
        Quoted,    // [name] or "name"; Value is the name without the quotes
        Variable,  // @name or @@name
        String,    // 'text' or N'text'; Value is the text without the quotes
        Number,
        Binary,    // 0x0A0B
        Symbol
    }

    public sealed class Token
    {
        public TokenKind Kind;
        public string Text;
        public string Value;
        public int Line;

        public string Upper => Kind == TokenKind.Word ? Text.ToUpperInvariant() : null;

        public bool Is(string word) => Kind == TokenKind.Word && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);

        public bool IsSym(string symbol) => Kind == TokenKind.Symbol && Text == symbol;

        public override string ToString() => Text;
    }

    public static class Lexer
    {
        private static readonly string[] Operators = { "<=", ">=", "<>", "!=", "!<", "!>", "+=", "-=", "*=", "/=", "%=", "|=", "&=", "^=", "::" };

        public static List<Token> Lex(string sql)
        {
            var tokens = new List<Token>();
            int i = 0;
            int line = 1;
            while (i < sql.Length)
            {
                char c = sql[i];
                if (c == '\n')
                {
                    line++;
                    i++;
                    continue;
                }
                if (char.IsWhiteSpace(c))
                {
                    i++;
                    continue;
                }
                int start = i;
                if (c == '-' && Next(sql, i) == '-')
                {
                    while (i < sql.Length && sql[i] != '\n')
                    {
                        i++;
                    }
                    continue;
                }
                // An unclosed block comment here silently swallows the rest of the text, whereas
                // SQL Server rejects the batch with a missing end comment mark error.
                if (c == '/' && Next(sql, i) == '*')
                {
                    int depth = 0;
                    while (i < sql.Length)
                    {
                        if (sql[i] == '/' && Next(sql, i) == '*')
                        {
                            depth++;
                            i += 2;
                        }
                        else if (sql[i] == '*' && Next(sql, i) == '/')
                        {
                            depth--;
                            i += 2;
                            if (depth == 0)
                            {
                                break;
                            }
                        }
                        else
                        {
                            line += sql[i] == '\n' ? 1 : 0;
                            i++;
                        }
                    }
                    continue;
                }
                var t = new Token { Line = line };
                if (c == '\'' || ((c == 'N' || c == 'n') && Next(sql, i) == '\''))
                {
                    i = Quoted(sql, c == '\'' ? i : i + 1, '\'', out t.Value);
                    t.Kind = TokenKind.String;
                }
                else if (c == '[' || c == '"')
                {
                    i = Quoted(sql, i, c == '[' ? ']' : '"', out t.Value);
                    t.Kind = TokenKind.Quoted;
                }
                else if (c == '0' && (Next(sql, i) == 'x' || Next(sql, i) == 'X'))
                {
                    i += 2;
                    while (i < sql.Length && Uri.IsHexDigit(sql[i]))
                    {
                        i++;
                    }
                    t.Kind = TokenKind.Binary;
                }
                else if (char.IsDigit(c) || (c == '.' && char.IsDigit(Next(sql, i))))
                {
                    while (i < sql.Length && (char.IsDigit(sql[i]) || sql[i] == '.'))
                    {
                        i++;
                    }
                    if (i < sql.Length && (sql[i] == 'e' || sql[i] == 'E') && (char.IsDigit(Next(sql, i)) || ((Next(sql, i) == '-' || Next(sql, i) == '+') && i + 2 < sql.Length && char.IsDigit(sql[i + 2]))))
                    {
                        i += 2;
                        while (i < sql.Length && char.IsDigit(sql[i]))
                        {
                            i++;
                        }
                    }
                    t.Kind = TokenKind.Number;
                }
                else if (IsWordChar(c) || c == '#' || c == '@')
                {
                    i++;
                    while (i < sql.Length && (IsWordChar(sql[i]) || char.IsDigit(sql[i]) || sql[i] == '$' || sql[i] == '#' || sql[i] == '@'))
                    {
                        i++;
                    }
                    t.Kind = c == '@' ? TokenKind.Variable : TokenKind.Word;
                }
                else
                {
                    string op = Operators.FirstOrDefault(o => string.CompareOrdinal(sql, i, o, 0, 2) == 0);
                    i += op != null ? 2 : 1;
                    t.Kind = TokenKind.Symbol;
                }
                t.Text = sql.Substring(start, i - start);
                t.Value ??= t.Text;
                tokens.Add(t);
            }
            return tokens;
        }

        private static char Next(string s, int i) => i + 1 < s.Length ? s[i + 1] : '\0';

        private static bool IsWordChar(char c) => char.IsLetter(c) || c == '_';

        private static int Quoted(string sql, int i, char close, out string value)
        {
            var sb = new StringBuilder();
            i++;
            while (i < sql.Length)
            {
                if (sql[i] == close)
                {
                    if (Next(sql, i) == close)
                    {
                        sb.Append(close);
                        i += 2;
                        continue;
                    }
                    value = sb.ToString();
                    return i + 1;
                }
                sb.Append(sql[i++]);
            }
            throw new SqlServerError("Unclosed quotation mark after the character string '" + sb + "'.", 105);
        }
    }
}
