using System;
using System.Data.SqlClient;
using log4net;

namespace GalsaRio
{
    public static class SqlConnectionExtensions
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(SqlConnectionExtensions));

        /// <summary>
        /// Closes the connection; a failure to close is logged and not passed on.
        /// </summary>
        public static void CloseIgnoreException(this SqlConnection connection)
        {
            try
            {
                connection.Close();
            }
            catch (Exception e)
            {
                Log.Warn("Could not close the SQL connection", e);
            }
        }
    }
}
