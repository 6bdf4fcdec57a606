// Stand-in for SMO's Microsoft.SqlServer.SmoExtended under Mono (see ../Smo.targets): database backup to files and
// restore from them (with the data and log files moved), as BACKUP DATABASE / RESTORE DATABASE on the server. The
// progress the server reports (WITH STATS) raises PercentComplete, the end of the operation Complete.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.SqlServer.Management.Common;

namespace Microsoft.SqlServer.Management.Smo
{
    public enum BackupActionType
    {
        Database = 0
    }

    public enum RestoreActionType
    {
        Database = 0
    }

    public class BackupDeviceList
    {
        internal List<string> Files { get; } = new List<string>();

        public void AddDevice(string name, DeviceType deviceType)
        {
            Files.Add(name);
        }
    }

    public class RelocateFile
    {
        public RelocateFile(string logicalFileName, string physicalFileName)
        {
            LogicalFileName = logicalFileName;
            PhysicalFileName = physicalFileName;
        }

        internal string LogicalFileName { get; }

        internal string PhysicalFileName { get; }
    }

    public sealed class PercentCompleteEventArgs : ServerMessageEventArgs
    {
        internal PercentCompleteEventArgs(int percent)
        {
            Percent = percent;
        }

        public int Percent { get; }
    }

    public delegate void PercentCompleteEventHandler(object sender, PercentCompleteEventArgs e);

    public class BackupRestoreBase
    {
        public string Database { get; set; }

        public BackupDeviceList Devices { get; } = new BackupDeviceList();

        public event PercentCompleteEventHandler PercentComplete;

        public event ServerMessageEventHandler Complete;

        /// <summary>
        /// The devices as "DISK = @diskN" with their parameters, for the statement.
        /// </summary>
        internal string Disks(List<object> parameters)
        {
            return string.Join(", ", Devices.Files.Select((file, i) =>
            {
                parameters.AddRange(new object[] { "@disk" + i, file });
                return "DISK = @disk" + i;
            }));
        }

        /// <summary>Runs the statement in master, reporting the server's progress messages; then raises Complete.</summary>
        internal void Run(string operation, Server server, string sql, List<object> parameters)
        {
            try
            {
                using (var connection = Tsql.Open(server.ConnectionContext.ConnectionString, "master"))
                {
                    connection.InfoMessage += (sender, e) =>
                    {
                        var progress = Regex.Match(e.Message, @"(\d+) percent processed");
                        if (progress.Success)
                        {
                            PercentComplete?.Invoke(this, new PercentCompleteEventArgs(int.Parse(progress.Groups[1].Value)));
                        }
                    };
                    Tsql.Execute(connection, sql, parameters.ToArray());
                }
            }
            catch (Exception e)
            {
                var serverName = new SqlConnectionStringBuilder(server.ConnectionContext.ConnectionString).DataSource;
                throw new FailedOperationException(string.Format("{0} failed for Server '{1}'.", operation, serverName), e);
            }
            Complete?.Invoke(this, new ServerMessageEventArgs());
        }
    }

    public sealed class Backup : BackupRestoreBase
    {
        public BackupActionType Action { get; set; }

        public string BackupSetName { get; set; }

        public string BackupSetDescription { get; set; }

        public bool Incremental { get; set; }

        /// <summary>BACKUP DATABASE to the devices (a full backup, or a differential one when Incremental).</summary>
        public void SqlBackup(Server srv)
        {
            var parameters = new List<object> { "@database", Database, "@name", BackupSetName, "@description", BackupSetDescription };
            var sql = string.Format("BACKUP DATABASE @database TO {0} WITH {1}NOFORMAT, NOINIT, NAME = @name, DESCRIPTION = @description, STATS = 10",
                Disks(parameters), Incremental ? "DIFFERENTIAL, " : "");
            Run("Backup", srv, sql, parameters);
        }
    }

    public sealed class Restore : BackupRestoreBase
    {
        public RestoreActionType Action { get; set; }

        public bool ReplaceDatabase { get; set; }

        /// <summary>The RelocateFile items: where each file of the backup goes.</summary>
        public ArrayList RelocateFiles { get; } = new ArrayList();

        /// <summary>RESTORE DATABASE from the devices, moving the files as RelocateFiles says.</summary>
        public void SqlRestore(Server srv)
        {
            var parameters = new List<object> { "@database", Database };
            var moves = RelocateFiles.Cast<RelocateFile>().Select((file, i) =>
            {
                parameters.AddRange(new object[] { "@logical" + i, file.LogicalFileName, "@physical" + i, file.PhysicalFileName });
                return string.Format("MOVE @logical{0} TO @physical{0}, ", i);
            });
            var sql = string.Format("RESTORE DATABASE @database FROM {0} WITH {1}{2}STATS = 10",
                Disks(parameters), string.Concat(moves), ReplaceDatabase ? "REPLACE, " : "");
            Run("Restore", srv, sql, parameters);
        }
    }
}
