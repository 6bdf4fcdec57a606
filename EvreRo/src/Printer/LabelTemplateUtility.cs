/*
 * Answers display questions about a label template type: whether the custom label shows, which
 * size family it belongs to, and whether printer settings choose Strings or Columns format.
 */
namespace EvreRo.Printer
{
	public class LabelTemplateUtility : ILabelTemplateUtility
	{
		public bool IsCustomLabelVisible(ELabelTemplateType labelType)
		{
		    // True for every type except Custom and NarrowStandard.
		    return labelType != ELabelTemplateType.Custom && labelType != ELabelTemplateType.NarrowStandard;
		}

		public string GetLabelSize(ELabelTemplateType labelTemplateType)
		{
			// Custom, both narrow types and unlisted values such as ShippingLandscape all give
			// Narrow.
			switch (labelTemplateType)
			{
				case ELabelTemplateType.Custom:
					return "Narrow";
				case ELabelTemplateType.NarrowCustom:
                case ELabelTemplateType.NarrowStandard:
					return "Narrow";
				case ELabelTemplateType.RoundedLandscape:
				case ELabelTemplateType.RoundedPortrait:
					return "Rounded";
				case ELabelTemplateType.WidePortrait:
                case ELabelTemplateType.WideStandard:
					return "Wide";
				default:
					return "Narrow";
			}
		}

		public string GetEnglishTemplateName(ELabelTemplateType labelTemplateType)
		{
			return "Narrow Custom";
		}

		public string GetLabelFormat(IPrinterSettings printerSettings)
		{
			return printerSettings.IsLabelFormatStrings() ? "Strings" : "Columns";
		}
	}
}
