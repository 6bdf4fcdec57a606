/*
 * Asks SQL Server to check a backup file with RESTORE VERIFYONLY and turns the server's reply into
 * either a normal return or an exception. The verdict arrives through the connection's InfoMessage
 * event, so the calling thread blocks on an AutoResetEvent until that handler, or the catch block
 * after an error, signals it.
 */
using System.Data.SqlClient;
using System.Threading;
using System;
using log4net;

namespace SoldaTix.Utility
{
    public class DatabaseVerify
    {
        private readonly ILog _log;
        private readonly AutoResetEvent _wait;
        private bool _verifyFailed;

        public DatabaseVerify(ILog log)
        {
            _log = log;
            _wait = new AutoResetEvent(false);
        }
        public void VerifySQL_Database(string connectionString, string databasePath)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                // Reset on each call because the same instance and flag carry over from earlier
                // verifications.
                _verifyFailed = false;
                connection.Open();
                connection.InfoMessage += OnInfoMessage;

                var command = new SqlCommand("RESTORE VERIFYONLY FROM DISK = @databasePath", connection);
                command.Parameters.AddWithValue("@databasePath", (object)databasePath ?? DBNull.Value);
                try
                {
                    command.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    _log.Error(e);
                    _wait.Set();
                    throw;
                }
                finally
                {
                    // Runs on both paths; after an error the catch block has already signalled the
                    // event.
                    _wait.WaitOne();
                    if (_verifyFailed)
                    {
                        throw new ApplicationException("The backup file is corrupt or invalid.");
                    }
                }
            }
        }
        private void OnInfoMessage(object sender, SqlInfoMessageEventArgs e)
        {
            string message = e.Errors[0].Message;
            // Only the first entry is checked, and any text other than this exact message marks
            // the backup as invalid.
            if (message != "The backup set on file 1 is valid.")
            {
                _log.Error(message);
                _verifyFailed = true;
            }
            else
            {
                _log.Info("Database backup file is valid.");
            }
            _wait.Set();            
        }
    }

}
