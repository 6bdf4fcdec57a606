/*
 * Keeps two copies of a formula color item, an original and an editor copy, for manual formula
 * entry. Base, can and option values from an outside item are copied into both copies. Pigment
 * values are applied to the editor copy only, which is then marked as a manual formula. After each
 * change the editor copy is passed to the formula model's OnSelectedFormulaChanged so the shown
 * formula is refreshed. Restoring replaces the editor copy with a clone of the original.
 */
using System.Collections.Generic;
using Dalmelor.Formula;
using SoldaTix;
using GalsaRio;

namespace Dalmelor.ManualEntry
{
    public class FormulaEditorModelManualEntry : FormulaEditorModel, IFormulaEditorModelManualEntry
    {
        /// <summary>
        /// Receives the editor copy after every change, and the can size from
        /// UpdateNonPigmentChanges.
        /// </summary>
        private readonly FormulaModel _formulaModel;

        public FormulaEditorModelManualEntry(IDaoFactory daoFactory, PigmentQuantityComparer pigmentComparer, FormulaModel formulaModel) : base(daoFactory, pigmentComparer)
        {
            _formulaModel = formulaModel;
        }

        public FormulaEditorModelManualEntry(IDaoFactory daoFactory, FormulaModel formulaModel) : base(daoFactory)
        {
            _formulaModel = formulaModel;
        }

        public override void RestoreFormulaToOriginal()
        {
            // This needs OriginalFormulaColorItem to be set. Cloning keeps later edits to the
            // editor copy from reaching the original.
            EditorFormulaColorItem = (IFormulaColorItem)OriginalFormulaColorItem.Clone();
            _formulaModel.OnSelectedFormulaChanged(EditorFormulaColorItem);
        }

        public override bool HasFormulaBeenModified()
        {
            // With no original yet there is nothing to compare against, so this counts as
            // unmodified and the base check is skipped.
            if (OriginalFormulaColorItem == null)
                return false;                            

            return base.HasFormulaBeenModified();
        }

        public void UpdateNonPigmentChanges(IFormulaColorItem formulaColorItem)
        {
            // Options go into both copies, so a later restore keeps the new base, can and option
            // values.
            if (OriginalFormulaColorItem != null)
                UpdateFormulaColorItemOptions(OriginalFormulaColorItem, formulaColorItem);

            if (EditorFormulaColorItem != null)
                UpdateFormulaColorItemOptions(EditorFormulaColorItem, formulaColorItem);
            else
                EditorFormulaColorItem = (IFormulaColorItem)formulaColorItem.Clone();

            _formulaModel.UpdateDisplayedCanSize(formulaColorItem.CanSize);

            _formulaModel.OnSelectedFormulaChanged(EditorFormulaColorItem);
        }

        public void UpdateFormulaViewWithCurrentFormula()
        {
            _formulaModel.OnSelectedFormulaChanged(EditorFormulaColorItem);
        }

        private static void UpdateFormulaColorItemOptions(IFormulaColorItem target, IFormulaColorItem source)
        {
            target.BaseDisplayName = source.BaseDisplayName;
            target.BaseIdentifierName = source.BaseIdentifierName;
            target.IsCustomBase = source.IsCustomBase;
            target.CanSize = source.CanSize;
            target.CanVolume = source.CanVolume;
            // The color item is cloned rather than shared, so the source and target keep separate
            // color objects.
            target.ColorCollectionItem = (IColorCollectionItem)source.ColorCollectionItem.Clone();
            target.Option1Title = source.Option1Title;
            target.Option2Title = source.Option2Title;
            target.Option3Title = source.Option3Title;
            target.Option4Title = source.Option4Title;
            target.Option1Value = source.Option1Value;
            target.Option2Value = source.Option2Value;
            target.Option3Value = source.Option3Value;
            target.Option4Value = source.Option4Value;
            target.Delimiters = source.Delimiters;
        }

        public override void ApplyFormulaChanges(IEnumerable<AllPigmentValuesViewModel> allPigmentValues)
        {
            if (EditorFormulaColorItem == null)
                return;

            UpdateFormulaColorItemWithPigmentValues(allPigmentValues);

            // Hand-entered pigments make this a manual formula, so delta E is reset to 0 and the
            // popup message is cleared.
            EditorFormulaColorItem.GeneratedFormulaType = EGeneratedFormulaType.Manual;
            EditorFormulaColorItem.DeltaE = 0.0d;
            EditorFormulaColorItem.PopupMessage = "";

            // The first apply with no original stores a clone of the result as the original, so a
            // later restore returns to this state.
            if (OriginalFormulaColorItem == null)
                OriginalFormulaColorItem = (IFormulaColorItem)EditorFormulaColorItem.Clone();

            _formulaModel.OnSelectedFormulaChanged(EditorFormulaColorItem);
        }
    }
}
