// Stand-in for Microsoft SQL Server: its databases, each one SQLite file. A database lives in
// <data>/<name>.sqlite, or at the file its CREATE DATABASE ... FILENAME / FOR ATTACH / RESTORE ... MOVE named
// (then <data>/<name>.path holds that path as the client spelled it, which sys.master_files answers). Values go to SQLite as SQL Server would compare them: GUIDs as
// upper-case text, datetimes as 'yyyy-MM-dd HH:mm:ss.fff', bits as 0/1.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Mono.Data.Sqlite;

namespace SqlServer
{
    public class SqlError : Exception
    {
        public int Number { get; }
        public byte Severity { get; }

        public SqlError(int number, string message, byte severity = 16) : base(message)
        {
            Number = number;
            Severity = severity;
        }
    }

    public class Catalog
    {
        public static readonly string[] SystemDatabases = { "master", "tempdb", "model", "msdb" };
        private readonly Dictionary<string, int> _generations = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private readonly object _lock = new object();
        private readonly ConcurrentDictionary<int, Session> _sessions = new ConcurrentDictionary<int, Session>();
        private int _lastSessionId = 50;

        public string Folder { get; }

        public Catalog(string folder)
        {
            Folder = folder;
            Directory.CreateDirectory(folder);
        }

        private static string FileName(string name) =>
            Path.GetInvalidFileNameChars().Aggregate(name, (current, c) => current.Replace(c, '_'));

        /// <summary>The names of all databases, system databases first.</summary>
        public List<string> Names()
        {
            lock (_lock)
            {
                var names = new List<string>(SystemDatabases);
                foreach (var file in Directory.GetFiles(Folder).OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
                {
                    var extension = Path.GetExtension(file).ToLowerInvariant();
                    var name = Path.GetFileNameWithoutExtension(file);
                    if ((extension == ".sqlite" || extension == ".path") && !names.Contains(name, StringComparer.OrdinalIgnoreCase))
                        names.Add(name);
                }
                return names;
            }
        }

        /// <summary>The SQLite file of a database, or null when there is no such database.</summary>
        public string PathOf(string name)
        {
            lock (_lock)
            {
                // Names come from the directory listing: SQLite opens files by their exact spelling.
                var canonical = Names().FirstOrDefault(n => n.Equals(name, StringComparison.OrdinalIgnoreCase));
                if (canonical == null)
                    return null;
                var local = Path.Combine(Folder, FileName(canonical));
                return File.Exists(local + ".path") ? LocalPath(File.ReadAllText(local + ".path").Trim()) : local + ".sqlite";
            }
        }

        /// <summary>A database's file as the client named it (sys.master_files' physical_name), or null.</summary>
        private string PhysicalName(string name)
        {
            var local = Path.Combine(Folder, FileName(CanonicalName(name)));
            return File.Exists(local + ".path") ? File.ReadAllText(local + ".path").Trim() : PathOf(name);
        }

        /// <summary>A file path the client sent (C:\dir\x.mdf) as this machine spells it (/dir/x.mdf).</summary>
        public static string LocalPath(string path)
        {
            if (path == null || Path.DirectorySeparatorChar != '/')
                return path;
            path = path.Replace('\\', '/');
            return Path.GetFullPath(path.Length > 1 && path[1] == ':' ? path.Substring(2) : path);
        }

        /// <summary>The spelling the catalog keeps for a database name.</summary>
        public string CanonicalName(string name) => Names().FirstOrDefault(n => n.Equals(name, StringComparison.OrdinalIgnoreCase)) ?? name;

        public int Generation(string name)
        {
            lock (_lock)
                return _generations.TryGetValue(name, out var generation) ? generation : 0;
        }

        private void Changed(string name)
        {
            _generations[name] = Generation(name) + 1;
        }

        /// <summary>sys.databases / master..sysdatabases as an SQLite subquery.</summary>
        public string DatabaseListSql()
        {
            // Ids come from each name's place in Names(), so creating or dropping a database
            // renumbers the ones sorted after it, where SQL Server keeps a database_id fixed;
            // every database also shows state ONLINE.
            var rows = Names().Select((n, i) => string.Format("({0},{1})", SqlTranslator.Literal(n), i + 1));
            return "(SELECT column1 COLLATE NOCASE AS name, column2 AS database_id, column2 AS dbid, 0 AS state, 'ONLINE' AS state_desc FROM (VALUES " +
                   string.Join(",", rows) + "))";
        }

        /// <summary>The connected sessions, numbered from 51 as SQL Server numbers user sessions.</summary>
        public int Register(Session session)
        {
            // Ids only grow and are never handed out again after Unregister, while SQL Server
            // reuses the session ids of ended sessions.
            var id = System.Threading.Interlocked.Increment(ref _lastSessionId);
            _sessions[id] = session;
            return id;
        }

        public void Unregister(int id) => _sessions.TryRemove(id, out _);

        public Session Session(int id) => _sessions.TryGetValue(id, out var session) ? session : null;

        public IEnumerable<Session> Sessions => _sessions.Values;

        /// <summary>A VALUES table of the rows (never empty: the asking session and master are always there).</summary>
        private static string Values(IEnumerable<string> rows) => "(VALUES " + string.Join(",", rows) + ")";

        /// <summary>master..sysprocesses: each session with the database it uses (dbid as in sys.databases).</summary>
        public string ProcessListSql()
        {
            var names = Names();
            var rows = _sessions.Select(s => string.Format("({0},{1})", s.Key,
                names.FindIndex(n => n.Equals(s.Value.Database, StringComparison.OrdinalIgnoreCase)) + 1));
            return "(SELECT column1 AS spid, column2 AS dbid FROM " + Values(rows) + ")";
        }

        /// <summary>sys.master_files: the one data file (file_id 1, its SQLite file) of each database.</summary>
        public string FileListSql()
        {
            // SQL Server lists at least a log file (type 1) beside each data file; here each
            // database has just the one row.
            var rows = Names().Select((n, i) => string.Format("({0},{1},{2})", i + 1, SqlTranslator.Literal(n), SqlTranslator.Literal(PhysicalName(n))));
            return "(SELECT column1 AS database_id, 1 AS file_id, 0 AS type, column2 AS name, column3 AS physical_name FROM " + Values(rows) + ")";
        }

        public void Create(string name, string file, bool attach)
        {
            lock (_lock)
            {
                if (PathOf(name) != null)
                    throw new SqlError(1801, string.Format("Database '{0}' already exists. Choose a different database name.", name));
                var local = Path.Combine(Folder, FileName(name));
                var given = file;
                file = LocalPath(file);
                var path = file ?? local + ".sqlite";
                if (attach && !File.Exists(path))
                    throw new SqlError(5120, string.Format("Unable to open the physical file \"{0}\". Operating system error 2: \"2(The system cannot find the file specified.)\".", path));
                if (!attach && File.Exists(path))
                    throw new SqlError(5170, string.Format("Cannot create file '{0}' because it already exists. Change the file path or the file name, and retry the operation.", path));
                if (!attach)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                    using (var connection = Open(path))
                    using (var command = new SqliteCommand("PRAGMA user_version = 1", connection))
                        command.ExecuteNonQuery();
                }
                if (given != null)
                    File.WriteAllText(local + ".path", given);
                Changed(name);
            }
        }

