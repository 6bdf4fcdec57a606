/*
 * Builds BaseBarcodes.xml from converter data. Each color becomes a base barcode item keyed by its
 * three option values and base name, and colors that produce an equal item share it. Each item
 * gets one barcode per can size it uses, filled from the CSV rows or left empty when no row
 * matches. Progress is reported per color, the list goes to the writer in one call, and nothing is
 * written when the CSV data is null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using log4net;
using SoldaTix;
using SoldaTix.BaseBarcode;
using SoldaTix.Utility;
using GalsaRio.MelbeZa;

namespace EvreRo.BaseBarcode
{
    public class BaseBarcodeXMLBuilder
    {
        public event GenericEventWithStringHandler ConversionTextChanged;

        private static readonly ILog Log = LogManager.GetLogger(typeof(BaseBarcodeXMLBuilder));
        private readonly IBaseBarcodeWriter _baseBarcodeWriter;

        public BaseBarcodeXMLBuilder(IBaseBarcodeWriter baseBarcodeWriter )
        {
            _baseBarcodeWriter = baseBarcodeWriter;
        }

        public void CreateBaseBarcodeXML(BackgroundWorker progressReporter, IMelbezaDatabaseConverterData mrdcData, String formulaBookOutputFolder)
        {
            if (mrdcData.BaseBarcodeCsvData == null)
            {
                Log.Info("No basebarcode csv data. Skipping creation of BaseBarcodes.xml");
                return;
            }
            
            var colorCount = 0;
            // This is the percent per color, rounded to six places. With 3 colors it is 33.333333,
            // so the last report truncates to 99. With no colors the loop never runs.
            var progressMultiplier = Math.Round((100.0/mrdcData.MelbezaDatabaseColors.Count), 6);
            var baseBarcodeItems = new List<BaseBarcodeItem>();
            foreach (var melbezaDatabaseColor in mrdcData.MelbezaDatabaseColors)
            {
                colorCount++;
                progressReporter.ReportProgress((int)(colorCount * progressMultiplier));
                // An item equal to one already in the list is reused, so its can sizes accumulate
                // across colors.
                var barcodeItemIndex = AddBaseBarcodeItem(melbezaDatabaseColor, baseBarcodeItems);
                var barcodeItemInList = baseBarcodeItems[barcodeItemIndex];

                // A zero mask means every can size in CanNameVolumeList; otherwise only the sizes
                // whose bits are set are added.
                if (melbezaDatabaseColor.CanSizeBitMask != 0)
                {
                    AddEmptyBarcodesForCanSizeBitmask(melbezaDatabaseColor.CanSizeBitMask, barcodeItemInList, mrdcData);
                }
                else
                {
                    AddEmptyBarcodesForAllCanSizes(barcodeItemInList, mrdcData.CanNameVolumeList.Count, mrdcData);
                }
            }
            _baseBarcodeWriter.WriteFile(baseBarcodeItems, formulaBookOutputFolder);
        }

        private static void AddEmptyBarcodesForAllCanSizes(BaseBarcodeItem barcodeItemInList, int numCanSizes, IMelbezaDatabaseConverterData mrdcData)
        {
            for (int canSizeIndex = 0; canSizeIndex < numCanSizes; canSizeIndex++)
            {
                var barcodeForOptions = FindBarcodeForOptions(barcodeItemInList, mrdcData, canSizeIndex);
                var canSizeBarcode = new CansizeBarcode(canSizeIndex, barcodeForOptions);
                // CansizeBarcode equality compares only the index, so a can size already present
                // keeps its first barcode.
                if (!barcodeItemInList.CanSizeBarcodes.Contains(canSizeBarcode))
                {
                    barcodeItemInList.CanSizeBarcodes.Add(canSizeBarcode);
                }
            }
        }

        private static String FindBarcodeForOptions(BaseBarcodeItem barcodeItem, IMelbezaDatabaseConverterData mrdcData, int canSizeIndex)
        {
            // CSV rows are matched on the can name, not on the index.
            string canSize = mrdcData.CanNameVolumeList[canSizeIndex].Name;
            var baseBarcodeCsvData = GetMatchingBarcode(barcodeItem, mrdcData, canSize);
            // A match uses the Value of its first UPC entry; no match gives an empty barcode.
            return baseBarcodeCsvData != null ? baseBarcodeCsvData.UPC.First().Value : "";
        }

        private static BaseBarcodeCsvData GetMatchingBarcode(BaseBarcodeItem barcodeItem, IMelbezaDatabaseConverterData mrdcData, string canSize)
        {
            foreach (BaseBarcodeCsvData barcodeCsvData in mrdcData.BaseBarcodeCsvData)
            {
                // The first three condensed options line up with UseType, Sheen and Product. The
                // first row that also matches the can name and the base name is returned.
                var options = MenuOptionUtils.GetCondensedOptionListCrf(barcodeCsvData.Menu1, barcodeCsvData.Menu2, barcodeCsvData.Menu3, barcodeCsvData.Menu4);
                if (options[0] == barcodeItem.UseType 
                    && options[1] == barcodeItem.Sheen
                    && options[2] == barcodeItem.Product
                    && barcodeCsvData.CanSizeName == canSize
                    && barcodeCsvData.BaseDisplayName == barcodeItem.Base)
                    return barcodeCsvData;  // assume only one result
            }
            return null;
        }

        private static void AddEmptyBarcodesForCanSizeBitmask(int canSizeBitMask, BaseBarcodeItem barcodeItemInList, IMelbezaDatabaseConverterData mrdcData)
        {
            // Bit n selects can size index n, so each set bit must be a valid CanNameVolumeList
            // index. Example: mask 5 (binary 101) adds indices 0 and 2. A negative mask adds
            // nothing.
            int bitmask = canSizeBitMask;
            int count = 0;
            while (bitmask > 0)
            {
                if ((bitmask & 0x01) != 0)
                {
                    var barcodeForOptions = FindBarcodeForOptions(barcodeItemInList, mrdcData, count);
                    var canSizeBarcode = new CansizeBarcode(count, barcodeForOptions);
                    if (!barcodeItemInList.CanSizeBarcodes.Contains(canSizeBarcode))
                    {
                        barcodeItemInList.CanSizeBarcodes.Add(canSizeBarcode);
                    }
                }
                bitmask >>= 1;
                count++;
            }
        }
        
        private static int AddBaseBarcodeItem(MelbezaDatabaseConverterDataItem melbezaDatabaseColor, IList<BaseBarcodeItem> baseBarcodeItems)
        {
            var formulaColorItem = melbezaDatabaseColor.FormulaColorItem;
            var barcodeItem = new BaseBarcodeItem(formulaColorItem.Option1Value, formulaColorItem.Option2Value, formulaColorItem.Option3Value, formulaColorItem.BaseDisplayName);

            if (!baseBarcodeItems.Contains(barcodeItem))
            {
                baseBarcodeItems.Add(barcodeItem);
            }
            return baseBarcodeItems.IndexOf(barcodeItem);
        }
    }
}
