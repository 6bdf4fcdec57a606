/*
 * Opens the measurement list as a modal dialog and hands the user's choice to a listener. The
 * file-in-use check runs before HasMeasurements, which is the step that reads the file, and each
 * failed check shows a message and stops. After the dialog closes, a formula selection takes
 * precedence over a closest-colors selection, and at most one listener method is called.
 */
using System;
using log4net;
using Dalmelor.Properties;
using SoldaTix;

namespace Dalmelor.Capsure
{
    public class CapsureRetrieverLauncher
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CapsureModel));
        
        private readonly CapsureMVVMFactory _factory;
        private readonly IMessageShower _messageShower;

        public CapsureRetrieverLauncher(CapsureMVVMFactory factory, IMessageShower messageShower)
        {
            _factory = factory;
            _messageShower = messageShower;
        }

        /// <summary>
        /// Leaves the factory and message shower null, for subclasses that override the launch
        /// method.
        /// </summary>
        protected CapsureRetrieverLauncher()
        {}

        public virtual void LaunchCapsureMeasurementListWindow(ICapsureListener capsureListener)
        {
            try
            {
                var model = _factory.CreateModel();
                if (model.CxFFileInUse)
                {
                    _messageShower.ShowMessage(Strings.CapsureSyncFileInUse);
                    return;
                }

                if (!model.HasMeasurements)
                {
                    _messageShower.ShowMessage(Strings.NoCapsureMeasurements);
                    return;
                }

                var viewModel = _factory.CreateViewModel(model, _messageShower);
                var view = _factory.CreateView(viewModel);
                view.ShowDialog();

                if (viewModel.GetFormulasCapsureMeasurement != null)
                {
                    capsureListener.CapsureMeasurementSelected(viewModel.GetFormulasCapsureMeasurement);
                }
                else if (viewModel.GetClosestColorsCapsureMeasurement != null)
                {
                    capsureListener.FindClosestColorsSelected(viewModel.GetClosestColorsCapsureMeasurement);
                }
            }
            catch (Exception e)
            {
                // Any exception is only logged; the user sees no message.
                Log.Error("Can't load Capsure Measurement View Window", e);
            }
        }
    }
}
