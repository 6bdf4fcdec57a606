/*
 * Maintains customer files: reads all customers or one customer's formulas as typed data, clears
 * everything or the formulas before a date, and counts records.
 */
using System;
using GalsaRio.CustomerFiles;

namespace Dalmelor.Housekeeping.CustomerFiles
{
    internal interface ICustomerFilesMaintenanceModel
    {
        GalsaRio.CustomerFiles.CustomerFiles.CUSTOMERDataTable GetAllCustomers();
        GalsaRio.CustomerFiles.CustomerFiles GetFormulasForCustomer(Guid customerID);
        void ClearAllCustomerFiles();
        void DeleteCustomerFormulasBeforeDate(DateTime selectedDeleteDate);
        int GetCustomerCount();
        int GetFormulaCount();
    }
}
