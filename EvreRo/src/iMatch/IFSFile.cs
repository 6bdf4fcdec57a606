/*
 * Holds the settings of one IFS file behind the IIFSFile interface: product name, can sizes,
 * display delimiters, colorants, resin ids, per-resin prefill amounts, gloss, geometry and opacity
 * options. The constructor stores every argument without checks, and the getters hand the stored
 * objects straight back. Only the prefill and colorant lookups add logic. The prefill lookup
 * reports a missing resin or can size by logging and throwing ApplicationException with the file
 * name, and the colorant lookups search the list by Id.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using log4net;
using SoldaTix;

namespace EvreRo.iMatch
{
    public class IFSFile : IIFSFile
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(IFSFile));
        private readonly IList<IFSColorant> _colorants;
        private readonly FormulaDisplaySettings _delimiters;
        private readonly EnabledDisabledCanSizes _canSizes;
        private readonly string _productName;
        private readonly bool _useStandardDisplayFormat;
        private readonly string _ifsFilename;
        private readonly IList<int> _sortedResinIDs;
        /// <summary>
        /// Keyed first by resin id, then by can size name. For example, with entries only for resin
        /// 7 and can "Gallon", GetPrefillAmountFlOz(7, "Quart") fails the second check and
        /// GetPrefillAmountFlOz(8, "Gallon") fails the first.
        /// </summary>
        private readonly Dictionary<int, Dictionary<string, double>> _resinIDToCanSizesToPrefillAmount;
        private readonly double _fileGloss;

        public IFSFile(
            string productName,
            EnabledDisabledCanSizes canSizes,
            FormulaDisplaySettings delimiters,
            IList<IFSColorant> colorants,
            bool useStandardDisplayFormat,
            string filename,
            IList<int> sortedResinIDs,
            EUnitOfMeasurement unitOfMeasurement,
            Dictionary<int, Dictionary<string, double>> resinIDToCanSizesToPrefillAmount,
            bool fullCombinatorial,
            int opacityControl,
            double opacityContrastRatio,
            ColorLibWrapper.ColorSpace.EGeometry geometry, double fileGloss
            )
        {
            _canSizes = canSizes;
            _delimiters = delimiters;
            _productName = productName;
            _colorants = colorants;
            _useStandardDisplayFormat = useStandardDisplayFormat;
            _ifsFilename = filename;
            _sortedResinIDs = sortedResinIDs;
            _resinIDToCanSizesToPrefillAmount = resinIDToCanSizesToPrefillAmount;
            Geometry = geometry;
            UnitOfMeasurement = unitOfMeasurement;
            FullCombinatorial = fullCombinatorial;
            OpacityControl = opacityControl;
            OpacityContrastRatio = opacityContrastRatio;
            _fileGloss = fileGloss;
        }

        public string IfsFilename
        {
            get { return _ifsFilename; }
        }

        public EUnitOfMeasurement UnitOfMeasurement { get; private set; }
        public bool FullCombinatorial { get; private set; }
        public ColorLibWrapper.ColorSpace.EGeometry Geometry { get; private set; }
        public int OpacityControl { get; private set; }
        public double OpacityContrastRatio { get; private set; }

        // 3.2 - from the IFS File
        public double GetPrefillAmountFlOz(int resinID, string canSizeName)
        {
            // A missing resin and a missing can size raise separate messages, so the log shows
            // which key was absent.
            if (!_resinIDToCanSizesToPrefillAmount.ContainsKey(resinID))
            {
                var errorMessage = string.Format("The IFS File {0} does not contain a prefill amount for the Resin {1}", IfsFilename, resinID);
                Log.Error(errorMessage);
                throw new ApplicationException(errorMessage);
            }

            if (!_resinIDToCanSizesToPrefillAmount[resinID].ContainsKey(canSizeName))
            {
                var errorMessage = string.Format("The IFS File {0} and Resin {1} does not contain a prefill amount for the CanSize {2}", IfsFilename, resinID, canSizeName);
                Log.Error(errorMessage);
                throw new ApplicationException(errorMessage);
            }

            return _resinIDToCanSizesToPrefillAmount[resinID][canSizeName];
        }

        public FormulaDisplaySettings GetDelimiters()
        {
            return _delimiters;
        }

        public IList<string> GetEnabledCanSizes()
        {
            // Both can-size getters return the lists held by the EnabledDisabledCanSizes object
            // passed to the constructor.
            return _canSizes.EnabledCanSizes;
        }

        public double GetFileGloss()
        {
            return _fileGloss;
        }

        public IList<string> GetDisabledCanSizes()
        {
            return _canSizes.DisabledCanSizes;
        }


        public string GetProductName()
        {
            return _productName;
        }

        /// <summary>
        /// Ids are compared with ordinal string equality. Call this before GetColorantForID,
        /// because First throws InvalidOperationException when no colorant has the id. With
        /// duplicate ids, the earliest in the list is returned.
        /// </summary>
        public bool HasColorantForID(string id)
        {
            return _colorants.Any(color => color.Id == id);
        }

        public IFSColorant GetColorantForID(string id)
        {
            return _colorants.First(color => color.Id == id);
        }

        public IList<IFSColorant> GetColorants()
        {
            return _colorants;
        }

        public bool UseStandardDisplayFormat()
        {
            return _useStandardDisplayFormat;
        }

        public IList<int> GetSortedResinIDs()
        {
            // Returned exactly as passed in; no sorting happens here, so the order is whatever the
            // caller supplied.
            return _sortedResinIDs;
        }
    }
}
