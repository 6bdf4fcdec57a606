// Stand-in for SMO's Microsoft.SqlServer.Smo under Mono (see ../Smo.targets): tables and views of a database, a
// table's columns (read from INFORMATION_SCHEMA.COLUMNS) and the new columns its Alter adds (ALTER TABLE ... ADD).
using System.Collections.Generic;
using System.Linq;
using Microsoft.SqlServer.Management.Common;

namespace Microsoft.SqlServer.Management.Smo
{
    public class TableViewTableTypeBase : NamedSmoObject
    {
        private ColumnCollection _columns;

        internal TableViewTableTypeBase(Database parent, string name) : base(name)
        {
            Parent = parent;
        }

        internal Database Parent { get; }

        /// <summary>Read from the server at first use (again after Refresh).</summary>
        public ColumnCollection Columns => _columns ?? (_columns = new ColumnCollection(this, ReadColumns()));

        public override void Refresh()
        {
            _columns = null;
        }

        private IEnumerable<Column> ReadColumns()
        {
            using (var connection = Parent.Open())
            {
                return Tsql.Rows(connection, "SELECT COLUMN_NAME, DATA_TYPE, CHARACTER_MAXIMUM_LENGTH, IS_NULLABLE FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @table ORDER BY ORDINAL_POSITION", "@table", Name)
                    .Select(row => new Column(this, (string)row[0])
                    {
                        DataType = new DataType((string)row[1], row[2] is int length ? length : 0),
                        Nullable = (string)row[3] == "YES",
                        Exists = true
                    }).ToList();
            }
        }
    }

    public sealed class Table : TableViewTableTypeBase
    {
        internal Table(Database parent, string name) : base(parent, name)
        {
        }

        /// <summary>Adds the columns added to Columns since they were read.</summary>
        public void Alter()
        {
            FailedOperationException.Run("Alter", string.Format("Table 'dbo.{0}'", Name), () =>
            {
                using (var connection = Parent.Open())
                {
                    foreach (var column in Columns.Where(c => !c.Exists))
                    {
                        Tsql.Execute(connection, string.Format("ALTER TABLE [dbo].{0} ADD {1} {2} {3}", Tsql.Quote(Name), Tsql.Quote(column.Name),
                            column.DataType.Sql, column.Nullable ? "NULL" : "NOT NULL"));
                        column.Exists = true;
                    }
                }
            });
        }
    }

    public sealed class View : NamedSmoObject
    {
        internal View(string name) : base(name)
        {
        }
    }

    public sealed class Column : NamedSmoObject
    {
        public Column(SqlSmoObject parent, string name) : base(name)
        {
        }

        public DataType DataType { get; set; }

        public bool Nullable { get; set; }

        /// <summary>Whether the server has the column (read from it, or added by Alter).</summary>
        internal bool Exists { get; set; }
    }

    public class DataType
    {
        private readonly string _name;

        internal DataType(string name, int maximumLength)
        {
            _name = name;
            MaximumLength = maximumLength;
        }

        public static DataType NVarChar(int maxLength) => new DataType("nvarchar", maxLength);

        /// <summary>The length of a character or binary type (-1: max).</summary>
        public int MaximumLength { get; }

        internal string Sql => MaximumLength == 0 ? _name : string.Format("{0}({1})", _name, MaximumLength < 0 ? "max" : MaximumLength.ToString());
    }
}
