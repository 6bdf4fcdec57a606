// Stand-in for SMO's Microsoft.SqlServer.Smo under Mono (see ../Smo.targets): a database of the server and what the
// project does with it, each sent as T-SQL. AutoClose is only held; Alter sends the RecoveryModel set here.
using System;
using System.Collections.Specialized;
using System.Data.SqlClient;
using System.IO;
using Microsoft.SqlServer.Management.Common;

namespace Microsoft.SqlServer.Management.Smo
{
    public sealed class Database : NamedSmoObject
    {
        private readonly int _id;

        internal Database(Server parent, string name, int id) : base(name)
        {
            Parent = parent;
            _id = id;
            Tables = new TableCollection(this);
            Views = new ViewCollection(this);
        }

        internal Server Parent { get; }

        /// <summary>master, tempdb, model and msdb (database ids 1 to 4).</summary>
        public bool IsSystemObject => _id < 5;

        public TableCollection Tables { get; }

        public ViewCollection Views { get; }

        public bool AutoClose { get; set; }

        public RecoveryModel RecoveryModel { get; set; }

        /// <summary>The sessions using the database.</summary>
        public int ActiveConnections => Parent.GetActiveDBConnectionCount(Name);

        /// <summary>
        /// The folder of the database's data file (sys.master_files), spelled as the server spells
        /// the file (Path.GetDirectoryName would respell its backslashes under MONO_IOMAP).
        /// </summary>
        public string PrimaryFilePath
        {
            get
            {
                using (var connection = Parent.Open())
                {
                    var file = (string)Tsql.Column(connection,
                        "SELECT physical_name FROM sys.master_files WHERE database_id = DB_ID(@name) AND file_id = 1", "@name", Name)[0];
                    return file.Substring(0, Math.Max(file.LastIndexOfAny(new[] { '/', '\\' }), 0));
                }
            }
        }

        /// <summary>ALTER DATABASE ... SET RECOVERY, when a recovery model has been set.</summary>
        public void Alter()
        {
            if (RecoveryModel == 0)
            {
                return;
            }
            var recovery = RecoveryModel == RecoveryModel.BulkLogged ? "BULK_LOGGED" : RecoveryModel.ToString().ToUpperInvariant();
            FailedOperationException.Run("Alter", What, () => Parent.Execute(string.Format("ALTER DATABASE {0} SET RECOVERY {1}", Tsql.Quote(Name), recovery)));
        }

        public void Drop()
        {
            FailedOperationException.Run("Drop", What, () => Parent.Execute("DROP DATABASE " + Tsql.Quote(Name)));
        }

        /// <summary>Runs a script in the database, batch by batch (split at its GO lines).</summary>
        public void ExecuteNonQuery(string sqlCommand)
        {
            FailedOperationException.Run("ExecuteNonQuery", What, () =>
            {
                using (var connection = Open())
                {
                    foreach (var batch in Tsql.Batches(sqlCommand))
                    {
                        Tsql.Execute(connection, batch);
                    }
                }
            });
        }

        /// <summary>DBCC SHRINKDATABASE, leaving that percentage of the files free.</summary>
        public void Shrink(int percentFreeSpace, ShrinkMethod shrinkMethod)
        {
            FailedOperationException.Run("Shrink", What, () => Parent.Execute("DBCC SHRINKDATABASE(@name, @percent)", "@name", Name, "@percent", percentFreeSpace));
        }

        /// <summary>DBCC CHECKDB with the repair asked for; returns the messages of the check.</summary>
        public StringCollection CheckTables(RepairType repairType)
        {
            var messages = new StringCollection();
            FailedOperationException.Run("Check tables", What, () =>
            {
                using (var connection = Parent.Open())
                {
                    connection.InfoMessage += (sender, e) =>
                    {
                        foreach (SqlError error in e.Errors)
                        {
                            messages.Add(error.Message);
                        }
                    };
                    Tsql.Execute(connection, "DBCC CHECKDB(@name" + (repairType == RepairType.AllowDataLoss ? ", REPAIR_ALLOW_DATA_LOSS" : "") + ") WITH NO_INFOMSGS", "@name", Name);
                }
            });
            return messages;
        }

        internal string What => string.Format("Database '{0}'", Name);

        internal SqlConnection Open()
        {
            return Parent.Open(Name);
        }
    }
}