        /// <summary>DROP DATABASE deletes the file; sp_detach_db (keepFile) only forgets it.</summary>
        public void Drop(string name, bool keepFile)
        {
            lock (_lock)
            {
                var path = PathOf(name);
                // System databases get error 3701 here too, where SQL Server refuses them with
                // error 3708.
                if (path == null || SystemDatabases.Contains(name, StringComparer.OrdinalIgnoreCase))
                    throw new SqlError(3701, string.Format("Cannot drop the database '{0}', because it does not exist or you do not have permission.", name));
                var local = Path.Combine(Folder, FileName(CanonicalName(name)));
                if (!keepFile)
                {
                    File.Delete(path);
                    File.Delete(path + "-journal");
                }
                else if (path == local + ".sqlite")
                    File.Move(path, local + ".mdf"); // a detached database stays beside the data folder's others, unattached
                File.Delete(local + ".path");
                Changed(name);
            }
        }

        /// <summary>BACKUP DATABASE ... TO DISK: a consistent copy of the database file.</summary>
        public void Backup(SqliteConnection connection, string target)
        {
            target = LocalPath(target);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(target)));
            // An existing backup file is replaced, where SQL Server's default NOINIT appends a new
            // backup set to the media.
            if (File.Exists(target))
                File.Delete(target);
            using (var command = new SqliteCommand("VACUUM INTO @target", connection))
            {
                command.Parameters.Add(new SqliteParameter("@target", target));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>RESTORE DATABASE ... FROM DISK [WITH MOVE ... TO file]: copies the backup over the database file.</summary>
        public void Restore(string name, string source, string moveTo)
        {
            lock (_lock)
            {
                source = LocalPath(source);
                var given = moveTo;
                moveTo = LocalPath(moveTo);
                Verify(source);
                var local = Path.Combine(Folder, FileName(CanonicalName(name)));
                var path = moveTo ?? PathOf(name) ?? local + ".sqlite";
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                File.Copy(source, path, true);
                File.Delete(path + "-journal");
                if (moveTo != null)
                {
                    File.Delete(local + ".sqlite");
                    File.WriteAllText(local + ".path", given);
                }
                Changed(name);
            }
        }

        /// <summary>RESTORE VERIFYONLY: the file must be a database file written by BACKUP.</summary>
        public void Verify(string source)
        {
            source = LocalPath(source);
            var header = new byte[16];
            try
            {
                using (var stream = File.OpenRead(source))
                    stream.Read(header, 0, 16);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                // Every open failure, access denied included, is reported as operating system
                // error 2, where SQL Server names the actual error.
                throw new SqlError(3201, string.Format("Cannot open backup device '{0}'. Operating system error 2(The system cannot find the file specified.).", source));
            }
            // SQL Server reads its own backup format here; this accepts any SQLite database file,
            // which is what Backup writes.
            if (Encoding.ASCII.GetString(header) != "SQLite format 3\0")
                throw new SqlError(3241, string.Format("The media family on device '{0}' is incorrectly formed. SQL Server cannot process this media family.", source));
        }

        public static SqliteConnection Open(string path)
        {
            var connection = new SqliteConnection("Data Source=" + path + ";Version=3;Default Timeout=30;Pooling=False");
            connection.Open();
            return connection;
        }

        /// <summary>A parameter value as SQLite stores it.</summary>
        public static object ToSqlite(object value)
        {
            switch (value)
            {
                case null: return DBNull.Value;
                case bool b: return b ? 1L : 0L;
                case Guid g: return g.ToString("D").ToUpperInvariant();
                case DateTime d: return d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                case TimeSpan t: return t.ToString("c", CultureInfo.InvariantCulture);
                case decimal m: return (double)m;
                case float f: return (double)f;
                case byte _: case short _: case int _: return Convert.ToInt64(value);
                default: return value;
            }
        }

        /// <summary>A value read from SQLite, converted to the column's TDS type (DBNull when it does not convert).</summary>
        public static object FromSqlite(object value, TdsType type)
        {
            if (value == null || value is DBNull)
                return DBNull.Value;
            var invariant = CultureInfo.InvariantCulture;
            try
            {
                switch (type.Kind)
                {
                    case TdsKind.Int:
                        return value is string s ? (long)double.Parse(s, invariant) : Convert.ToInt64(value, invariant);
                    case TdsKind.Bit:
                        if (value is string text)
                            return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase) || text.Equals("Y", StringComparison.OrdinalIgnoreCase);
                        return Convert.ToDouble(value, invariant) != 0;
                    case TdsKind.Float:
                        return Convert.ToDouble(value, invariant);
                    case TdsKind.Decimal:
                        return Convert.ToDecimal(value, invariant);
                    case TdsKind.DateTime:
                        return value is DateTime ? value : DateTime.Parse(Convert.ToString(value, invariant), invariant);
                    case TdsKind.Guid:
                        if (value is Guid) return value;
                        if (value is byte[] bytes && bytes.Length == 16) return new Guid(bytes);
                        return Guid.Parse(Convert.ToString(value, invariant));
                    case TdsKind.VarBinary:
                        return value as byte[] ?? Encoding.Unicode.GetBytes(Convert.ToString(value, invariant));
                    default:
                        switch (value)
                        {
                            case Guid g: return g.ToString("D").ToUpperInvariant();
                            case DateTime d: return d.ToString("yyyy-MM-dd HH:mm:ss.fff", invariant);
                            case double f: return f.ToString("R", invariant);
                            case bool b: return b ? "1" : "0";
                            case byte[] raw: return Encoding.UTF8.GetString(raw);
                            default: return Convert.ToString(value, invariant);
                        }
                }
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                return DBNull.Value;
            }
        }

        /// <summary>The TDS type of an expression column (no declared type), from the values it holds.</summary>
        public static TdsType InferType(IEnumerable<object> values)
        {
            var present = values.Where(v => v != null && !(v is DBNull)).ToList();
            if (present.Count == 0) return new TdsType(TdsKind.Int, 4);
            if (present.All(v => v is long || v is int || v is short || v is byte || v is bool))
                return new TdsType(TdsKind.Int, present.All(v => Convert.ToInt64(v) >= int.MinValue && Convert.ToInt64(v) <= int.MaxValue) ? 4 : 8);
            if (present.All(v => v is double || v is float || v is long || v is int)) return new TdsType(TdsKind.Float, 8);
            if (present.All(v => v is decimal)) return new TdsType(TdsKind.Decimal) { Precision = 38, Scale = 10 };
            if (present.All(v => v is DateTime)) return new TdsType(TdsKind.DateTime);
            if (present.All(v => v is Guid)) return new TdsType(TdsKind.Guid);
            if (present.All(v => v is byte[])) return new TdsType(TdsKind.VarBinary);
            return new TdsType(TdsKind.NVarChar);
        }
    }
}
