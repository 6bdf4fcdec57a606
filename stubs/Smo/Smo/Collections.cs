// Stand-in for SMO's Microsoft.SqlServer.Smo under Mono (see ../Smo.targets): the collections of databases, tables,
// views and columns. Each lookup of a database, table or view asks the server; names compare as SQL Server's
// default collation does (case-insensitively).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SqlServer.Management.Common;

namespace Microsoft.SqlServer.Management.Smo
{
    public abstract class SmoCollectionBase<TObject, TParent> : IEnumerable<TObject>
        where TObject : SqlSmoObject
        where TParent : SqlSmoObject
    {
        internal abstract IEnumerable<TObject> Items();

        internal TObject Find(string name)
        {
            return Items().FirstOrDefault(item => string.Equals((item as NamedSmoObject)?.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Each lookup already asks the server, so nothing held here is read again.</summary>
        public void Refresh()
        {
        }

        public IEnumerator<TObject> GetEnumerator()
        {
            return Items().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public abstract class SimpleObjectCollectionBase<TObject, TParent> : SmoCollectionBase<TObject, TParent>
        where TObject : SqlSmoObject
        where TParent : SqlSmoObject
    {
        public TObject this[string name] => Find(name);

        public bool Contains(string name) => Find(name) != null;
    }

    public abstract class SchemaCollectionBase<TObject, TParent> : SmoCollectionBase<TObject, TParent>
        where TObject : SqlSmoObject
        where TParent : SqlSmoObject
    {
        public TObject this[string name] => Find(name);

        public bool Contains(string name) => Find(name) != null;
    }

    public abstract class ParameterCollectionBase<TObject, TParent> : SmoCollectionBase<TObject, TParent>
        where TObject : SqlSmoObject
        where TParent : SqlSmoObject
    {
        private readonly List<TObject> _items;

        internal ParameterCollectionBase(IEnumerable<TObject> items)
        {
            _items = items.ToList();
        }

        internal override IEnumerable<TObject> Items() => _items;

        public TObject this[string name] => Find(name);

        public void Add(TObject item) => _items.Add(item);
    }

    /// <summary>sys.databases of the server.</summary>
    public sealed class DatabaseCollection : SimpleObjectCollectionBase<Database, Server>
    {
        private readonly Server _server;

        internal DatabaseCollection(Server server)
        {
            _server = server;
        }

        internal override IEnumerable<Database> Items()
        {
            using (var connection = _server.Open())
            {
                return Tsql.Rows(connection, "SELECT name, database_id FROM sys.databases ORDER BY name")
                    .Select(row => new Database(_server, (string)row[0], Convert.ToInt32(row[1]))).ToList();
            }
        }
    }

    /// <summary>sys.tables of the database.</summary>
    public sealed class TableCollection : SchemaCollectionBase<Table, Database>
    {
        private readonly Database _database;

        internal TableCollection(Database database)
        {
            _database = database;
        }

        internal override IEnumerable<Table> Items()
        {
            using (var connection = _database.Open())
            {
                return Tsql.Column(connection, "SELECT name FROM sys.tables ORDER BY name").Select(name => new Table(_database, (string)name)).ToList();
            }
        }
    }

    /// <summary>sys.views of the database.</summary>
    public sealed class ViewCollection : SchemaCollectionBase<View, Database>
    {
        private readonly Database _database;

        internal ViewCollection(Database database)
        {
            _database = database;
        }

        internal override IEnumerable<View> Items()
        {
            using (var connection = _database.Open())
            {
                // This stub lists only sys.views rows, so system views are absent; SMO's
                // ViewCollection also holds system views, which carry IsSystemObject true.
                return Tsql.Column(connection, "SELECT name FROM sys.views ORDER BY name").Select(name => new View((string)name)).ToList();
            }
        }
    }

    public sealed class ColumnCollection : ParameterCollectionBase<Column, SqlSmoObject>
    {
        /// <summary>
        /// This stub ignores the parent argument; SMO's ColumnCollection keeps the table or view it
        /// belongs to as its parent.
        /// </summary>
        internal ColumnCollection(TableViewTableTypeBase parent, IEnumerable<Column> columns) : base(columns)
        {
        }
    }
}
