/*
 * Event data for an edit made in the formula editor: it carries the formula color item and whether
 * the edit restored it to its original, both fixed at construction.
 */
using System;
using SoldaTix;

namespace Dalmelor.ManualEntry
{
    public class FormulaColorItemEditedArgs : EventArgs
    {
        private readonly IFormulaColorItem _formulaColorItem;
        private readonly bool _restored;

        /// <summary>
        /// Leaves the item null and Restored false.
        /// </summary>
        protected FormulaColorItemEditedArgs()
        {
        }

        public FormulaColorItemEditedArgs(IFormulaColorItem formulaColorItem, bool restored)
        {
            _formulaColorItem = formulaColorItem;
            _restored = restored;
        }

        public virtual IFormulaColorItem FormulaColorItem
        {
            get { return _formulaColorItem; }
        }

        public virtual bool Restored
        {
            get { return _restored; }
        }
    }
}
