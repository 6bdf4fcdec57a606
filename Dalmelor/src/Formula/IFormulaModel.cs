/*
 * Backs the formula view for the selected formula, covering four title levels with Defined flags,
 * can size handling, cost, barcode and shot size. ISelectedFormula supplies the displayed formula,
 * its part numbers and its formula code on top of the available can sizes. GetAvailableCanSizes
 * lists the can sizes, DoesFormulaScaleToCanSize checks them and ScaleFormulaValuesForCansize
 * applies them. Custom sizes in gallons or liters extend the list, and ReloadFormulaValuesInView
 * passes the formula for the view to show.
 */
using System;
using ColorLibWrapper;
using InstrumentDrivers.Ci6x;
using InstrumentDrivers.Measurement;
using Dalmelor.Capsure;
using Dalmelor.Expert;
using Dalmelor.Formula;
using Dalmelor.Housekeeping.Dispenser;
using Dalmelor.Measurement;
using Dalmelor.Tinter;
using Dalmelor.Tinter.BaseBarcodeScan;
using SoldaTix;
using SoldaTix.CanSizes;
using SoldaTix.MVVM;
using SoldaTix.Paint;
using SoldaTix.Utility;
using GalsaRio;
using EvreRo.Formulation;

namespace Dalmelor.Formula
{
    /// <summary>
    /// Supplies a settings wrapper on request rather than a fixed instance.
    /// </summary>
    public delegate ISettingsWrapper GetSettings();

    /// <summary>
    /// The unit for custom can sizes, where Gallons is the default value, zero.
    /// </summary>
    public enum ECustomCanSizeUnit
    {
        Gallons,
        Liters
    }

    public interface IFormulaModel : ISelectedFormula
    {
        event GenericEventHandler SelectedColorChanged;
        IFormulaColorItem SelectedFormulaColorItem { get; }

        bool IsPrinterAvailable();

        string MinorTitle { get; }
        string SubMinorTitle { get; }
        string SubSubMinorTitle { get; }
        string MajorTitle { get; }

        bool MajorDefined { get; }
        bool MinorDefined { get; }
        bool SubMinorDefined { get; }
        bool SubSubMinorDefined { get; }

        bool HasPigments { get; }
        bool IsColumnViewMode { get; set; }

        bool IsFormulaAllowedToChangeCanSize { get; }

        string ShotSize { get; }

        event FormulaViewFormatChangedDelegate FormulaViewFormatChanged;

        SmartObservableCollection<string> GetAvailableCanSizes(bool getCustStr);

        void ScaleFormulaValuesForCansize(string value);
        bool DoesFormulaScaleToCanSize(string value);

        bool IsCorrection { get; }
        bool IsFinalFormula { get; }

        string DisplayedCanSize { get; set; }
        string CustomCanSizeString { get; }
        ECustomCanSizeUnit CustomCanSizeUnit { get; set; }

        bool FormulaHasBarcode { get; }
        string BaseBarcode { get; }

        bool IsCustomerFilesEnabled { get; }
        IFormulaColorItem SelectedFormulaForCurrentCanSize { get; }

        string FormulaCost { get; }

        event GenericEventWithArgumentHandler<IFormulaColorItem> ReloadFormulaValuesInView;

        bool AddCustomCanSize(CustomCanSizeVolume customCanSizeVolume);

        void ResetCanSizeList();

        void CleanUp();

        void VerifyAutoFormulaCode();

        bool HasBaseName { get; }
    }

    /// <summary>
    /// This is also the type of ICustomerFilesModel.SelectedFormula, so customer files reads the
    /// displayed formula and codes through it.
    /// </summary>
    public interface ISelectedFormula : IAvailableCanSizes
    {
        IFormulaColorItem DisplayedFormulaColorItem { get; }

        string PaintLinePartNumber { get; }
        string PartNumber { get; }
        string Version { get; }
        string ColorCollectionPartNumber { get; }
        string FormulaCode { get; set; }
    }

    /// <summary>
    /// Builds a base barcode scanner from the barcode text and a message shower.
    /// </summary>
    public delegate IBaseBarcodeScanner CreateBaseBarcodeScannerDelegate(string baseBarcode, IMessageShower messageShower);
    public delegate void FormulaViewFormatChangedDelegate();
}
