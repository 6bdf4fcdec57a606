/*
 * Guards an expert measurement connection that is supplied after construction:
 * SetExpertMeasurementConnection must be called first, and each public call checks all three
 * collaborators before forwarding. Initialization is forwarded only while navigation is in Expert
 * mode and the customer files panel is not visible; disconnection is always forwarded.
 */
using System;
using Dalmelor.Navigation;

namespace Dalmelor.Expert.Measurement
{
    public class ExpertMeasurementConnectionContainer : IExpertMeasurementConnection
    {
        private IExpertMeasurementConnection _expertMeasurementConnection;
        private INavigationModel _navigationModel;
        private ICustomerFilesViewModelHelper _customerFilesViewModel;

        public void SetExpertMeasurementConnection(IExpertMeasurementConnection expertMeasurementConnection, INavigationModel navigationModel, ICustomerFilesViewModelHelper customerFilesViewModel)
        {
            _expertMeasurementConnection = expertMeasurementConnection;
            _navigationModel = navigationModel;
            _customerFilesViewModel = customerFilesViewModel;
        }

        public virtual void InitializeMeasurement()
        {
            VerifyInitialization();

            // Example: in Expert mode with customer files visible, the call returns without
            // touching the wrapped connection.
            if (IsExpertMode() && !IsCustomerFilesOpen())
                _expertMeasurementConnection.InitializeMeasurement();
        }

        private bool IsCustomerFilesOpen()
        {
            return _customerFilesViewModel.CustomerFilesVisible;
        }

        private bool IsExpertMode()
        {
            return _navigationModel.CurrentMode == ENavigationMode.Expert;
        }

        public virtual void DisconnectMeasurementAndWait()
        {
            VerifyInitialization();

            _expertMeasurementConnection.DisconnectMeasurementAndWait();
        }

        private void VerifyInitialization()
        {
            // If any one of the three is still null, this throws ApplicationException, so a
            // partial setup fails at the first call.
            if (_expertMeasurementConnection == null || _navigationModel == null || _customerFilesViewModel == null)
            {
                throw new ApplicationException("This object was not initialized correctly.  You must call SetExpertMeasurementConnection() before calling this method.");
            }
        }
    }
}
