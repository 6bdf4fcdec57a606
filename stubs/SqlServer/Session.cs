// Stand-in for Microsoft SQL Server: one client connection. Answers PRELOGIN (no encryption) and LOGIN7 (any
// SQL login), then runs SQL batches, RPC calls (sp_executesql with typed parameters) and transaction-manager
// requests against the SQLite file of the current database.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using Mono.Data.Sqlite;

namespace SqlServer
{
    public class Session
    {
        private const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
        private static long _nextTransaction;

        private readonly TcpClient _client;
        private readonly Catalog _catalog;
        private readonly Dictionary<string, KeyValuePair<int, SqliteConnection>> _connections =
            new Dictionary<string, KeyValuePair<int, SqliteConnection>>(StringComparer.OrdinalIgnoreCase);
        private TdsStream _stream;
        private TokenWriter _reply;
        private string _loginDatabase = "master", _database = "master";
        private bool _noCount;
        private long _transaction;
        private SqliteConnection _transactionConnection;
        private volatile bool _killed;

        public Session(TcpClient client, Catalog catalog)
        {
            _client = client;
            _catalog = catalog;
            Id = catalog.Register(this);
        }

        /// <summary>The session id (@@SPID, sysprocesses.spid).</summary>
        public int Id { get; private set; }

        /// <summary>The database the session uses (sysprocesses.dbid).</summary>
        public string Database => _database;

        /// <summary>
        /// KILL: ends the session. One in a transaction loses its connection. An idle one is no longer listed and
        /// takes up again as a new session with its next request (its files closed, in its login database), as
        /// SQL Server's clients reconnect a connection that was ended while idle (connection resiliency; Mono's
        /// SqlClient has none and would fail on the pooled connection).
        /// </summary>
        public void Kill()
        {
            _catalog.Unregister(Id);
            _killed = true;
            if (_transaction != 0)
                _client.Close();
        }

        private void Reconnect()
        {
            foreach (var connection in _connections.Values)
                connection.Value.Dispose();
            _connections.Clear();
            _database = _loginDatabase;
            _noCount = false;
            _killed = false;
            Id = _catalog.Register(this);
        }

        public void Run()
        {
            try
            {
                _stream = new TdsStream(_client.GetStream());
                while (true)
                {
                    var message = _stream.ReadMessage(out var type, out var reset);
                    if (message == null)
                        break;
                    _reply = new TokenWriter();
                    if (_killed)
                        Reconnect();
                    if (reset)
                        ResetConnection();
                    switch (type)
                    {
                        case PacketType.PreLogin: PreLogin(); continue;
                        case PacketType.Login7:
                            if (!Login(message)) return;
                            continue;
                        case PacketType.SqlBatch: SqlBatch(message); break;
                        case PacketType.Rpc: Rpc(message); break;
                        case PacketType.TransactionManager: TransactionManager(message); break;
                        case PacketType.Attention: _reply.Done(Done, TokenWriter.DoneAttention, 0, 0); break;
                        default: return;
                    }
                    _stream.WriteMessage(PacketType.Reply, _reply.ToArray());
                }
            }
            catch (IOException) { }
            catch (SocketException) { }
            catch (ObjectDisposedException) { } // killed
            catch (Exception e)
            {
                Console.Error.WriteLine("session ended: " + e);
            }
            finally
            {
                _catalog.Unregister(Id);
                foreach (var connection in _connections.Values)
                    connection.Value.Dispose();
                _client.Close();
            }
        }

