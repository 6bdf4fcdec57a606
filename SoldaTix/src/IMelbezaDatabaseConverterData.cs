/*
 * Declares the data gathered for a Melbeza database conversion: colors, can sizes, colorants,
 * delimiter and unit settings, custom messages, base barcode CSV rows, CXF3 formulation files and
 * two include flags.
 */
namespace SoldaTix
{
    using System.Collections.Generic;
    using BaseBarcode;
    using CanSizes;
    using Formulation;
    using MVVM;

    public interface IMelbezaDatabaseConverterData
    {
        List<MelbezaDatabaseConverterDataItem> MelbezaDatabaseColors { get; set; }

        /// <summary>
        /// Can sizes appear as a list of names here and as a list of ICanSize objects next;
        /// DefaultCanSize is an int.
        /// </summary>
        IList<string> CanSizeList { get; set; }

        List<ICanSize> CanSizesList { get; set; }

        int DefaultCanSize { get; set; }

        List<string> ColorantList { get; set; }

        string FractionalDenominator { get; set; }

        bool PartialDenominator { get; set; }

        int CanSizeBitMask { get; set; }

        bool IsDelimitersSet { get; set; }

        float MinorUnit { get; set; }

        float SubMinorUnit { get; set; }

        float SubSubMinorUnit { get; set; }

        FormulaDisplaySettings DelimiterSettings { get; set; }

        SmartObservableCollection<CanNameVolume> CanNameVolumeList { get; set; }

        SmartObservableCollection<ColorantValue> ColorantValueList { get; set; }

        IList<string> CustomMessages { get; set; }

        IEnumerable<BaseBarcodeCsvData> BaseBarcodeCsvData { get; set; }

        IEnumerable<Cxf3FormulationInfo> IFSFiles { get; set; }

        /// <summary>
        /// Two flags choose whether colorant data and lookup formulas are included.
        /// </summary>
        bool IncludeColorantData { get; set; }

        bool IncludeFormulasForLookup { get; set; }
    }
}
