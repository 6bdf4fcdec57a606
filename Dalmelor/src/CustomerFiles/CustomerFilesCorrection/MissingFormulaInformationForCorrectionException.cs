/*
 * Exception naming a piece of formula data needed for correction but absent; Message formats the
 * localized MissingFormulaCorrectionData string with that name. Unlike MissingDatabaseException,
 * ToString keeps the base text and appends ", MissingData: " plus the raw value.
 */
using System;

namespace Dalmelor.CustomerFiles.CustomerFilesCorrection
{
    public class MissingFormulaInformationForCorrectionException : ApplicationException
    {
        private readonly string _missingData;

        public MissingFormulaInformationForCorrectionException(string missingData)
        {
            _missingData = missingData;
        }

        public override string Message
        {
            get
            {
                return string.Format(Properties.Strings.MissingFormulaCorrectionData,
                    MissingData);
            }
        }

        public string MissingData
        {
            get { return _missingData; }
        }

        public override string ToString()
        {
            return string.Format("{0}, MissingData: {1}", base.ToString(), _missingData);
        }
    }
}
