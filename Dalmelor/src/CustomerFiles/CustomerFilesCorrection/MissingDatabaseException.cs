/*
 * Exception carrying a database part number; Message is built on each read from the localized
 * CustomerFilesCorrectionMissingDatabase format string with the part number as its argument, and
 * ToString returns only that message, without type name or stack trace.
 */
using System;

namespace Dalmelor.CustomerFiles.CustomerFilesCorrection
{
    public class MissingDatabaseException : ApplicationException
    {
        private readonly string _databasePartNumber;

        public MissingDatabaseException(string databasePartNumber)
        {
            _databasePartNumber = databasePartNumber;
        }

        public override string Message
        {
            get
            {
                return string.Format(Properties.Strings.CustomerFilesCorrectionMissingDatabase,
                    DatabasePartNumber);
            }
        }

        public override string ToString()
        {
            return Message;
        }

        public string DatabasePartNumber
        {
            get { return _databasePartNumber; }
        }
    }
}