        private void PreLogin()
        {
            // VERSION 15.0.2000, ENCRYPTION = not supported, INSTOPT, THREADID (empty), MARS off.
            var options = new[] { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            var writer = new TokenWriter();
            var offset = options.Length * 5 + 1;
            for (var i = 0; i < options.Length; i++)
            {
                writer.Byte((byte)i);
                writer.Byte((byte)(offset >> 8)); writer.Byte((byte)offset);
                writer.Byte((byte)(options[i].Length >> 8)); writer.Byte((byte)options[i].Length);
                offset += options[i].Length;
            }
            writer.Byte(0xFF);
            foreach (var option in options)
                writer.Raw(option);
            _stream.WriteMessage(PacketType.Reply, writer.ToArray());
        }

        private bool Login(byte[] message)
        {
            string Field(int at)
            {
                var field = new TdsReader(message, at);
                int offset = field.UShort(), length = field.UShort();
                return new TdsReader(message, offset).Unicode(length);
            }
            var packetSize = BitConverter.ToInt32(message, 8);
            // Any login succeeds here as long as its database exists; the password in the packet
            // is never read, unlike SQL Server, which checks the login's credentials.
            var user = Field(40);
            var database = Field(68);
            if (database.Length == 0)
                database = "master";
            if (_catalog.PathOf(database) == null)
            {
                _reply.Message(4060, 11, string.Format("Cannot open database \"{0}\" requested by the login. The login failed.", database));
                _reply.Message(18456, 14, string.Format("Login failed for user '{0}'.", user));
                _reply.Done(Done, TokenWriter.DoneError, 0, 0);
                _stream.WriteMessage(PacketType.Reply, _reply.ToArray());
                return false;
            }
            _loginDatabase = _database = _catalog.CanonicalName(database);
            _reply.EnvChange(1, _database, "master");
            _reply.Message(5701, 0, string.Format("Changed database context to '{0}'.", _database), 2);
            _reply.EnvChange(7, TokenWriter.Collation, new byte[0]);
            _reply.EnvChange(2, "us_english", "");
            _reply.Message(5703, 0, "Changed language setting to us_english.");
            _reply.LoginAck();
            if (packetSize >= 512 && packetSize <= 32767)
            {
                _reply.EnvChange(4, packetSize.ToString(), "4096");
            }
            _reply.Done(Done, 0, 0, 0);
            _stream.WriteMessage(PacketType.Reply, _reply.ToArray());
            if (packetSize >= 512 && packetSize <= 32767)
                _stream.PacketSize = packetSize;
            return true;
        }

        /// <summary>sp_reset_connection, sent as a packet flag when a pooled connection is reused.</summary>
        private void ResetConnection()
        {
            if (_transaction != 0)
                EndTransaction(false, false);
            _database = _loginDatabase;
            _noCount = false;
            _reply.EnvChange(18, new byte[0], new byte[0]);
        }

        private void SqlBatch(byte[] message)
        {
            var reader = new TdsReader(message);
            reader.SkipAllHeaders();
            var sql = reader.Unicode((message.Length - reader.Position) / 2);
            var error = RunBatch(sql, new Dictionary<string, object>(), Done);
            _reply.Done(Done, error ? TokenWriter.DoneError : (ushort)0, 0, 0);
        }

        private void Rpc(byte[] message)
        {
            try
            {
                RpcCalls(message);
            }
            catch (Exception e) when (!(e is IOException))
            {
                Error(e); // a parameter the stand-in cannot read
                _reply.Done(DoneProc, TokenWriter.DoneError, 0, 0);
            }
        }

        private void RpcCalls(byte[] message)
        {
            var reader = new TdsReader(message);
            reader.SkipAllHeaders();
            while (!reader.AtEnd)
            {
                string procedure;
                var nameLength = reader.UShort();
                if (nameLength == 0xFFFF)
                {
                    var id = reader.UShort();
                    // Only procedure id 10 gets a name. Any other id reaches Procedure and fails
                    // with error 2812, whereas SQL Server runs the matching system procedure.
                    procedure = id == 10 ? "sp_executesql" : "procedure id " + id;
                }
                else
                    procedure = reader.Unicode(nameLength);
                reader.UShort(); // option flags
                var values = new List<KeyValuePair<string, object>>();
                while (!reader.AtEnd)
                {
                    var next = message[reader.Position];
                    if (next == 0x80 || next == 0xFF || next == 0xFE)
                    {
                        reader.Position++;
                        break;
                    }
                    var name = reader.BVarChar();
                    reader.Byte(); // status flags
                    values.Add(new KeyValuePair<string, object>(name, reader.ParameterValue()));
                }
                var error = false;
                var shortName = procedure.Split('.').Last().Trim('[', ']').ToLowerInvariant();
                if (shortName == "sp_executesql")
                {
                    var parameters = values.Skip(2).ToDictionary(v => v.Key.TrimStart('@').ToLowerInvariant(), v => v.Value);
                    error = RunBatch(values.Count > 0 ? values[0].Value as string ?? "" : "", parameters, DoneInProc);
                }
                else
                {
                    try
                    {
                        Procedure(shortName, values.Select(v => v.Value).ToList());
                    }
                    catch (Exception e)
                    {
                        Error(e);
                        error = true;
                    }
                }
                _reply.ReturnStatus(error ? -6 : 0);
                _reply.Done(DoneProc, error ? TokenWriter.DoneError : (ushort)0, 0, 0);
            }
        }

        /// <summary>Stored procedures the project calls by name (RPC or EXEC).</summary>
        private void Procedure(string name, List<object> arguments)
        {
            switch (name)
            {
                case "sp_msforeachtable": // ALTER TABLE ? WITH CHECK CHECK CONSTRAINT all: nothing to check in SQLite
                // sp_updatestats returns at once without touching the file, unlike SQL Server,
                // which refreshes the statistics of the database's tables.
                case "sp_updatestats":
                case "sp_reset_connection":
                    return;
                case "sp_detach_db":
                    _catalog.Drop(Convert.ToString(arguments.FirstOrDefault()), true);
                    return;
                default:
                    throw new SqlError(2812, string.Format("Could not find stored procedure '{0}'.", name));
            }
        }

        private void TransactionManager(byte[] message)
        {
            var reader = new TdsReader(message);
            reader.SkipAllHeaders();
            var request = reader.UShort();
            try
            {
                switch (request)
                {
                    case 5: BeginTransaction(); break;
                    case 7: EndTransaction(true, true); break;
                    case 8: EndTransaction(false, true); break;
                    case 9: break; // save point: SQLite rolls back to the start of the transaction only
                    default: throw new SqlError(8525, "Distributed transactions are not supported by the SQL Server stand-in.");
                }
                _reply.Done(Done, 0, 0, 0);
            }
            catch (Exception e)
            {
                Error(e);
                _reply.Done(Done, TokenWriter.DoneError, 0, 0);
            }
        }

        /// <summary>Sends an exception as the ERROR token of the SQL Server error the project would see.</summary>
        private void Error(Exception e)
        {
            var error = e as SqlError ?? (e is SqliteException sqlite ? Translate(sqlite) : new SqlError(50000, e.Message));
            _reply.Message(error.Number, error.Severity, error.Message);
        }

        private void BeginTransaction()
        {
            // The nesting is not counted, so the first COMMIT or ROLLBACK ends the whole SQLite
            // transaction. In SQL Server an inner COMMIT only lowers @@TRANCOUNT and commits
            // nothing until it reaches zero.
            if (_transaction != 0)
                return; // nested BEGIN: SQL Server only counts it
            _transactionConnection = Connection();
            Sqlite(_transactionConnection, "BEGIN");
            _transaction = System.Threading.Interlocked.Increment(ref _nextTransaction);
            _reply.EnvChange(8, BitConverter.GetBytes(_transaction), new byte[0]);
        }

        private void EndTransaction(bool commit, bool report)
        {
            if (_transaction == 0)
                throw commit
                    ? new SqlError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.")
                    : new SqlError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            try
            {
                Sqlite(_transactionConnection, commit ? "COMMIT" : "ROLLBACK");
            }
            finally
            {
                if (report)
                    _reply.EnvChange(commit ? (byte)9 : (byte)10, new byte[0], BitConverter.GetBytes(_transaction));
                _transaction = 0;
                _transactionConnection = null;
            }
        }

        private static void Sqlite(SqliteConnection connection, string sql)
        {
            using (var command = new SqliteCommand(sql, connection))
                command.ExecuteNonQuery();
        }

        /// <summary>The SQLite connection of the current database (reopened after DROP/RESTORE changed the file).</summary>
        private SqliteConnection Connection(string database = null)
        {
            database = database ?? _database;
            var generation = _catalog.Generation(database);
            if (_connections.TryGetValue(database, out var cached))
            {
                if (cached.Key == generation)
                    return cached.Value;
                if (cached.Value == _transactionConnection)
                {
                    _transaction = 0;
                    _transactionConnection = null;
                }
                cached.Value.Dispose();
                _connections.Remove(database);
            }
            var path = _catalog.PathOf(database);
            if (path == null)
                throw new SqlError(911, string.Format("Database '{0}' does not exist. Make sure that the name is entered correctly.", database));
            var connection = Catalog.Open(path);
            _connections[database] = new KeyValuePair<int, SqliteConnection>(generation, connection);
            return connection;
        }

        /// <summary>Runs a batch; returns true when it stopped at an error (sent as an ERROR token).</summary>
        private bool RunBatch(string sql, Dictionary<string, object> parameters, byte doneToken)
        {
            try
            {
                foreach (var statement in SqlParser.Parse(sql))
                    Execute(statement, parameters, doneToken);
                return false;
            }
            catch (Exception e)
            {
                Error(e);
            }
            _reply.Done(doneToken, TokenWriter.DoneError | TokenWriter.DoneMore, 0, 0);
            return true;
        }

        private void Execute(Statement statement, Dictionary<string, object> parameters, byte doneToken)
        {
            switch (statement)
            {
                case BlockStatement block:
                    foreach (var inner in block.Statements)
                        Execute(inner, parameters, doneToken);
                    break;
                case IfStatement conditional:
                    var translator = Translator(parameters);
                    var condition = translator.Condition(conditional.Condition);
                    var result = Query(condition, parameters, translator.UsedVariables);
                    var branch = Convert.ToInt64(result.Rows[0][0]) == 1 ? conditional.Then : conditional.Else;
                    if (branch != null)
                        Execute(branch, parameters, doneToken);
                    break;
                case SimpleStatement simple:
                    ExecuteSimple(simple, parameters, doneToken);
                    break;
            }
        }

        private SqlTranslator Translator(Dictionary<string, object> parameters) =>
            new SqlTranslator(_catalog, Id, _database, new HashSet<string>(parameters.Keys));

        private void ExecuteSimple(SimpleStatement statement, Dictionary<string, object> parameters, byte doneToken)
        {
            var tokens = statement.Tokens;
            string Word(int i) => i < tokens.Count ? tokens[i].Text.ToUpperInvariant() : "";
            string Value(int i)
            {
                var token = tokens[i];
                if (token.Kind == TokenKind.Variable)
                    return Convert.ToString(parameters.TryGetValue(token.Text.Substring(1).ToLowerInvariant(), out var v) ? v : null);
                return token.Text;
            }
            string DiskAfter(string word)
            {
                var at = tokens.FindIndex(t => t.Is(word));
                var disk = tokens.FindIndex(Math.Max(at, 0), t => t.Is("DISK"));
                return at < 0 || disk < 0 || disk + 2 >= tokens.Count ? null : Value(disk + 2);
            }

            switch (statement.First)
            {
                case "USE":
                    var database = Value(1);
                    if (_catalog.PathOf(database) == null)
                        throw new SqlError(911, string.Format("Database '{0}' does not exist. Make sure that the name is entered correctly.", database));
                    var old = _database;
                    _database = _catalog.CanonicalName(database);
                    _reply.EnvChange(1, _database, old);
                    _reply.Message(5701, 0, string.Format("Changed database context to '{0}'.", _database), 1);
                    DoneStatement(doneToken, null);
                    return;
                case "CREATE" when Word(1) == "DATABASE":
                    var fileAt = tokens.FindIndex(t => t.Is("FILENAME"));
                    _catalog.Create(Value(2), fileAt > 0 ? Value(fileAt + 2) : null, tokens.Any(t => t.IsAny("ATTACH", "ATTACH_REBUILD_LOG")));
                    DoneStatement(doneToken, null);
                    return;
                case "DROP" when Word(1) == "DATABASE":
                    var ifExists = Word(2) == "IF" && Word(3) == "EXISTS";
                    for (var i = ifExists ? 4 : 2; i < tokens.Count; i += 2)
                    {
                        var name = Value(i);
                        if (ifExists && _catalog.PathOf(name) == null)
                            continue;
                        if (_transactionConnection != null && _connections.TryGetValue(name, out var open) && open.Value == _transactionConnection)
                            throw new SqlError(3702, string.Format("Cannot drop database \"{0}\" because it is currently in use.", name));
                        _catalog.Drop(name, false);
                    }
                    DoneStatement(doneToken, null);
                    return;
                case "BACKUP":
                    if (Word(1) == "DATABASE")
                    {
                        var target = DiskAfter("TO");
                        _catalog.Backup(Connection(_catalog.CanonicalName(Value(2))), target);
                        Stats(tokens);
                        // The pages, time and rate in this message are fixed text whatever the
                        // size of the file, while SQL Server reports the real figures.
                        _reply.Message(3014, 0, "BACKUP DATABASE successfully processed 1 pages in 0.001 seconds (1.000 MB/sec).");
                    }
                    DoneStatement(doneToken, null);
                    return;
                case "RESTORE":
                    var source = DiskAfter("FROM");
                    if (Word(1) == "VERIFYONLY")
                    {
                        try
                        {
                            _catalog.Verify(source);
                        }
                        catch (SqlError e)
                        {
                            _reply.Message(e.Number, e.Severity, e.Message);
                            throw new SqlError(3013, "VERIFY DATABASE is terminating abnormally.");
                        }
                        _reply.Message(3262, 0, "The backup set on file 1 is valid.");
                    }
                    else if (Word(1) == "DATABASE")
                    {
                        // WITH MOVE 'logical' TO 'file': the data file (not the .ldf log) becomes the database file.
                        var moveAt = tokens.FindIndex(t => t.Is("MOVE") && tokens.IndexOf(t) + 3 < tokens.Count
                                                           && !Value(tokens.IndexOf(t) + 3).EndsWith(".ldf", StringComparison.OrdinalIgnoreCase));
                        var name = _catalog.CanonicalName(Value(2));
                        if (_connections.TryGetValue(name, out var open) && open.Value == _transactionConnection)
                            throw new SqlError(3101, "Exclusive access could not be obtained because the database is in use.");
                        _catalog.Restore(name, source, moveAt > 0 ? Value(moveAt + 3) : null);
                        Stats(tokens);
                        // The figures in this message are fixed text, as for BACKUP, not the real
                        // counts SQL Server reports.
                        _reply.Message(3014, 0, "RESTORE DATABASE successfully processed 1 pages in 0.001 seconds (1.000 MB/sec).");
                    }
                    DoneStatement(doneToken, null);
                    return;
                case "BEGIN":
                    BeginTransaction();
                    DoneStatement(doneToken, null);
                    return;
                case "COMMIT":
                case "ROLLBACK":
                    EndTransaction(statement.First == "COMMIT", true);
                    DoneStatement(doneToken, null);
                    return;
                case "ALTER" when Word(1) == "DATABASE":
                    AlterDatabase(tokens, Value(2));
                    DoneStatement(doneToken, null);
                    return;
                case "KILL":
                    if (!int.TryParse(Value(1), out var spid))
                        throw new SqlError(102, string.Format("Incorrect syntax near '{0}'.", Value(1)), 15);
                    if (spid == Id)
                        throw new SqlError(6104, "Cannot use KILL to kill your own process.");
                    (_catalog.Session(spid) ?? throw new SqlError(6106, string.Format("Process ID {0} is not an active process ID.", spid))).Kill();
                    DoneStatement(doneToken, null);
                    return;
                case "DBCC" when Word(1) == "SHRINKDATABASE" || Word(1) == "CHECKDB":
                    var checkedDatabase = Word(2) == "(" && tokens.Count > 3 && Value(3) != "0" ? Value(3) : _database;
                    if (_catalog.PathOf(checkedDatabase) == null)
                        throw new SqlError(2520, string.Format("Could not find database '{0}'. The database either does not exist, or was dropped before a statement tried to use it. Verify if the database exists by querying the sys.databases catalog view.", checkedDatabase));
                    if (Word(1) == "SHRINKDATABASE")
                        Sqlite(Connection(_catalog.CanonicalName(checkedDatabase)), "VACUUM");
                    else
                        CheckDatabase(_catalog.CanonicalName(checkedDatabase), tokens.Any(t => t.Is("NO_INFOMSGS")));
                    _reply.Message(2528, 0, "DBCC execution completed. If DBCC printed error messages, contact your system administrator.");
                    DoneStatement(doneToken, null);
                    return;
                case "SAVE":
                // SAVE TRANSACTION records no savepoint, so a later ROLLBACK naming it undoes the
                // whole transaction, unlike SQL Server. Any DBCC command other than SHRINKDATABASE
                // and CHECKDB gets only its DONE token and no output.
                case "DBCC":
                case "GO":
                    DoneStatement(doneToken, null);
                    return;
                case "SET":
                    // Only NOCOUNT is acted on; any other SET option is accepted and has no effect
                    // here, unlike SQL Server.
                    if (Word(1) == "NOCOUNT")
                        _noCount = Word(2) == "ON";
                    DoneStatement(doneToken, null);
                    return;
                case "PRINT":
                    _reply.Message(0, 0, Value(1));
                    DoneStatement(doneToken, null);
                    return;
                case "EXEC":
                case "EXECUTE":
                    var procedure = tokens.Skip(1).TakeWhile(t => t.IsName || t.IsPunct(".")).LastOrDefault(t => t.IsName)?.Text ?? "";
                    var arguments = new List<object>();
                    for (var i = 2; i < tokens.Count; i++)
                        if (tokens[i].Kind == TokenKind.String || tokens[i].Kind == TokenKind.Number || (tokens[i].Kind == TokenKind.Variable && !(i + 1 < tokens.Count && tokens[i + 1].IsPunct("="))))
                            arguments.Add(Value(i));
                    Procedure(procedure.ToLowerInvariant(), arguments);
                    DoneStatement(doneToken, null);
                    return;
            }

            var translator = Translator(parameters);
            var sqls = translator.TranslateStatement(tokens);
            QueryResult result = null;
            foreach (var sql in sqls)
                result = Query(sql, parameters, translator.UsedVariables);
            var isDml = statement.First == "INSERT" || statement.First == "UPDATE" || statement.First == "DELETE";
            if (result != null && result.Columns.Count > 0)
            {
                _reply.ColumnMetadata(result.Columns);
                foreach (var row in result.Rows)
                    _reply.Row(result.Columns, row);
                DoneStatement(doneToken, result.Rows.Count, 0xC1);
            }
            else
                DoneStatement(doneToken, isDml && result != null ? result.RecordsAffected : (int?)null,
                    statement.First == "INSERT" ? (ushort)0xC3 : statement.First == "DELETE" ? (ushort)0xC4 : statement.First == "UPDATE" ? (ushort)0xC5 : (ushort)0);
        }

        /// <summary>BACKUP/RESTORE ... WITH STATS: the progress message (the file is copied in one step).</summary>
        private void Stats(List<Token> tokens)
        {
            if (tokens.Any(t => t.Is("STATS")))
                _reply.Message(3211, 0, "100 percent processed.");
        }

        /// <summary>
        /// ALTER DATABASE: the database must exist. SET SINGLE_USER WITH ROLLBACK ends the other sessions
        /// using it, and without ROLLBACK it fails while there are any; the single-user state itself and the
        /// other options (MULTI_USER, READ_WRITE, ...) are not kept.
        /// </summary>
        private void AlterDatabase(List<Token> tokens, string name)
        {
            if (_catalog.PathOf(name) == null)
                throw new SqlError(5011, string.Format("User does not have permission to alter database '{0}', the database does not exist, or the database is not in a state that allows access checks.", name), 14);
            if (!tokens.Any(t => t.Is("SINGLE_USER")))
                return;
            var others = _catalog.Sessions.Where(s => s != this && name.Equals(s.Database, StringComparison.OrdinalIgnoreCase)).ToList();
            if (tokens.Any(t => t.Is("ROLLBACK")))
                others.ForEach(s => s.Kill());
            else if (others.Count > 0)
                throw new SqlError(5070, string.Format("Database state cannot be changed while other users are using the database '{0}'", name));
        }

        /// <summary>DBCC CHECKDB: SQLite's integrity check of the file; each problem is a consistency error.</summary>
        private void CheckDatabase(string name, bool noInfoMessages)
        {
            var problems = new List<string>();
            using (var command = new SqliteCommand("PRAGMA integrity_check", Connection(name)))
            using (var reader = command.ExecuteReader())
                while (reader.Read())
                    if (reader.GetString(0) != "ok")
                        problems.Add(reader.GetString(0));
            foreach (var problem in problems)
                _reply.Message(8939, 16, problem);
            // The allocation error count is fixed at 0. Only the lines SQLite's integrity check
            // returns are counted, as consistency errors.
            var summary = string.Format("CHECKDB found 0 allocation errors and {0} consistency errors in database '{1}'.", problems.Count, name);
            if (problems.Count > 0)
                throw new SqlError(8989, summary);
            if (!noInfoMessages)
                _reply.Message(8989, 0, summary);
        }

        private void DoneStatement(byte token, int? rowCount, ushort command = 0)
        {
            var status = TokenWriter.DoneMore;
            if (rowCount.HasValue && !_noCount)
                status |= TokenWriter.DoneCount;
            _reply.Done(token, status, command, rowCount ?? 0);
        }

        private class QueryResult
        {
            public List<ResultColumn> Columns = new List<ResultColumn>();
            public List<object[]> Rows = new List<object[]>();
            public int RecordsAffected;
        }

        /// <summary>Runs one SQLite statement; rows come back with their SQL Server types.</summary>
        private QueryResult Query(string sql, Dictionary<string, object> parameters, IEnumerable<string> used)
        {
            var result = new QueryResult();
            using (var command = new SqliteCommand(sql, Connection()))
            {
                foreach (var name in used)
                    command.Parameters.Add(new SqliteParameter("@" + name, Catalog.ToSqlite(parameters[name])));
                using (var reader = command.ExecuteReader())
                {
                    var declared = new List<TdsType>();
                    for (var i = 0; i < reader.FieldCount; i++)
                    {
                        result.Columns.Add(new ResultColumn { Name = reader.GetName(i) });
                        declared.Add(TdsType.FromDeclared(reader.GetDataTypeName(i)));
                    }
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        for (var i = 0; i < row.Length; i++)
                        {
                            try
                            {
                                row[i] = reader.GetValue(i);
                            }
                            catch (FormatException)
                            {
                                row[i] = reader.GetString(i);
                            }
                        }
                        result.Rows.Add(row);
                    }
                    result.RecordsAffected = reader.RecordsAffected;
                    for (var i = 0; i < result.Columns.Count; i++)
                    {
                        var type = declared[i] ?? Catalog.InferType(result.Rows.Select(r => r[i]));
                        result.Columns[i].Type = type;
                        foreach (var row in result.Rows)
                        {
                            row[i] = Catalog.FromSqlite(row[i], type);
                            if ((type.Kind == TdsKind.NVarChar && row[i] is string s && s.Length > 4000) || (row[i] is byte[] b && b.Length > 8000))
                                result.Columns[i].Long = true;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>SQLite's message as the SQL Server error the project would see.</summary>
        private static SqlError Translate(SqliteException e)
        {
            var message = e.Message.Split('\n').Last(l => l.Trim().Length > 0).Trim();
            string Tail(string prefix) => message.Substring(message.IndexOf(prefix, StringComparison.Ordinal) + prefix.Length).Trim();
            if (message.Contains("no such table: "))
                return new SqlError(208, string.Format("Invalid object name '{0}'.", Tail("no such table: ")));
            if (message.Contains("no such column: "))
                return new SqlError(207, string.Format("Invalid column name '{0}'.", Tail("no such column: ")));
            if (message.Contains(" has no column named "))
                return new SqlError(207, string.Format("Invalid column name '{0}'.", Tail(" has no column named ")));
            if (message.Contains("UNIQUE constraint failed: "))
                return new SqlError(2627, string.Format("Violation of PRIMARY KEY constraint. Cannot insert duplicate key ({0}).", Tail("UNIQUE constraint failed: ")), 14);
            if (message.Contains("NOT NULL constraint failed: "))
                return new SqlError(515, string.Format("Cannot insert the value NULL into column '{0}'; column does not allow nulls. INSERT fails.", Tail("NOT NULL constraint failed: ")));
            if (message.Contains("already exists"))
                return new SqlError(2714, string.Format("There is already an object named {0} in the database.", message.Split(' ').Skip(1).FirstOrDefault()));
            if (message.Contains("syntax error"))
                return new SqlError(102, string.Format("Incorrect syntax near {0}.", message.Contains("near ") ? Tail("near ").Replace(": syntax error", "").Replace('"', '\'') : "the end of the statement"), 15);
            if (message.Contains("no such function: "))
                return new SqlError(195, string.Format("'{0}' is not a recognized built-in function name.", Tail("no such function: ")), 15);
            if (message.Contains("FOREIGN KEY constraint failed"))
                return new SqlError(547, "The statement conflicted with a FOREIGN KEY constraint.");
            if (message.Contains("locked") || message.Contains("busy"))
                return new SqlError(1222, "Lock request time out period exceeded.");
            return new SqlError(50000, message);
        }
    }
}
