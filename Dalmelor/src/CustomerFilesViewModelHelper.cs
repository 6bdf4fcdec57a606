/*
 * Wraps an IInternalView for the helper interface. Visibility reads and writes go straight to the
 * view, and the view's formula-change notification is re-raised as this helper's own event. Closed
 * subscriptions attach to the view itself. Saving a formula launches the view for its source, then
 * shows it.
 */
using Dalmelor.CustomerFiles;
using Dalmelor.Properties;
using SoldaTix.Utility;

namespace Dalmelor
{
    public class CustomerFilesViewModelHelper : ICustomerFilesViewModelHelper
    {
        private readonly IInternalView _customerFilesViewModel;

        public CustomerFilesViewModelHelper(IInternalView customerFilesViewModel)
        {
            _customerFilesViewModel = customerFilesViewModel;
            // Closing the view writes false back to the view through the property, so
            // CustomerFilesVisible reads false afterwards.
            _customerFilesViewModel.Closed += () =>
            {
                CustomerFilesVisible = false;
            };

            _customerFilesViewModel.CustomerFilesSelectedFormulaChanged += () => GenericEventHandlerHelper.FireEvent(CustomerFilesSelectedFormulaChanged);
        }

        public void OnSaveFormula(EViewModelHelperSource source)
        {
            _customerFilesViewModel.LaunchCustomerFilesForSavedFormula(source);
            CustomerFilesVisible = true;
        }

        public bool CustomerFilesVisible
        {
            get { return _customerFilesViewModel.CustomerFilesVisible; }
            set { _customerFilesViewModel.CustomerFilesVisible = value; }
        }

        public event GenericEventHandler CustomerFilesSelectedFormulaChanged;

        public event GenericEventHandler ClearExpertResults;

        /// <summary>
        /// Handlers are added to the view's own Closed event, so they run alongside the visibility
        /// reset registered in the constructor.
        /// </summary>
        public event GenericEventHandler Closed
        {
            add { _customerFilesViewModel.Closed += value; }
            remove { _customerFilesViewModel.Closed -= value; }
        }
    }
}
