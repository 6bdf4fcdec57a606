/*
 * Wraps one FileHelpers engine for CRFRecord, which reads a whole file into an array and turns a
 * single record back into text.
 */
using System.Collections.Generic;
using FileHelpers;
using SoldaTix.Formulation;

namespace EvreRo.Crf
{
    public class CRFFileHelperEngine
    {
        private readonly FileHelperEngine<CRFRecord> _engine = new FileHelperEngine<CRFRecord>();
        
        public CRFRecord[] LoadRecords(string filePath)
        {
            return _engine.ReadFile(filePath);
        }

        public string GetRecordAsString(CRFRecord record)
        {
            // Writing a one-item list and then removing every newline makes the result a single
            // line.
            return _engine.WriteString(new List<CRFRecord>() { record }).Replace(System.Environment.NewLine, "");
        }
    }
}
