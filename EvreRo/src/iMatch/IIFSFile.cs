using System.Collections.Generic;
using ColorLibWrapper.ColorSpace;
using SoldaTix;

namespace EvreRo.iMatch
{
    /// <summary>
    /// Advanced API to the IFS (iMatch) files.
    /// </summary>
    public interface IIFSFile
    {
        /// <summary>
        /// The full path location to the .ifs file containing this colorant information.
        /// </summary>
        string IfsFilename { get; }

        /// <summary>
        /// Gets the delimiters for a file.
        /// </summary>
        FormulaDisplaySettings GetDelimiters();

        /// <summary>
        /// Gets the canister sizes that are enabled.
        /// </summary>
        IList<string> GetEnabledCanSizes();

        /// <summary>
        /// Gets the canister sizes that are disabled.
        /// </summary>
        IList<string> GetDisabledCanSizes();

        /// <summary>
        /// Gets the name of the product the file was created for.
        /// </summary>
        string GetProductName();

        /// <summary>
        /// Gets the gloss.
        /// </summary>
        /// <returns>A double indicating the gloss of the file, or 0.0 if no gloss information was found.</returns>
        double GetFileGloss();

        /// <summary>
        /// Determines whether the specified colorant ID has colorant.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns>An indication as to whether the specified colorant is in this Delta File.</returns>
        bool HasColorantForID(string id);

        /// <summary>
        /// Gets the colorants for this file in colorant ID order.
        /// </summary>
        IList<IFSColorant> GetColorants();

        /// <summary>
        /// Gets the colorant for identifier.
        /// </summary>
        /// <param name="id">The id.</param>
        IFSColorant GetColorantForID(string id);

        /// <summary>
        /// Gets a value indicating whether [use standard display format].
        /// </summary>
        /// <returns>
        /// <c>true</c> if [use standard display format]; otherwise, <c>false</c>.
        /// </returns>
        bool UseStandardDisplayFormat();

        /// <summary>
        /// Gets the sorted resin ids by coverOrder in ascending order.
        /// </summary>
        /// <returns>The sorted resin IDs.</returns>
        IList<int> GetSortedResinIDs();

        /// <summary>
        /// Gets the unit of measurement.
        /// </summary>
        EUnitOfMeasurement UnitOfMeasurement { get; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="IIFSFile"/> is a full combinatorial file.
        /// </summary>
        /// <value>
        ///   <c>true</c> if full combinatorial; otherwise, <c>false</c>.
        /// </value>
        bool FullCombinatorial { get; }

        /// <summary>
        /// Gets the geometry for this file.
        /// </summary>
        EGeometry Geometry { get; }

        /// <summary>
        /// Gets the prefill amount required by this colorant system in reserved volume
        /// given the can size for resin of ID: 999.
        /// </summary>
        /// <returns></returns>
        double GetPrefillAmountFlOz(int resinID, string canSizeName);
    }
}
