using System.Collections.Generic;
using SoldaTix;
using SoldaTix.CanSizes;
using SoldaTix.Formulation;
using SoldaTix.Paint;

namespace EvreRo.iMatch
{
    /// <summary>
    /// Parses an IFS file.
    /// </summary>
    public interface IIFSParser
    {
        /// <summary>
        /// Parses the .ifs (iMatch) files into a useable form.
        /// </summary>
        /// <param name="ifsFiles">The .ifs files.</param>
        /// <exception cref="System.IO.FileNotFoundException">The .IFS file could be found for the given brand.</exception>
        List<IIFSFile> ParseIFSFiles(IEnumerable<Cxf3FormulationInfo> ifsFiles);

        /// <summary>
        /// Gets the colorants from the colorant file.
        /// </summary>
        /// <param name="colorantFileName">Name of the colorant file.</param>
        /// <param name="selectedBase">The selected base.</param>
        /// <param name="canSize">Size of the can.</param>
        /// <returns>
        /// Returns a Base903 (Which actually contains colorant information.)
        /// </returns>
        Base903 ParseBaseInfo(string colorantFileName, IBase selectedBase, ICanSize canSize);

        /// <summary>
        /// Gets the name of the colorant for the ID.
        /// </summary>
        /// <param name="colorantFileName">The name of the file.</param>
        /// <param name="id">The resin ID.</param>
        /// <returns>Human readable resin name for the database ID.</returns>
        string GetNameForColorantId(string colorantFileName, int id);

        /// <summary>
        /// Returns a list of bases sorted in cover sortOrder order.
        /// </summary>
        /// <param name="colorantFileName">Name of the colorant file.</param>
        /// <returns>List of bases sorted in cover sortOrder order.</returns>
        IEnumerable<string> GetSortedBaseNames(string colorantFileName);

        /// <summary>
        /// Gets the database ID for the colorant with the given name
        /// </summary>
        /// <param name="pathToColorantFile">The path to colorant file.</param>
        /// <param name="colorantName">Name of the colorant.</param>
        /// <returns>An integer indicating the database ID of the given colorant, or 0 if not found.</returns>
        int GetColorantIdForColorantName(string pathToColorantFile, string colorantName);

        /// <summary>
        /// Gets the opacity control.
        /// </summary>
        /// <param name="colorantFilename">The colorant filename.</param>
        /// <returns>An integer indicating the machine specific opacity control.</returns>
        int GetOpacityControl(string colorantFilename);

        /// <summary>
        /// Gets the opacity contrast ratio.
        /// </summary>
        /// <param name="colorantFilename">The colorant filename.</param>
        /// <returns>A double indicating the opacity contrast ratio.</returns>
        double GetOpacityContrastRatio(string colorantFilename);
    }
}
