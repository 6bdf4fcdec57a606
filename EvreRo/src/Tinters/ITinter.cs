using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SoldaTix.Paint;

namespace EvreRo.Tinters
{
    /// <summary>
    /// Tinter Interface
    /// </summary>
    public interface ITinter
    {
        /// <summary>
        /// Gets the tinter names the TinterList knows about.
        /// </summary>
        List<string> TinterNames { get; }

        /// <summary>
        /// Gets the Protocols (DispenserProtocol.dat comInterface)
        /// </summary>
        ReadOnlyCollection<string> Protocols { get; }

        /// <summary>
        /// Gets the protocols for the brand.
        /// </summary>
        /// <param name="brandName">Name of the brand.</param>
        /// <returns></returns>
        ReadOnlyCollection<string> GetProtocolsForBrand(string brandName);

        /// <summary>
        /// Does teh protocall exist for the loaded tinter driver.
        /// </summary>
        /// <param name="protocall">The protocall.</param>
        /// <returns></returns>
        bool DoesProtocallExist(string protocall);

        /// <summary>
        /// Does a neoDispense2 FileName and FilePath exist for the given brand and com interface?
        /// </summary>
        bool HasFileInformation(string brand, string dispenserProtocol);

        /// <summary>
        /// Performs the tint.
        /// </summary>
        int Tint(string protocall);

        /// <summary>
        /// Brings the dispenser software for the brand and protocol to the front.
        /// </summary>
        void BringDispenserSoftwareToTop(string brand, String protocol)
;
        /// <summary>
        /// Write-only values passed to the tinter driver before Tint is called; they cannot be read
        /// back.
        /// </summary>
        string FileName { set; }

        string FilePath { set; }

        string DatabasePath { set; }

        string Path { set; }

        string TransactionId { set; }

        string CustomerFirstName { set; }

        string CustomerLastName { set; }

        string ColorTrackerMode { set; }

        string FormulaName { set; }

        string FormulaNumber { set; }

        string RGB { set; }

        string BaseName { set; }

        string PaintSource { set; }

        string BarCode { set; }

        /// <summary>
        /// Three product slots, numbered from zero.
        /// </summary>
        string Product0 { set; }

        string Product1 { set; }

        string Product2 { set; }

        string CanCount { set; }

        string CanSize { set; }

        string CanVolume { set; }

        string DE { set; }

        string Port { set; }

        string BaseID { set; }

        string ProductLine { set; }

        string FormulaCode { set; }

        /// <summary>
        /// Unit labels for the four amount levels; per-colorant amounts use SetMajorUnit through
        /// SetSubSubMinorUnit.
        /// </summary>
        string ConfigMajor { set; }

        string ConfigMinor { set; }

        string ConfigSubMinor { set; }

        string ConfigSubSubMinor { set; }

        string MajorTitle { set; }

        string ColorSource { set; }

        string DisplayDataMode { set; }

        /// <summary>
        /// Brands known to the loaded tinter driver.
        /// </summary>
        List<string> Brands { get; }

        /// <summary>
        /// Colorant name and amount are set per index; use the same index for one colorant's name
        /// and amount.
        /// </summary>
        void SetColorantName(string colorantName, int atIndex);

        void SetColorantOzAmount(string amount, int atIndex);

        /// <summary>
        /// Gets the protocol name for.
        /// </summary>
        /// <param name="brand">The brand.</param>
        /// <param name="protocolName">Name of the protocol.</param>
        string GetProtocolNameFor(string brand, string protocolName);

        /// <summary>
        /// Sets the amount at one unit level for the colorant at index i; the four levels together
        /// give the quantity.
        /// </summary>
        void SetMajorUnit(string majorAmount, int i);

        void SetMinorUnit(string minorAmount, int i);

        void SetSubMinorUnit(string subMinorAmount, int i);

        void SetSubSubMinorUnit(string subSubMinorAmount, int i);

        /// <summary>
        /// Passes the gData identifier to the driver.
        /// </summary>
        void SetGDataID(string gDataID);

        /// <summary>
        /// Sets the tinter number.
        /// </summary>
        /// <returns>The tinter number or 0 if it is a wire-ed port number.</returns>
        string TinterNumber { set; }

        #region Clariant (optional.)
        /// <summary>
        /// Dispenses clariant.
        /// </summary>
        /// <returns>If the driver doesn't support clariant, it returns true, otherwise the result of the Mix_Clariant method is returned.</returns>
        bool MixClariant();

        /// <summary>
        /// Purges the clariant.
        /// </summary>
        /// <returns>If the driver doesn't support clariant, it returns true, otherwise the result of the Purge_Clariant method is returned.</returns>
        bool PurgeClariant();
        #endregion

        /// <summary>
        /// Gets the maximum number pigments.
        /// </summary>
        /// <value>
        /// The maximum number pigments.
        /// </value>
        int MaxNumberPigments { get; }

        /// <summary>
        /// Passes an override flag for Corob units to the driver.
        /// </summary>
        void SetOverrideCorobUnits(bool value);

        /// <summary>
        /// Sets a value indicating whether to dispense by weight or by volume.
        /// </summary>
        /// <param name="value">
        /// if set to <c>true</c> [dispense in weight units].
        /// </param>
        void SetDispenseByWeight(bool value);

        /// <summary>
        /// Sets the colorant gram amount.
        /// </summary>
        /// <param name="amount">The amount.</param>
        /// <param name="atIndex">At index.</param>
        void SetColorantGramAmount(string amount, int atIndex);
    }
}
