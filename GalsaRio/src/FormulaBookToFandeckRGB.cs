/*
 * Copies RGB colors from fandecks linked to a formula book onto that book's color items. Update
 * asks the linker which fandecks link to the formula book, and returns with nothing changed when
 * there are none. For each color item and each fandeck, it looks up the linked numbers and fetches
 * the fandeck color. A found color overwrites the item's Color, so the last linked fandeck with a
 * match wins.
 */
using System;
using System.Collections.Generic;

using RaimaNet.Dao;

using SoldaTix;
using SoldaTix.Fandeck;
using SoldaTix.Linking;

namespace GalsaRio
{
    public class FormulaBookToFandeckRGB : IFormulaBookToFandeckRGB
    {
        private readonly ILinker _linker;
        private readonly IDatabase _formulaBookDatabase;
        private readonly IList<IColorItem> _colorItems;
        private readonly IRaimaDao _raimaDao;
        private readonly IFandeckDao _fandeckDao;

        public FormulaBookToFandeckRGB(ILinker linker, IDatabase formulaBook, IList<IColorItem> colorItems, IRaimaDao raimaDao, IFandeckDao fandeckDao)
        {
            _linker = linker;
            _formulaBookDatabase = formulaBook;
            _colorItems = colorItems;
            _raimaDao = raimaDao;
            _fandeckDao = fandeckDao;
        }

        public void Update()
        {
            var fandecks = _linker.GetFandecksLinkedToFormulaBook(_raimaDao.FandeckDatabaseList, _formulaBookDatabase);
            if (fandecks == null)
            {
                return;
            }

            String fandeckLinkToFormulaBookNumber;
            String fandeckLinkToColorNumber;

            foreach (var colorItem in _colorItems)
            {
                foreach (var fandeck in fandecks)
                {
                    _linker.GetFandeckLinkToNumberForFormulaBookNumber(fandeck, _formulaBookDatabase, colorItem, out fandeckLinkToFormulaBookNumber, out fandeckLinkToColorNumber);

                    // Only the formula book number is checked, and the color number is passed to
                    // GetColorItem as the linker set it.
                    if (fandeckLinkToFormulaBookNumber != null)
                    {
                        // find match
                        FandeckColor fandeckColor = _fandeckDao.GetColorItem(fandeck, fandeckLinkToColorNumber, fandeckLinkToFormulaBookNumber);

                        if (fandeckColor != null)
                        {
                            // Changes the items in the list passed to the constructor, so the
                            // caller sees the new colors through its own list.
                            colorItem.Color = fandeckColor.RGBColor;
                        }

                    }

                }
            }
        }
    }
}
