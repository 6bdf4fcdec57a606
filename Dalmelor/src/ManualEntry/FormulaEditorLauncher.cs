/*
 * Opens the modal formula editor over clones of the given formula items. It turns the editor's
 * apply and restore notifications into FormulaUpdated events that carry the model's editor item.
 * Handlers linking the shared control view model, the window view model, the formula model and the
 * editor model are attached just before the window is shown. They are detached in the finally
 * block once ShowDialog returns or fails, so the same objects can serve repeated launches.
 */
using System;
using SoldaTix;
using SoldaTix.Utility;
using GalsaRio.CustomerFiles;
using Dalmelor.Formula;

namespace Dalmelor.ManualEntry
{
    public class FormulaEditorLauncher : IFormulaEditorLauncher
    {
        private readonly IFormulaEditorModel _formulaEditorModel;
        private readonly IMessageShower _messageBoxShower;
        private readonly IPaintLineFactory _paintLineFactory;
        private readonly IFormulaEditorWindowViewModel _formulaEditorWindowViewModel;
        private readonly FormulaEditorControlViewModel _formulaEditorControlViewModel;
        private readonly IFormulaModel _formulaModel;

        /// <summary>
        /// Builds the window from both view models; because this is a public static field,
        /// assigning it changes window creation for every launcher.
        /// </summary>
        public static CreateFormulaEditorWindowDelegate CreateFormulaEditorWindow = (viewModel, formulaEditorControlViewModel) =>
            new FormulaEditorWindow(formulaEditorControlViewModel)
            {
                DataContext = viewModel
            };

        public virtual event GenericEventWithArgumentHandler<FormulaColorItemEditedArgs> FormulaUpdated;

        public FormulaEditorLauncher(IFormulaEditorModel formulaEditorModel, IMessageShower mbs, IPaintLineFactory paintLineFactory, IFormulaEditorWindowViewModel formulaEditorWindowViewModel, FormulaEditorControlViewModel formulaEditorControlViewModel, IFormulaModel formulaModel)
        {
            _formulaEditorModel = formulaEditorModel;
            _paintLineFactory = paintLineFactory;
            _messageBoxShower = mbs;
            _formulaEditorWindowViewModel = formulaEditorWindowViewModel;
            _formulaEditorControlViewModel = formulaEditorControlViewModel;
            _formulaModel = formulaModel;
        }

        protected FormulaEditorLauncher() { }

        public virtual void LaunchFormulaEditorDialog(IFormulaColorItem originalFormulaColorItem, IFormulaColorItem formulaColorItem, IDatabase database)
        {
            // Forwards the control's apply (false) or restore (true) notice as FormulaUpdated,
            // carrying the editor model's current item.
            FormulaModifiedHandler fmh = (restored =>
            {
                var alertArgs = new FormulaColorItemEditedArgs(_formulaEditorModel.EditorFormulaColorItem, restored);
                var handler = FormulaUpdated;
                GenericEventWithArgumentHandlerHelper.FireEvent(handler, alertArgs);
            });

            // Set before the rows load, so the model's database change can refresh colorants and
            // delimiters first.
            _formulaEditorModel.Database = database;

            // Created outside the try block, so a failure here goes to the caller instead of the
            // error message.
            var window = CreateFormulaEditorWindow(_formulaEditorWindowViewModel,
                                                    _formulaEditorControlViewModel);
            GenericEventHandler closeWindow = window.Close;
            try
            {
                // Clones keep edits off the caller's items; changes reach callers only through
                // FormulaUpdated.
                _formulaEditorModel.EditorFormulaColorItem = (IFormulaColorItem)formulaColorItem.Clone();
                _formulaEditorModel.OriginalFormulaColorItem = (IFormulaColorItem)originalFormulaColorItem.Clone();
                _formulaEditorControlViewModel.FormulaModifiedEvent += fmh;
                _formulaEditorWindowViewModel.CloseWindow += closeWindow;
                _formulaModel.ReloadFormulaValuesInView += _formulaEditorModel.OnReloadFormula;
                _formulaEditorModel.FormulaChanged += _formulaEditorControlViewModel.LoadPigmentValuesInView;
                // Rows are built from the new editor item before the window opens, and IsEdited is
                // cleared so the dialog starts unedited.
                _formulaEditorControlViewModel.LoadPigmentValuesInView();
                _formulaEditorControlViewModel.WindowMode = true;
                _formulaEditorModel.IsEdited = false;
                // Blocks until the window closes, for example through the window view model's
                // CloseWindow.
                window.ShowDialog();
            }
            catch (Exception e)
            {
                _messageBoxShower.ShowError("FormulaEditorLauncher: " + e.Message);
            }
            finally
            {
                // In C#, removing a handler that was never added does nothing, so this cleanup
                // also holds when the try block failed early.
                _formulaEditorControlViewModel.FormulaModifiedEvent -= fmh;
                _formulaEditorWindowViewModel.CloseWindow -= closeWindow;
                _formulaModel.ReloadFormulaValuesInView -= _formulaEditorModel.OnReloadFormula;
                _formulaEditorModel.FormulaChanged -= _formulaEditorControlViewModel.LoadPigmentValuesInView;
                // Returns the shared control view model to manual-entry titles and colours.
                _formulaEditorControlViewModel.WindowMode = false;
            }
        }

        public virtual void LaunchFormulaEditorDialog(IFormulaColorItem originalFormulaColorItem, IFormulaColorItem formulaColorItem)
        {
            // Looks up the database by the item's PaintDatabasePartNumber.
            var database = _paintLineFactory.FindDatabaseForID(formulaColorItem.ColorCollectionItem.PaintDatabasePartNumber);
            LaunchFormulaEditorDialog(originalFormulaColorItem, formulaColorItem, database);
        }
    }
}
