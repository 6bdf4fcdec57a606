namespace EvreRo.Printer
{
    /// <summary>
    /// This interface is used to get and set the printer settings.
    /// </summary>
    public interface IPrinterSettings
    {
        /// <summary>
        /// The Default Printer.
        /// </summary>
        string Printer { get; set; }

        /// <summary>
        /// The Default Label.
        /// </summary>
        string LabelTemplateDescription { get; set; }

        /// <summary>
        /// Default Label Template type.
        /// </summary>
        ELabelTemplateType LabelTemplateType { get; set; }

        /// <summary>
        /// The Custom Label Title.
        /// </summary>
        string CustomLabelTitle { get; set; }

        /// <summary>
        /// Label Printer Language
        /// </summary>
        string LabelPrinterLanguage { get; }

        /// <summary>
        /// Reports whether label formats are held as strings.
        /// </summary>
        bool IsLabelFormatStrings();

        /// <summary>
        /// Per-dispenser settings addressed by index; enabled state and brand use the same index.
        /// </summary>
        bool GetDispenserEnabledAt(int index);
        string GetDispenserBrandAt(int index);
    }
}
