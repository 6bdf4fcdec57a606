/*
 * Looks up customer-file text by Guid: customer name by customer ID; job, color, notes and code by
 * formula ID.
 */
using System;

namespace EvreRo.Printer
{
    public interface ICustomerFileInfo
    {
        string GetCustomerName(Guid customerFileCustomerID);
        string GetJobDescription(Guid customerFileFormulaID);
        string GetColorDescription(Guid customerFileFormulaID);
        string GetFormulaNotes(Guid customerFileFormulaID);
        string GetFormulaCode(Guid customerFileFormulaID);
    }
}
