using System;
using System.Collections.Generic;
using SoldaTix.BaseBarcode;
using SoldaTix.CanSizes;
using SoldaTix.Formulation;
using SoldaTix.MVVM;

namespace SoldaTix
{
    public class MelbezaDatabaseConverterDataItem
    {
        public FormulaColorItem FormulaColorItem { get; set; }
        /// <summary>
        /// The bit mast of all the sizes. Example if can Size 0x7F
        /// </summary>
        public int CanSizeBitMask { get; set; }
        /// <summary>
        /// The specific formula date.
        /// </summary>
        public DateTime DateStored { get; set; }

        /// <summary>
        /// Holds the list of can size indexes, kept next to the bit mask.
        /// </summary>
        public List<int> CanSizeIndexs { get; set; }

        public bool UseForSearchAndCorrect { get; set; }

        public bool UseForLookup { get; set; }
    }

    /// <summary>
    /// Collects the settings and data passed to a database conversion. Only CustomMessages is
    /// created by the constructor, so every other collection starts as null.
    /// </summary>
    public class MelbezaDatabaseConverterData : IMelbezaDatabaseConverterData
    {
        public List<MelbezaDatabaseConverterDataItem> MelbezaDatabaseColors { get; set; }

        /// <summary>
        /// Gets or sets the can size list. This is the visible list of can sizes.
        /// </summary>
        /// <value>
        /// The can size list.
        /// </value>
        public IList<string> CanSizeList { get; set; }

        /// <summary>
        /// Gets or sets the can sizes list. This is the visible list of can sizes.
        /// </summary>
        /// <value>
        /// The can sizes list.
        /// </value>
        public List<ICanSize> CanSizesList { get; set; }

        /// <summary>
        /// Gets or sets the default can size.
        /// </summary>
        /// <value>
        /// The default can size.
        /// </value>
        public int DefaultCanSize { get; set; }

        /// <summary>
        /// Gets or sets the colorant list.
        /// </summary>
        /// <value>
        /// The colorant list.
        /// </value>
        public List<string> ColorantList { get; set; }

        /// <summary>
        /// Gets or sets the fractional denominator.
        /// </summary>
        /// <value>
        /// The fractional denominator.
        /// </value>
        public string FractionalDenominator { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [partial denominator].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [partial denominator]; otherwise, <c>false</c>.
        /// </value>
        public bool PartialDenominator { get; set; }

        /// <summary>
        /// Gets or sets the can size bit mask. This value is based on the selected can sizes.
        /// </summary>
        /// <value>
        /// The can size bit mask.
        /// </value>
        public int CanSizeBitMask { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has delimiters been set.
        /// Once this has been set you do not necessarily need to prompt the user.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is delimiters set; otherwise, <c>false</c>.
        /// </value>
        public bool IsDelimitersSet { get; set; }

        /// <summary>
        /// Gets or sets the minor unit of measure. 10, 100, or 1000
        /// </summary>
        /// <value>
        /// The minor unit.
        /// </value>
        public float MinorUnit { get; set; }

        /// <summary>
        /// Gets or sets the sub minor unit of measure. .5 or <null>
        /// </summary>
        /// <value>
        /// The sub minor unit.
        /// </value>
        public float SubMinorUnit { get; set; }

        /// <summary>
        /// Gets or sets the sub sub minor unit of measure. <null>
        /// </summary>
        /// <value>
        /// The sub sub minor unit.
        /// </value>
        public float SubSubMinorUnit { get; set; }

        /// <summary>
        /// Gets or sets the delimiter settings. Metric, decimal or the advanced download settings.
        /// </summary>
        /// <value>
        /// The delimiter settings.
        /// </value>
        public FormulaDisplaySettings DelimiterSettings { get; set; }

        /// <summary>
        /// Gets or sets the can name and volume list.
        /// </summary>
        /// <value>
        /// The can name volume list.
        /// </value>
        public SmartObservableCollection<CanNameVolume> CanNameVolumeList { get; set; }

        /// <summary>
        /// Gets or sets the colorant value list.
        /// </summary>
        /// <value>
        /// The colorant value list.
        /// </value>
        public SmartObservableCollection<ColorantValue> ColorantValueList { get; set; }

        /// <summary>
        /// Gets or sets the custom formulas messages.
        /// </summary>
        /// <value>
        /// The custom messages.
        /// </value>
        public IList<string> CustomMessages { get; set; }

        /// <summary>
        /// Gets or sets the base barcode csv data.
        /// </summary>
        /// <value>
        /// The base barcode CSV data.
        /// </value>
        public IEnumerable<BaseBarcodeCsvData> BaseBarcodeCsvData { get; set; }

        /// <summary>
        /// Gets or sets the ifs files.
        /// </summary>
        /// <value>
        /// The ifs files.
        /// </value>
        public IEnumerable<Cxf3FormulationInfo> IFSFiles { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [include color data].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [include color data]; otherwise, <c>false</c>.
        /// </value>
        public bool IncludeColorantData { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [include formulas for lookup].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [include formulas for lookup]; otherwise, <c>false</c>.
        /// </value>
        public bool IncludeFormulasForLookup { get; set; }

        /// <summary>
        /// Every property other than CustomMessages must be set before it is used.
        /// </summary>
        public MelbezaDatabaseConverterData()
        {
            CustomMessages = new List<string>();
        }
    }
}
