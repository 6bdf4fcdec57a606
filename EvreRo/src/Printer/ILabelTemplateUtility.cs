namespace EvreRo.Printer
{
    /// <summary>
    /// Interface exposing utility methods to work with label templates.
    /// </summary>
    public interface ILabelTemplateUtility
    {
        /// <summary>
        /// Gets a value indicating whether [the label templates custom label title] is shown.
        /// </summary>
        /// <param name="labelType">Type of label.</param>
        /// <returns>
        /// <c>true</c> if [the label templates custom label title] is shown; otherwise, <c>false</c>.
        /// </returns>
        bool IsCustomLabelVisible(ELabelTemplateType labelType);

        /// <summary>
        /// Gets the size of the label, based on the label printer template normally used.
        /// </summary>
        /// <param name="labelTemplateType">Type of the label template.</param>
        /// <returns>A textual description of the size normally associated with the label template.</returns>
        string GetLabelSize(ELabelTemplateType labelTemplateType);

        /// <summary>
        /// Gets the label format (EPL, ZPL, DPL, or ZPL IBM) for the given printer settings.
        /// </summary>
        /// <param name="printerSettings">The printer settings.</param>
        string GetLabelFormat(IPrinterSettings printerSettings);
    }
}
