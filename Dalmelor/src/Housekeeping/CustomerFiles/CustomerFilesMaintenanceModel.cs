/*
 * Passes customer-file maintenance requests straight through to the injected data access object,
 * adding no checks or caching of its own. Reads return the DAO's results unchanged, except that
 * formulas for one customer are loaded into a dataset created here.
 */
using System;
using log4net;
using Dalmelor.Properties;
using GalsaRio.CustomerFiles;

namespace Dalmelor.Housekeeping.CustomerFiles
{
    internal class CustomerFilesMaintenanceModel : ICustomerFilesMaintenanceModel
    {
        private readonly ICustomerFilesDao _customerFilesDao;

        public CustomerFilesMaintenanceModel(ICustomerFilesDao customerFilesDao)
        {
            _customerFilesDao = customerFilesDao;
        }

        public GalsaRio.CustomerFiles.CustomerFiles.CUSTOMERDataTable GetAllCustomers()
        {
            return _customerFilesDao.GetAllCustomers();
        }

        public GalsaRio.CustomerFiles.CustomerFiles GetFormulasForCustomer(Guid customerID)
        {
            // A new dataset is handed to the DAO and that same instance is returned, so whatever
            // the DAO puts into it is the result; no earlier call's rows can leak in.
            var customerFormulas = new GalsaRio.CustomerFiles.CustomerFiles();
            _customerFilesDao.GetFormulasForCustomer(customerID, customerFormulas);
            return customerFormulas;
        }

        public void ClearAllCustomerFiles()
        {
            _customerFilesDao.ClearAllCustomerFiles();
        }

        public void DeleteCustomerFormulasBeforeDate(DateTime selectedDeleteDate)
        {
            _customerFilesDao.DeleteCustomerFormulasBeforeDate(selectedDeleteDate);
        }

        public int GetCustomerCount()
        {
            return _customerFilesDao.GetCustomerCount();
        }

        public int GetFormulaCount()
        {
            return _customerFilesDao.GetFormulaCount();
        }
    }
}
