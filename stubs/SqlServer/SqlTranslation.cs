// Stand-in for Microsoft SQL Server: reads T-SQL batches (several statements, with or without ';',
// IF [NOT] EXISTS ... ELSE, BEGIN ... END) and translates each statement into SQLite's dialect.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SqlServer
{
    public enum TokenKind { Word, Quoted, String, Number, Variable, Punct }

    public class Token
    {
        public TokenKind Kind;
        public string Text; // the word, the unquoted identifier or string value, the number or the punctuation

        public bool IsName => Kind == TokenKind.Word || Kind == TokenKind.Quoted;
        public bool Is(string word) => Kind == TokenKind.Word && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
        public bool IsAny(params string[] words) => Kind == TokenKind.Word && words.Any(Is);
        public bool IsPunct(string punct) => Kind == TokenKind.Punct && Text == punct;
        public override string ToString() => Text;
    }

    public abstract class Statement { }

    public class SimpleStatement : Statement
    {
        public List<Token> Tokens;
        public string First => Tokens[0].Kind == TokenKind.Word ? Tokens[0].Text.ToUpperInvariant() : "";
    }

    public class IfStatement : Statement
    {
        public List<Token> Condition;
        public Statement Then, Else;
    }

    public class BlockStatement : Statement
    {
        public List<Statement> Statements;
    }

    /// <summary>Splits a batch into statements.</summary>
    public class SqlParser
    {
        private static readonly HashSet<string> StatementWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "SELECT", "INSERT", "UPDATE", "DELETE", "CREATE", "ALTER", "DROP", "IF", "ELSE", "USE", "BACKUP", "RESTORE",
            "EXEC", "EXECUTE", "DECLARE", "SET", "BEGIN", "COMMIT", "ROLLBACK", "SAVE", "PRINT", "TRUNCATE", "GO",
            "END", "DBCC", "RETURN", "WHILE", "KILL"
        };

        private static readonly HashSet<string> ObjectWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "TABLE", "DATABASE", "VIEW", "INDEX", "PROCEDURE", "PROC", "FUNCTION", "TRIGGER", "UNIQUE", "CLUSTERED",
            "NONCLUSTERED", "SCHEMA", "LOGIN", "USER", "STATISTICS", "TYPE"
        };

        private readonly List<Token> _tokens;
        private int _position;

        private SqlParser(List<Token> tokens)
        {
            _tokens = tokens;
        }

        public static List<Statement> Parse(string sql)
        {
            var parser = new SqlParser(Tokenize(sql));
            return parser.ParseList(false);
        }

        private Token Peek(int offset = 0) => _position + offset < _tokens.Count ? _tokens[_position + offset] : null;

        private List<Statement> ParseList(bool untilEnd)
        {
            var statements = new List<Statement>();
            while (_position < _tokens.Count)
            {
                var token = Peek();
                if (token.IsPunct(";") || token.Is("GO"))
                {
                    _position++;
                    continue;
                }
                if (untilEnd && token.Is("END"))
                {
                    _position++;
                    break;
                }
                statements.Add(ParseStatement());
            }
            return statements;
        }

        private Statement ParseStatement()
        {
            while (Peek() != null && Peek().IsPunct(";"))
                _position++;
            var token = Peek();
            if (token == null)
                return new BlockStatement { Statements = new List<Statement>() };
            if (token.Is("IF"))
            {
                _position++;
                var result = new IfStatement { Condition = Collect("IF", false) };
                result.Then = ParseStatement();
                var semicolons = 0;
                while (Peek(semicolons) != null && Peek(semicolons).IsPunct(";"))
                    semicolons++;
                if (Peek(semicolons) != null && Peek(semicolons).Is("ELSE"))
                {
                    _position += semicolons + 1;
                    result.Else = ParseStatement();
                }
                return result;
            }
            if (token.Is("BEGIN") && !(Peek(1) != null && Peek(1).IsAny("TRAN", "TRANSACTION", "DISTRIBUTED")))
            {
                _position++;
                return new BlockStatement { Statements = ParseList(true) };
            }
            return new SimpleStatement { Tokens = Collect(token.Kind == TokenKind.Word ? token.Text.ToUpperInvariant() : "", true) };
        }

        /// <summary>Collects tokens up to ';' or the start of the next statement at parenthesis depth 0.</summary>
        private List<Token> Collect(string first, bool takeFirst)
        {
            var result = new List<Token>();
            if (takeFirst)
                result.Add(_tokens[_position++]);
            int depth = 0, caseDepth = 0;
            bool sawValues = false, sawSelect = false, sawSet = false;
            while (_position < _tokens.Count)
            {
                var token = _tokens[_position];
                var previous = result.Count > 0 ? result[result.Count - 1] : null;
                if (token.IsPunct("(")) depth++;
                else if (token.IsPunct(")")) depth--;
                else if (depth == 0 && token.IsPunct(";")) break;
                else if (token.Is("CASE")) caseDepth++;
                else if (token.Is("END") && caseDepth > 0) caseDepth--;
                else if (depth == 0 && caseDepth == 0 && token.Kind == TokenKind.Word && StatementWords.Contains(token.Text))
                {
                    var word = token.Text.ToUpperInvariant();
                    var next = _position + 1 < _tokens.Count ? _tokens[_position + 1] : null;
                    var boundary = true;
                    switch (word)
                    {
                        case "SELECT":
                            if (previous != null && previous.IsAny("UNION", "ALL", "EXCEPT", "INTERSECT", "AS"))
                                boundary = false;
                            else if (first == "INSERT" && !sawValues && !sawSelect)
                                boundary = false;
                            sawSelect = true;
                            break;
                        case "EXEC": case "EXECUTE":
                            boundary = !(first == "INSERT" && !sawValues && !sawSelect);
                            break;
                        case "INSERT": case "UPDATE": case "DELETE":
                            boundary = previous == null || !previous.IsAny("ON", "FOR", "AFTER", "OF");
                            break;
                        case "SET":
                            if (first == "ALTER" || first == "CREATE" || (first == "UPDATE" && !sawSet) || (previous != null && previous.IsAny("DELETE", "UPDATE")))
                                boundary = false;
                            sawSet = true;
                            break;
                        case "ROLLBACK":
                            boundary = previous == null || !previous.Is("WITH"); // ALTER DATABASE ... WITH ROLLBACK IMMEDIATE
                            break;
                        case "CREATE": case "ALTER": case "DROP":
                            boundary = next != null && ObjectWords.Contains(next.Text) && next.Kind == TokenKind.Word;
                            break;
                        case "IF":
                            boundary = previous == null || !(previous.IsAny("TABLE", "VIEW", "DATABASE", "INDEX", "PROCEDURE", "PROC", "FUNCTION", "TRIGGER", "COLUMN", "CONSTRAINT", "SCHEMA"));
                            break;
                    }
                    if (boundary && (result.Count > 0 || !takeFirst))
                        break;
                }
                if (token.Is("VALUES")) sawValues = true;
                result.Add(token);
                _position++;
            }
            return result;
        }

        public static List<Token> Tokenize(string sql)
        {
            var tokens = new List<Token>();
            var i = 0;
            while (i < sql.Length)
            {
                var c = sql[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
                {
                    while (i < sql.Length && sql[i] != '\n') i++;
                    continue;
                }
                if (c == '/' && i + 1 < sql.Length && sql[i + 1] == '*')
                {
                    var close = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = close < 0 ? sql.Length : close + 2;
                    continue;
                }
                if ((c == 'N' || c == 'n') && i + 1 < sql.Length && sql[i + 1] == '\'')
                {
                    i++;
                    c = '\'';
                }
                if (c == '\'' || c == '[' || c == '"')
                {
                    var end = c == '[' ? ']' : c;
                    var text = new StringBuilder();
                    i++;
                    while (i < sql.Length)
                    {
                        if (sql[i] == end)
                        {
                            if (i + 1 < sql.Length && sql[i + 1] == end) { text.Append(end); i += 2; continue; }
                            i++;
                            break;
                        }
                        text.Append(sql[i++]);
                    }
                    tokens.Add(new Token { Kind = c == '\'' ? TokenKind.String : TokenKind.Quoted, Text = text.ToString() });
                    continue;
                }
                var start = i;
                if (char.IsDigit(c) || (c == '.' && i + 1 < sql.Length && char.IsDigit(sql[i + 1])))
                {
                    if (c == '0' && i + 1 < sql.Length && (sql[i + 1] == 'x' || sql[i + 1] == 'X'))
                    {
                        i += 2;
                        while (i < sql.Length && Uri.IsHexDigit(sql[i])) i++;
                    }
                    else
                    {
                        while (i < sql.Length && (char.IsDigit(sql[i]) || sql[i] == '.')) i++;
                        if (i < sql.Length && (sql[i] == 'e' || sql[i] == 'E'))
                        {
                            i++;
                            if (i < sql.Length && (sql[i] == '+' || sql[i] == '-')) i++;
                            while (i < sql.Length && char.IsDigit(sql[i])) i++;
                        }
                    }
                    tokens.Add(new Token { Kind = TokenKind.Number, Text = sql.Substring(start, i - start) });
                    continue;
                }
                if (char.IsLetter(c) || c == '_' || c == '#' || c == '@')
                {
                    while (i < sql.Length && sql[i] == '@') i++;
                    while (i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '$' || sql[i] == '#')) i++;
                    var text = sql.Substring(start, i - start);
                    var kind = text.StartsWith("@", StringComparison.Ordinal) && !text.StartsWith("@@", StringComparison.Ordinal) ? TokenKind.Variable : TokenKind.Word;
                    tokens.Add(new Token { Kind = kind, Text = text });
                    continue;
                }
                var two = i + 1 < sql.Length ? sql.Substring(i, 2) : null;
                if (two == "<>" || two == "<=" || two == ">=" || two == "!=" || two == "!<" || two == "!>" || two == "||")
                {
                    tokens.Add(new Token { Kind = TokenKind.Punct, Text = two == "!<" ? ">=" : two == "!>" ? "<=" : two });
                    i += 2;
                    continue;
                }
                tokens.Add(new Token { Kind = TokenKind.Punct, Text = c.ToString() });
                i++;
            }
            return tokens;
        }
    }

    /// <summary>Translates one statement (or an IF condition) into SQLite SQL.</summary>
    public class SqlTranslator
    {
        private static readonly HashSet<string> SqliteKeywords = new HashSet<string>((
            "ABORT ACTION ADD AFTER ALL ALTER ALWAYS ANALYZE AND AS ASC ATTACH AUTOINCREMENT BEFORE BEGIN BETWEEN BY CASCADE CASE " +
            "CAST CHECK COLLATE COLUMN COMMIT CONFLICT CONSTRAINT CREATE CROSS CURRENT CURRENT_DATE CURRENT_TIME CURRENT_TIMESTAMP " +
            "DATABASE DEFAULT DEFERRABLE DEFERRED DELETE DESC DETACH DISTINCT DO DROP EACH ELSE END ESCAPE EXCEPT EXCLUDE EXCLUSIVE " +
            "EXISTS EXPLAIN FAIL FILTER FIRST FOLLOWING FOR FOREIGN FROM FULL GENERATED GLOB GROUP GROUPS HAVING IF IGNORE IMMEDIATE " +
            "IN INDEX INDEXED INITIALLY INNER INSERT INSTEAD INTERSECT INTO IS ISNULL JOIN KEY LAST LEFT LIKE LIMIT MATCH MATERIALIZED " +
            "NATURAL NO NOT NOTHING NOTNULL NULL NULLS OF OFFSET ON OR ORDER OTHERS OUTER OVER PARTITION PLAN PRAGMA PRECEDING PRIMARY " +
            "QUERY RAISE RANGE RECURSIVE REFERENCES REGEXP REINDEX RELEASE RENAME REPLACE RESTRICT RETURNING RIGHT ROLLBACK ROW ROWS " +
            "SAVEPOINT SELECT SET TABLE TEMP TEMPORARY THEN TIES TO TRANSACTION TRIGGER UNBOUNDED UNION UNIQUE UPDATE USING VACUUM " +
            "VALUES VIEW VIRTUAL WHEN WHERE WINDOW WITH WITHOUT").Split(' '), StringComparer.OrdinalIgnoreCase);

        private static readonly HashSet<string> ClauseWords = new HashSet<string>((
            "WHERE ORDER GROUP HAVING INNER LEFT RIGHT FULL CROSS OUTER JOIN ON UNION EXCEPT INTERSECT LIMIT SET VALUES").Split(' '),
            StringComparer.OrdinalIgnoreCase);

        private static readonly HashSet<string> TextTypes = new HashSet<string>(
            "char varchar nchar nvarchar text ntext sysname uniqueidentifier xml".Split(' '), StringComparer.OrdinalIgnoreCase);

        private const string Now = "strftime('%Y-%m-%d %H:%M:%f','now','localtime')";
        private const string UtcNow = "strftime('%Y-%m-%d %H:%M:%f','now')";
        private const string NewGuid = "upper(hex(randomblob(4))||'-'||hex(randomblob(2))||'-4'||substr(hex(randomblob(2)),2)||'-'||" +
                                       "substr('89AB',1+(abs(random())%4),1)||substr(hex(randomblob(2)),2)||'-'||hex(randomblob(6)))";

        private readonly Catalog _catalog;
        private readonly int _sessionId;
        private readonly string _currentDatabase;
        private readonly ISet<string> _knownVariables;

        /// <summary>Lower-case names (without '@') of the variables the translated SQL uses.</summary>
        public HashSet<string> UsedVariables { get; } = new HashSet<string>();

        public SqlTranslator(Catalog catalog, int sessionId, string currentDatabase, ISet<string> knownVariables)
        {
            _catalog = catalog;
            _sessionId = sessionId;
            _currentDatabase = currentDatabase;
            _knownVariables = knownVariables;
        }

        public static string Identifier(string name) =>
            System.Text.RegularExpressions.Regex.IsMatch(name, "^[A-Za-z_][A-Za-z0-9_]*$") && !SqliteKeywords.Contains(name)
                ? name
                : "\"" + name.Replace("\"", "\"\"") + "\"";

        public static string Literal(string value) => "'" + value.Replace("'", "''") + "'";

        /// <summary>The statements SQLite runs for one T-SQL statement (DDL may need several).</summary>
        public List<string> TranslateStatement(List<Token> tokens)
        {
            var first = tokens[0];
            var second = tokens.Count > 1 ? tokens[1] : null;
            if (first.Is("CREATE") && second != null && second.Is("TABLE"))
                return new List<string> { CreateTable(tokens) };
            if (first.Is("CREATE") && tokens.Take(4).Any(t => t.Is("INDEX")))
                return new List<string> { CreateIndex(tokens) };
            if (first.Is("CREATE") && second != null && second.Is("VIEW"))
                return new List<string> { Translate(StripDdl(tokens.Where(t => !t.Is("SCHEMABINDING")).ToList())) };
            if (first.Is("ALTER") && second != null && second.Is("VIEW"))
            {
                var create = new List<Token>(tokens);
                create[0] = new Token { Kind = TokenKind.Word, Text = "CREATE" };
                return new List<string> { "DROP VIEW IF EXISTS " + ObjectName(tokens, 2, out _), Translate(create) };
            }
            if (first.Is("ALTER") && second != null && second.Is("TABLE"))
                return AlterTable(tokens);
            // ALTER INDEX and ALTER DATABASE give no SQLite statements here, so they change
            // nothing, unlike SQL Server, which carries out those statements.
            if (first.Is("ALTER") && second != null && second.IsAny("INDEX", "DATABASE"))
                return new List<string>();
            if (first.Is("DROP") && second != null && second.IsAny("TABLE", "VIEW"))
                return DropObjects(tokens);
            if (first.Is("DROP") && second != null && second.Is("INDEX"))
            {
                var position = 2;
                var exists = tokens.Count > 3 && tokens[2].Is("IF") ? "IF EXISTS " : "";
                if (exists.Length > 0) position = 4;
                var parts = NameParts(tokens, ref position);
                return new List<string> { "DROP INDEX " + exists + Identifier(parts[parts.Count - 1]) };
            }
            // TRUNCATE becomes a plain DELETE FROM, so a table whose identity became an
            // AUTOINCREMENT key keeps counting from its last value, unlike SQL Server, where
            // TRUNCATE TABLE resets the identity to its seed.
            if (first.Is("TRUNCATE"))
            {
                var position = 2;
                return new List<string> { "DELETE FROM " + ObjectName(tokens, position, out _) };
            }
            // Procedures, functions and triggers are refused with error 50000 here, whereas SQL
            // Server creates or alters them.
            if (first.IsAny("CREATE", "ALTER") && second != null && second.IsAny("PROCEDURE", "PROC", "FUNCTION", "TRIGGER"))
                throw new SqlError(50000, "CREATE/ALTER " + second.Text.ToUpperInvariant() + " is not supported by the SQL Server stand-in.");
            var list = new List<Token>(tokens);
            if (first.Is("INSERT") && second != null && !second.Is("INTO"))
                list.Insert(1, new Token { Kind = TokenKind.Word, Text = "INTO" });
            if (first.Is("DELETE") && second != null && !second.Is("FROM"))
                list.Insert(1, new Token { Kind = TokenKind.Word, Text = "FROM" });
            return new List<string> { Translate(list) };
        }

        /// <summary>SELECT CASE WHEN condition THEN 1 ELSE 0 END, for IF.</summary>
        public string Condition(List<Token> tokens) => "SELECT CASE WHEN " + Translate(tokens) + " THEN 1 ELSE 0 END";

        /// <summary>Reads a dotted name (db.schema.object, master..x); an empty part stands for "..".</summary>
        private static List<string> NameParts(List<Token> tokens, ref int position)
        {
            var parts = new List<string>();
            if (position >= tokens.Count || !tokens[position].IsName)
                return parts;
            parts.Add(tokens[position++].Text);
            while (position < tokens.Count && tokens[position].IsPunct("."))
            {
                var next = position;
                while (next < tokens.Count && tokens[next].IsPunct("."))
                    next++;
                if (next >= tokens.Count || !tokens[next].IsName)
                    break;
                for (var dot = position + 1; dot < next; dot++)
                    parts.Add("");
                parts.Add(tokens[next].Text);
                position = next + 1;
            }
            return parts;
        }

        /// <summary>A table or view name without database and 'dbo' schema.</summary>
        private string ObjectName(List<Token> tokens, int position, out int next)
        {
            var parts = NameParts(tokens, ref position);
            next = position;
            return Identifier(parts[parts.Count - 1]);
        }

        private List<string> DropObjects(List<Token> tokens)
        {
            var kind = tokens[1].Text.ToUpperInvariant();
            var position = 2;
            var ifExists = "";
            if (position + 1 < tokens.Count && tokens[position].Is("IF") && tokens[position + 1].Is("EXISTS"))
            {
                ifExists = "IF EXISTS ";
                position += 2;
            }
            var result = new List<string>();
            while (position < tokens.Count)
            {
                result.Add("DROP " + kind + " " + ifExists + ObjectName(tokens, position, out position));
                if (position < tokens.Count && tokens[position].IsPunct(",")) position++;
                else break;
            }
            return result;
        }

        /// <summary>Removes SQL Server storage options that SQLite has no use for.</summary>
        private static List<Token> StripDdl(List<Token> tokens)
        {
            var result = new List<Token>();
            for (var i = 0; i < tokens.Count; i++)
            {
                var token = tokens[i];
                var next = i + 1 < tokens.Count ? tokens[i + 1] : null;
                if (token.IsAny("CLUSTERED", "NONCLUSTERED", "ROWGUIDCOL", "SPARSE"))
                    continue;
                if ((token.Is("WITH") || token.Is("INCLUDE")) && next != null && next.IsPunct("("))
                {
                    i = Matching(tokens, i + 1);
                    continue;
                }
                if (token.Is("WITH") && next != null && next.IsAny("CHECK", "NOCHECK"))
                {
                    i++;
                    continue;
                }
                if ((token.Is("ON") && next != null && next.IsName && next.Text.Equals("PRIMARY", StringComparison.OrdinalIgnoreCase) && (next.Kind == TokenKind.Quoted || i + 2 >= tokens.Count || !tokens[i + 2].Is("KEY")))
                    || token.Is("TEXTIMAGE_ON") || token.Is("FILESTREAM_ON"))
                {
                    i++;
                    continue;
                }
                if (token.Is("NOT") && next != null && next.Is("FOR") && i + 2 < tokens.Count && tokens[i + 2].Is("REPLICATION"))
                {
                    i += 2;
                    continue;
                }
                result.Add(token);
            }
            return result;
        }

        /// <summary>Index of the ')' that closes the '(' at position.</summary>
        private static int Matching(List<Token> tokens, int position)
        {
            var depth = 0;
            for (var i = position; i < tokens.Count; i++)
            {
                if (tokens[i].IsPunct("(")) depth++;
                else if (tokens[i].IsPunct(")") && --depth == 0) return i;
            }
            return tokens.Count - 1;
        }

        /// <summary>Splits tokens[from..to) at commas of depth 0.</summary>
        private static List<List<Token>> SplitCommas(List<Token> tokens, int from, int to)
        {
            var result = new List<List<Token>> { new List<Token>() };
            var depth = 0;
            for (var i = from; i < to; i++)
            {
                var token = tokens[i];
                if (token.IsPunct("(")) depth++;
                if (token.IsPunct(")")) depth--;
                if (depth == 0 && token.IsPunct(","))
                {
                    result.Add(new List<Token>());
                    continue;
                }
                result[result.Count - 1].Add(token);
            }
            return result.Where(r => r.Count > 0).ToList();
        }

        private string CreateTable(List<Token> tokens)
        {
            var name = ObjectName(tokens, 2, out var open);
            var close = Matching(tokens, open);
            var elements = SplitCommas(tokens, open + 1, close).Select(StripDdl).ToList();
            bool IsConstraint(List<Token> e) => e[0].IsAny("CONSTRAINT", "PRIMARY", "UNIQUE", "FOREIGN", "CHECK", "INDEX");
            var identity = elements.Where(e => !IsConstraint(e) && e.Any(t => t.Is("IDENTITY"))).Select(e => e[0].Text).FirstOrDefault();
            if (identity != null)
            {
                // The identity column becomes SQLite's INTEGER PRIMARY KEY, unless the key is another column.
                var otherKey = elements.Any(e => !IsConstraint(e) && e[0].Text != identity && e.Any(t => t.Is("PRIMARY")))
                    || elements.Where(IsConstraint).Any(e => e.Any(t => t.Is("PRIMARY")) && !KeyIsOnly(e, identity));
                if (otherKey)
                    identity = null;
            }
            var parts = new List<string>();
            foreach (var element in elements)
            {
                if (IsConstraint(element))
                {
                    if (element[0].Is("INDEX") || (identity != null && element.Any(t => t.Is("PRIMARY")) && KeyIsOnly(element, identity)))
                        continue;
                    parts.Add(Translate(element));
                }
                else
                    parts.Add(ColumnDefinition(element, element[0].Text == identity));
            }
            return "CREATE TABLE " + name + " (" + string.Join(", ", parts) + ")";
        }

        private static bool KeyIsOnly(List<Token> constraint, string column)
        {
            var open = constraint.FindIndex(t => t.IsPunct("("));
            if (open < 0) return false;
            var names = constraint.Skip(open + 1).TakeWhile(t => !t.IsPunct(")")).Where(t => t.IsName && !t.IsAny("ASC", "DESC")).ToList();
            return names.Count == 1 && names[0].Text.Equals(column, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>name type [(n)] constraints: keeps the declared type (result columns take their TDS type from it).</summary>
        private string ColumnDefinition(List<Token> element, bool identityKey)
        {
            var name = Identifier(element[0].Text);
            if (element.Count > 2 && element[1].Is("AS"))
                return name + " AS (" + Translate(element.Skip(2).ToList()) + ")"; // computed column
            var position = 1;
            var typeParts = NameParts(element, ref position);
            var typeName = typeParts.Count > 0 ? typeParts[typeParts.Count - 1].ToLowerInvariant() : "";
            var type = typeName;
            if (position < element.Count && element[position].IsPunct("("))
            {
                var close = Matching(element, position);
                type += "(" + string.Join(",", element.Skip(position + 1).Take(close - position - 1)
                    .Where(t => !t.IsPunct(",")).Select(t => t.Is("MAX") ? "2147483647" : t.Text)) + ")";
                position = close + 1;
            }
            var rest = element.Skip(position).ToList();
            // The identity key always counts from 1 by 1 here, because the IDENTITY(seed,
            // increment) arguments are not read, unlike SQL Server, which starts at the seed and
            // steps by the increment.
            if (identityKey)
                return name + " INTEGER PRIMARY KEY AUTOINCREMENT";
            // An IDENTITY on a column that is not the key is removed outright, so that column gets
            // no generated values, unlike SQL Server, which fills any identity column.
            var identityAt = rest.FindIndex(t => t.Is("IDENTITY"));
            if (identityAt >= 0)
            {
                var end = identityAt + 1 < rest.Count && rest[identityAt + 1].IsPunct("(") ? Matching(rest, identityAt + 1) : identityAt;
                rest.RemoveRange(identityAt, end - identityAt + 1);
            }
            var collate = TextTypes.Contains(typeName) && !rest.Any(t => t.Is("COLLATE")) ? " COLLATE NOCASE" : "";
            return (name + " " + type + collate + " " + Translate(rest)).TrimEnd();
        }

        private string CreateIndex(List<Token> tokens)
        {
            var stripped = StripDdl(tokens);
            var on = stripped.FindIndex(t => t.Is("ON"));
            var unique = stripped.Take(on).Any(t => t.Is("UNIQUE")) ? "UNIQUE " : "";
            var table = ObjectName(stripped, on + 1, out var open);
            return "CREATE " + unique + "INDEX " + Identifier(stripped[on - 1].Text) + " ON " + table + " " + Translate(stripped.Skip(open).ToList());
        }

        private List<string> AlterTable(List<Token> tokens)
        {
            var table = ObjectName(tokens, 2, out var position);
            var rest = StripDdl(tokens.Skip(position).ToList());
            var result = new List<string>();
            if (rest.Count == 0)
                return result;
            if (rest[0].Is("ADD"))
            {
                foreach (var column in SplitCommas(rest, 1, rest.Count))
                {
                    if (column[0].IsAny("CONSTRAINT", "PRIMARY", "UNIQUE", "FOREIGN", "CHECK", "DEFAULT", "INDEX"))
                        continue; // SQLite cannot add constraints to an existing table
                    if (column[0].Is("COLUMN"))
                        column.RemoveAt(0);
                    result.Add("ALTER TABLE " + table + " ADD COLUMN " + ColumnDefinition(column, false));
                }
            }
            else if (rest[0].Is("DROP") && rest.Count > 1 && rest[1].Is("COLUMN"))
            {
                foreach (var column in SplitCommas(rest, 2, rest.Count))
                    result.Add("ALTER TABLE " + table + " DROP COLUMN " + Identifier(column[column.Count - 1].Text));
            }
            // ALTER COLUMN, DROP CONSTRAINT, CHECK/NOCHECK CONSTRAINT: accepted; SQLite keeps its columns untyped.
            return result;
        }

        /// <summary>Translates an expression or DML statement token by token.</summary>
        public string Translate(List<Token> tokens)
        {
            var output = new StringBuilder();
            var limits = new List<KeyValuePair<int, string>>(); // depth of the SELECT, TOP count
            var depth = 0;
            Token previous = null;

            void Emit(string text)
            {
                if (output.Length > 0)
                {
                    var last = output[output.Length - 1];
                    var glue = last == '(' || last == '.' || text == ")" || text == "," || text == "." || (text == "(" && char.IsLetterOrDigit(last));
                    if (!glue)
                        output.Append(' ');
                }
                output.Append(text);
            }

            for (var i = 0; i < tokens.Count; i++)
            {
                var token = tokens[i];
                var next = i + 1 < tokens.Count ? tokens[i + 1] : null;
                var afterNext = i + 2 < tokens.Count ? tokens[i + 2] : null;
                var call = next != null && next.IsPunct("(");
                if (token.IsPunct("("))
                {
                    depth++;
                    Emit("(");
                }
                else if (token.IsPunct(")"))
                {
                    var limit = limits.FindLastIndex(l => l.Key == depth);
                    if (limit >= 0)
                    {
                        Emit("LIMIT " + limits[limit].Value);
                        limits.RemoveAt(limit);
                    }
                    depth--;
                    Emit(")");
                }
                else if (token.Is("TOP") && previous != null && previous.IsAny("SELECT", "DISTINCT", "ALL"))
                {
                    string count;
                    if (call)
                    {
                        var close = Matching(tokens, i + 1);
                        count = Translate(tokens.Skip(i + 1).Take(close - i).ToList());
                        i = close;
                    }
                    else
                        count = tokens[++i].Text;
                    // PERCENT is skipped and the count is used as a row limit, so TOP 10 PERCENT
                    // returns at most 10 rows, unlike SQL Server, which returns that share of the
                    // result.
                    if (i + 1 < tokens.Count && tokens[i + 1].Is("PERCENT"))
                        i++;
                    limits.Add(new KeyValuePair<int, string>(depth, count));
                    continue;
                }
                else if (token.Kind == TokenKind.String)
                    Emit(Literal(token.Text));
                else if (token.Kind == TokenKind.Number)
                    Emit(token.Text.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? "x'" + token.Text.Substring(2) + (token.Text.Length % 2 == 1 ? "0" : "") + "'" : token.Text);
                else if (token.Kind == TokenKind.Variable)
                {
                    var name = token.Text.Substring(1).ToLowerInvariant();
                    if (!_knownVariables.Contains(name))
                        throw new SqlError(137, string.Format("Must declare the scalar variable \"{0}\".", token.Text));
                    UsedVariables.Add(name);
                    Emit("@" + name);
                }
                else if (token.IsPunct("+") && ((previous != null && previous.Kind == TokenKind.String) || (next != null && next.Kind == TokenKind.String)))
                    Emit("||"); // T-SQL joins strings with +
                else if (token.Kind == TokenKind.Punct)
                    Emit(token.Text);
                else if (token.Is("@@IDENTITY") || (token.Is("SCOPE_IDENTITY") && call))
                {
                    Emit("last_insert_rowid()");
                    if (call) i += 2;
                }
                else if (token.Is("@@ROWCOUNT")) Emit("changes()");
                else if (token.Is("@@VERSION")) Emit("'Microsoft SQL Server 2019 (stand-in over SQLite)'");
                else if (token.Is("@@SERVERNAME")) Emit("'localhost'");
                else if (token.Is("@@SPID")) Emit(_sessionId.ToString(CultureInfo.InvariantCulture));
                else if (token.Is("SERVERPROPERTY") && call && afterNext != null && afterNext.Kind == TokenKind.String)
                {
                    // The one property asked for: the folder of the data files (the stand-in's data folder).
                    var property = afterNext.Text;
                    // Any other property gives NULL here, unlike SQL Server, which answers many
                    // more properties with real values.
                    Emit(property.Equals("InstanceDefaultDataPath", StringComparison.OrdinalIgnoreCase)
                        ? Literal(_catalog.Folder + System.IO.Path.DirectorySeparatorChar) : "NULL");
                    i = Matching(tokens, i + 1);
                }
                else if (token.Is("@@TRANCOUNT")) Emit("0");
                else if ((token.IsAny("GETDATE", "SYSDATETIME") && call) || token.Is("CURRENT_TIMESTAMP"))
                {
                    Emit(Now);
                    if (call) i += 2;
                }
                else if (token.IsAny("GETUTCDATE", "SYSUTCDATETIME") && call)
                {
                    Emit(UtcNow);
                    i += 2;
                }
                else if (token.Is("NEWID") && call)
                {
                    Emit(NewGuid);
                    i += 2;
                }
                else if (token.Is("ISNULL") && call) Emit("ifnull");
                else if (token.Is("LEN") && call) Emit("length");
                else if (token.Is("DB_NAME") && call && afterNext != null && afterNext.IsPunct(")"))
                {
                    Emit(Literal(_currentDatabase));
                    i += 2;
                }
                else if (token.IsAny("OBJECT_ID", "DB_ID", "CONVERT", "COL_LENGTH") && call)
                {
                    var close = Matching(tokens, i + 1);
                    var args = SplitCommas(tokens, i + 2, close);
                    if (token.Is("COL_LENGTH"))
                        Emit("(SELECT 1 FROM pragma_table_info(" + StripSchema(Translate(args[0])) + ") WHERE name = " + Translate(args[1]) + " COLLATE NOCASE)");
                    else if (token.Is("CONVERT"))
                        Emit("CAST(" + Translate(args[1]) + " AS " + Translate(args[0]) + ")");
                    else if (token.Is("DB_ID"))
                        Emit("(SELECT database_id FROM " + _catalog.DatabaseListSql() + " WHERE name = " + Translate(args[0]) + " COLLATE NOCASE)");
                    else
                    {
                        var kind = args.Count > 1 ? args[1][0].Text.Trim().ToUpperInvariant() : "";
                        var types = kind == "U" ? "'table'" : kind == "V" ? "'view'" : kind == "" ? "'table','view'" : "'none'";
                        Emit("(SELECT rowid FROM sqlite_master WHERE type IN (" + types + ") AND name = " + StripSchema(Translate(args[0])) + " COLLATE NOCASE)");
                    }
                    i = close;
                }
                else if (token.Is("COLLATE") && next != null)
                {
                    var name = next.Text.ToUpperInvariant();
                    Emit("COLLATE " + (name.Contains("_CS") || name.Contains("BIN") ? "BINARY" : "NOCASE"));
                    i++;
                }
                else if (token.Is("MAX") && previous != null && previous.IsPunct("(") && next != null && next.IsPunct(")"))
                    Emit("2147483647");
                else if (token.IsName && !(previous != null && previous.IsPunct(".")))
                {
                    var position = i;
                    var parts = NameParts(tokens, ref position);
                    i = position - 1;
                    var last = parts[parts.Count - 1].ToLowerInvariant();
                    var schema = parts.Count > 1 ? parts[parts.Count - 2].ToLowerInvariant() : "";
                    var catalogView = CatalogView(schema, last);
                    if (catalogView != null)
                    {
                        Emit(catalogView);
                        var following = i + 1 < tokens.Count ? tokens[i + 1] : null;
                        if (following == null || !(following.Is("AS") || (following.IsName && !ClauseWords.Contains(following.Text))))
                            Emit("AS " + Identifier(parts[parts.Count - 1]));
                    }
                    else
                    {
                        // Drops 'dbo' and the current database: dbo.x, db.dbo.x, db..x -> x. Another database stays and
                        // fails as an unknown object: each database is its own SQLite file.
                        var kept = new List<string>();
                        for (var p = 0; p < parts.Count; p++)
                        {
                            var isPrefix = p < parts.Count - 1;
                            var isDatabase = isPrefix && (parts.Count >= 3 && p == 0 || parts[p + 1] == "" || parts[p + 1].Equals("dbo", StringComparison.OrdinalIgnoreCase));
                            if (isPrefix && (parts[p] == "" || parts[p].Equals("dbo", StringComparison.OrdinalIgnoreCase)
                                             || (isDatabase && (parts[p].Equals(_currentDatabase, StringComparison.OrdinalIgnoreCase) || parts[p].Equals("master", StringComparison.OrdinalIgnoreCase)))))
                                continue;
                            kept.Add(token.Kind == TokenKind.Word && parts.Count == 1 ? parts[p] : Identifier(parts[p]));
                        }
                        Emit(string.Join(".", kept));
                    }
                    token = tokens[i];
                }
                else
                    Emit(token.Text);
                previous = token;
            }
            foreach (var limit in limits.Where(l => l.Key == 0))
                Emit("LIMIT " + limit.Value);
            return output.ToString();
        }

        /// <summary>An object name expression without brackets and 'dbo.'.</summary>
        private static string StripSchema(string expression) =>
            "replace(replace(replace(replace(" + expression + ",'[',''),']',''),'dbo.',''),'DBO.','')";

        private string CatalogView(string schema, string name)
        {
            const string objects = "(SELECT rowid AS object_id, rowid AS id, name COLLATE NOCASE AS name, CASE type WHEN 'table' THEN 'U' ELSE 'V' END AS type, " +
                                   "CASE type WHEN 'table' THEN 'U' ELSE 'V' END AS xtype, 1 AS schema_id FROM sqlite_master WHERE type IN ('table','view')";
            if (name == "sysdatabases" || (schema == "sys" && name == "databases"))
                return _catalog.DatabaseListSql();
            if (name == "sysprocesses")
                return _catalog.ProcessListSql();
            if (schema == "sys" && name == "master_files")
                return _catalog.FileListSql();
            if (name == "sysobjects" || (schema == "sys" && name == "objects"))
                return objects + ")";
            if (schema == "sys" && name == "tables")
                return objects + " AND type = 'table')";
            if (schema == "sys" && name == "views")
                return objects + " AND type = 'view')";
            if ((schema == "sys" && name == "columns") || name == "syscolumns")
                return "(SELECT m.rowid AS object_id, m.rowid AS id, p.name COLLATE NOCASE AS name, p.cid + 1 AS column_id FROM sqlite_master m, pragma_table_info(m.name) p WHERE m.type IN ('table','view'))";
            if (schema == "information_schema" && name == "tables")
                return "(SELECT '" + _currentDatabase + "' AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, name COLLATE NOCASE AS TABLE_NAME, " +
                       "CASE type WHEN 'table' THEN 'BASE TABLE' ELSE 'VIEW' END AS TABLE_TYPE FROM sqlite_master WHERE type IN ('table','view'))";
            if (schema == "information_schema" && name == "columns")
                return "(SELECT '" + _currentDatabase + "' AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, m.name COLLATE NOCASE AS TABLE_NAME, p.name COLLATE NOCASE AS COLUMN_NAME, " +
                       "p.cid + 1 AS ORDINAL_POSITION, lower(trim(CASE WHEN instr(p.type, '(') > 0 THEN substr(p.type, 1, instr(p.type, '(') - 1) ELSE p.type END)) AS DATA_TYPE, " +
                       "CASE WHEN instr(p.type, '(') = 0 OR NOT (lower(p.type) LIKE '%char%' OR lower(p.type) LIKE '%binary%') THEN NULL " +
                       "WHEN CAST(substr(p.type, instr(p.type, '(') + 1) AS INTEGER) = 2147483647 THEN -1 ELSE CAST(substr(p.type, instr(p.type, '(') + 1) AS INTEGER) END AS CHARACTER_MAXIMUM_LENGTH, " +
                       "CASE p.\"notnull\" WHEN 0 THEN 'YES' ELSE 'NO' END AS IS_NULLABLE " +
                       "FROM sqlite_master m, pragma_table_info(m.name) p WHERE m.type IN ('table','view'))";
            return null;
        }
    }
}
