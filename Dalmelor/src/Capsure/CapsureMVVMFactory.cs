/*
 * Builds the model, view model and view for the measurement list, passing the stored settings and
 * color collections into the model and wiring the view model's close request to the view's Close
 * method.
 */
using SoldaTix;
using SoldaTix.MVVM;
using Dalmelor.PaletteSearch;

namespace Dalmelor.Capsure
{
    public class CapsureMVVMFactory
    {
        private readonly ISettingsWrapper _settingsWrapper;
        private readonly IDatabases _linkedColorCollections;

        public CapsureMVVMFactory(ISettingsWrapper settingsWrapper, IDatabases linkedColorCollections)
        {
            _settingsWrapper = settingsWrapper;
            _linkedColorCollections = linkedColorCollections;
        }

        /// <summary>
        /// Leaves both fields null, so a subclass built this way must override CreateModel before
        /// it is called.
        /// </summary>
        protected CapsureMVVMFactory()
        {}

        public virtual ICapsureModel CreateModel()
        {
            return new CapsureModel(_settingsWrapper, _linkedColorCollections);
        }

        public virtual ICapsureViewModel CreateViewModel(ICapsureModel model, IMessageShower shower)
        {
            return new CapsureViewModel(model, shower);
        }

        public virtual IWindow CreateView(ICapsureViewModel viewModel)
        {
            var view = new CapsureView { DataContext = viewModel };
            viewModel.CloseWindow += view.Close;
            return view;
        }
    }
}
