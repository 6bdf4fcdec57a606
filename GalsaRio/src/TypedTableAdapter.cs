using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace GalsaRio
{
    /// <summary>
    /// Base of the typed tables of the CustomerFiles, FormulaBookDataSet and MelbeZaDB data sets
    /// (their designer code is written by hand in the shape the designer gives): typed rows, an
    /// index and Count.
    /// </summary>
    public abstract class TypedTable<TRow> : TypedTableBase<TRow> where TRow : DataRow
    {
        private readonly Func<DataRowBuilder, TRow> _createRow;

        protected TypedTable(string tableName, Func<DataRowBuilder, TRow> createRow, params DataColumn[] columns)
        {
            TableName = tableName;
            _createRow = createRow;
            Columns.AddRange(columns);
        }

        public TRow this[int index] => (TRow)Rows[index];

        public int Count => Rows.Count;

        protected TRow NewTypedRow() => (TRow)NewRow();

        protected override Type GetRowType() => typeof(TRow);

        protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => _createRow(builder);

        /// <summary>
        /// A column of the table; maxLength is the declared length of a text column (-1 for none).
        /// </summary>
        protected static DataColumn Column(string name, Type type, int maxLength = -1) => new DataColumn(name, type) { MaxLength = maxLength };
    }

    /// <summary>
    /// Base of the typed rows: a column's value, null for a DBNull text or binary column; a DBNull
    /// value column throws, as the designer's rows do.
    /// </summary>
    public abstract class TypedRow : DataRow
    {
        protected TypedRow(DataRowBuilder builder) : base(builder)
        {
        }

        protected T Get<T>(string column)
        {
            var value = this[column];
            if (value is DBNull && default(T) != null)
            {
                throw new StrongTypingException($"The value for column '{column}' in table '{Table.TableName}' is DBNull.", null);
            }
            return value is DBNull ? default(T) : (T)value;
        }

        protected void Set(string column, object value) => this[column] = value ?? DBNull.Value;
    }

    /// <summary>
    /// Base of the typed table adapters: a connection, the table's SELECT, and INSERT/UPDATE/DELETE
    /// commands built from the table's columns and key. Queries take their values as parameters.
    /// </summary>
    public abstract class TypedTableAdapter<TTable> : Component where TTable : DataTable, new()
    {
        private readonly SqlDataAdapter _adapter = new SqlDataAdapter();
        private readonly string _selectSql;
        private SqlConnection _connection;

        /// <param name="tableName">the table written by Update (null for a read-only view)</param>
        /// <param name="selectSql">the adapter's main query, used by Fill and GetData</param>
        /// <param name="keyColumns">the columns that find a row for UPDATE and DELETE</param>
        protected TypedTableAdapter(string connectionString, string tableName, string selectSql, params string[] keyColumns)
        {
            _selectSql = selectSql;
            var table = new TTable();
            _adapter.TableMappings.Add("Table", table.TableName);
            if (tableName != null)
            {
                var columns = table.Columns.Cast<DataColumn>().ToList();
                var names = columns.Select(c => c.ColumnName).ToList();
                var keys = columns.Where(c => keyColumns.Contains(c.ColumnName)).ToList();
                _adapter.InsertCommand = CreateCommand($"INSERT INTO {tableName} ({string.Join(", ", names)}) VALUES ({string.Join(", ", names.Select(c => "@" + c))})", columns, DataRowVersion.Current);
                if (keys.Count > 0)
                {
                    var where = string.Join(" AND ", keys.Select(k => $"{k.ColumnName} = @Original_{k.ColumnName}"));
                    _adapter.UpdateCommand = CreateCommand($"UPDATE {tableName} SET {string.Join(", ", names.Select(c => $"{c} = @{c}"))} WHERE {where}", columns, DataRowVersion.Current);
                    AddParameters(_adapter.UpdateCommand, keys, DataRowVersion.Original);
                    _adapter.DeleteCommand = CreateCommand($"DELETE FROM {tableName} WHERE {where}", keys, DataRowVersion.Original);
                }
            }
            Connection = new SqlConnection(connectionString);
        }

        public SqlConnection Connection
        {
            get => _connection;
            set
            {
                _connection = value;
                foreach (var command in new[] { _adapter.InsertCommand, _adapter.UpdateCommand, _adapter.DeleteCommand }.Where(c => c != null))
                {
                    command.Connection = value;
                }
            }
        }

        public bool ClearBeforeFill { get; set; } = true;

        public virtual int Fill(TTable dataTable) => Fill(dataTable, _selectSql);

        public virtual TTable GetData() => GetData(_selectSql);

        public virtual int Update(TTable dataTable) => _adapter.Update(dataTable);

        public virtual int Update(DataSet dataSet) => _adapter.Update(dataSet, _adapter.TableMappings[0].DataSetTable);

        public virtual int Update(DataRow dataRow) => _adapter.Update(new[] { dataRow });

        public virtual int Update(DataRow[] dataRows) => _adapter.Update(dataRows);

        /// <summary>
        /// Fills the table from a query of this adapter; parameters come as name, value pairs and a
        /// null value is sent as DBNull.
        /// </summary>
        protected int Fill(TTable dataTable, string sql, params object[] parameters)
        {
            if (ClearBeforeFill)
            {
                dataTable.Clear();
            }
            using (var adapter = new SqlDataAdapter(CreateQuery(sql, parameters)))
            {
                return adapter.Fill(dataTable);
            }
        }

        protected TTable GetData(string sql, params object[] parameters)
        {
            var dataTable = new TTable();
            using (var adapter = new SqlDataAdapter(CreateQuery(sql, parameters)))
            {
                adapter.Fill(dataTable);
            }
            return dataTable;
        }

        /// <summary>
        /// Runs a statement of this adapter and returns the number of rows it changed, opening the
        /// connection for it when it is closed.
        /// </summary>
        protected int Execute(string sql, params object[] parameters)
        {
            using (var command = CreateQuery(sql, parameters))
            {
                var wasClosed = Connection.State == ConnectionState.Closed;
                if (wasClosed)
                {
                    Connection.Open();
                }
                try
                {
                    return command.ExecuteNonQuery();
                }
                finally
                {
                    if (wasClosed)
                    {
                        Connection.Close();
                    }
                }
            }
        }

        private SqlCommand CreateQuery(string sql, object[] parameters)
        {
            var command = new SqlCommand(sql, Connection);
            for (var i = 0; i < parameters.Length; i += 2)
            {
                command.Parameters.AddWithValue((string)parameters[i], parameters[i + 1] ?? DBNull.Value);
            }
            return command;
        }

        private static SqlCommand CreateCommand(string sql, IEnumerable<DataColumn> columns, DataRowVersion version)
        {
            var command = new SqlCommand(sql);
            AddParameters(command, columns, version);
            return command;
        }

        /// <summary>
        /// One parameter per column, typed after the column so that a DBNull is sent as the
        /// column's type.
        /// </summary>
        private static void AddParameters(SqlCommand command, IEnumerable<DataColumn> columns, DataRowVersion version)
        {
            foreach (var column in columns)
            {
                var name = (version == DataRowVersion.Original ? "@Original_" : "@") + column.ColumnName;
                var sample = column.DataType == typeof(string) ? "" : column.DataType == typeof(byte[]) ? new byte[0] : Activator.CreateInstance(column.DataType);
                var parameter = new SqlParameter(name, sample) { SourceColumn = column.ColumnName, SourceVersion = version };
                parameter.SqlDbType = parameter.SqlDbType;
                command.Parameters.Add(parameter);
            }
        }
    }
}
