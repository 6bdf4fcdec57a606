/*
 * Shared state and behaviour for formula editors. Derived classes supply the database, the
 * delimiters and the initial colorant list, while this base keeps an editable formula item next to
 * its original. Pigment rows from the editor are written into the editable item, which is then
 * marked as edited. HasFormulaBeenModified compares the two items' pigment lists through the
 * injected comparer, and handlers hear of changes through FormulaChanged and
 * SelectedDatabaseChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Dalmelor.Housekeeping.Dispenser;
using SoldaTix;
using SoldaTix.Utility;

namespace Dalmelor.ManualEntry
{
    public abstract class FormulaEditorModelBase : IFormulaEditorModel
    {
        private readonly PigmentQuantityComparer _pigmentComparer;
        /// <summary>
        /// The base never assigns this field, so derived classes must set it; null means no
        /// colorants are loaded, and SelectedColorantSet refills it in place.
        /// </summary>
        protected List<IColorant> Colorants;
        protected bool IsPigmentDatabaseInstalled;

        public abstract IDatabase Database { get; set; }
        public abstract IDelimiters GetDelimiters();

        protected FormulaEditorModelBase(PigmentQuantityComparer pigmentComparer)
        {
            if (pigmentComparer == null)
            {
                // Failing here keeps HasFormulaBeenModified from reaching a null comparer later.
                throw new ArgumentNullException("pigmentComparer");
            }

            _pigmentComparer = pigmentComparer;
        }

        public IFormulaColorItem EditorFormulaColorItem { get; set; }
        public IFormulaColorItem OriginalFormulaColorItem { get; set; }
        public event GenericEventHandler SelectedDatabaseChanged;
        public event GenericEventHandler FormulaChanged;

        public void OnReloadFormula(IFormulaColorItem scaledFormulaColorItem)
        {
            // Keeps a clone rather than the passed item itself. If Clone's result is not an
            // IFormulaColorItem, the as cast leaves the editor item null.
            EditorFormulaColorItem = scaledFormulaColorItem.Clone() as IFormulaColorItem;
            GenericEventHandlerHelper.FireEvent(FormulaChanged);
        }

        private IColorantSet _selectedColorantSet;
        public int GetPigmentIndex(string pigmentName)
        {
            if (Colorants != null)
            {
                // Matches the ID exactly. It returns -1 when no colorant matches, and 0 when no
                // list is loaded, which is also the first valid index.
                return Colorants.FindIndex(colorant => colorant.ID.Equals(pigmentName));
            }
            return 0;
        }

        public IColorantSet SelectedColorantSet
        {
            get { return _selectedColorantSet; }
            set
            {
                _selectedColorantSet = value;
                // Colorants must already be non-null before clearing. The list is refilled in the
                // set's own order without re-sorting, each entry getting a default Color and the
                // pigment's ARGB.
                Colorants.Clear();
                foreach (var pigment in _selectedColorantSet.ColorantList)
                {
                    Colorants.Add(new Colorant(pigment.PigmentName, new System.Drawing.Color(), pigment.ARGB));
                }
            }
        }

        public List<DisplayPigment> AvailablePigments
        {
            get
            {
                // A fresh list is built on each read, so callers can change it without touching
                // Colorants. It is empty when no colorants are loaded.
                var availablePigments = new List<DisplayPigment>();
                if (Colorants != null)
                {
                    availablePigments.AddRange(Colorants.Select(p => new DisplayPigment(p.ID, p.Color, p.ARGB, true)));
                }
                return availablePigments;
            }
        }

        public virtual void ApplyFormulaChanges(IEnumerable<AllPigmentValuesViewModel> allPigmentValues)
        {
            // Without an editor item there is nothing to update, so the call does nothing.
            if (EditorFormulaColorItem == null)
            {
                return;
            }

            UpdateFormulaColorItemWithPigmentValues(allPigmentValues);
            // After the pigments are rewritten, the item is flagged as edited and its DeltaE and
            // popup message are reset. No FormulaChanged event is raised here.
            EditorFormulaColorItem.GeneratedFormulaType = EGeneratedFormulaType.Edited;
            EditorFormulaColorItem.DeltaE = 0.0;
            EditorFormulaColorItem.PopupMessage = "";
        }

        public virtual void RestoreFormulaToOriginal()
        {
            // Requires OriginalFormulaColorItem to be non-null, and raises no event.
            EditorFormulaColorItem = (IFormulaColorItem)OriginalFormulaColorItem.Clone();
        }

        public virtual bool HasFormulaBeenModified()
        {
            // Without an original, nothing can count as modified.
            if (OriginalFormulaColorItem == null)
            {
                return false;
            }

            return !_pigmentComparer.ArePigmentQuantityListEqual(OriginalFormulaColorItem.PigmentQuantityList, EditorFormulaColorItem.PigmentQuantityList);
        }

        public bool IsEdited { get; set; }

        protected void FireSelectedDatabaseChanged()
        {
            GenericEventHandlerHelper.FireEvent(SelectedDatabaseChanged);
        }

        protected void FireFormulaChanged()
        {
            GenericEventHandlerHelper.FireEvent(FormulaChanged);
        }

        protected void UpdateFormulaColorItemWithPigmentValues(IEnumerable<AllPigmentValuesViewModel> allPigmentValues)
        {
            // Only rows with a positive amount and a name are kept, and the rows' own
            // PigmentQuantity objects are reused. For example, Red 2, Blue 0 and Black 1 yield
            // Black then Red after sorting.
            var applyPigments = allPigmentValues
                .Where(pigmentRow => (pigmentRow.PigmentQuantity.Amount > 0 && !string.IsNullOrEmpty(pigmentRow.PigmentQuantity.PigmentName)))
                .Select(pigmentRow => pigmentRow.PigmentQuantity).ToList();

            // CompareTo is culture-sensitive, unlike the ordinal sort applied to colorant IDs.
            applyPigments.Sort(((pig1, pig2) => pig1.PigmentName.CompareTo(pig2.PigmentName)));

            if (EditorFormulaColorItem.PigmentQuantityList == null)
            {
                EditorFormulaColorItem.PigmentQuantityList = new ObservableCollection<IPigmentQuantity>();
            }

            // The existing collection is emptied and refilled rather than replaced.
            EditorFormulaColorItem.PigmentQuantityList.Clear();

            foreach (var pigmentQuantity in applyPigments)
            {
                EditorFormulaColorItem.PigmentQuantityList.Add(pigmentQuantity);
            }
        }
    }
}
