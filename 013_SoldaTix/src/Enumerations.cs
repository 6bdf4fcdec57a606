using System.ComponentModel;

namespace SoldaTix
{
	public enum EApplicationType
	{
		ColorDesignerPlus,
		MRDC
	}

	/// <summary>
	/// Descriptions hold the display text for each type.
	/// </summary>
	public enum EDatabaseType
	{
		[Description("Color Matching Database")] ColorMatchingDB,
		[Description("Formula Book")] FormulaBook,
		[Description("Fan Deck")] Fandeck,
		[Description("Screen Saver")] ScreenSaver,
		[Description("Logo")] Logo,
		[Description("Customer File")] CustomerFile,
		[Description("Configuration")] Configuration,
		[Description("Paint Line")] PaintLine,
		[Description("Unknown")] Unknown
	}

	public enum EUnitOfMeasurement
	{ Ounces, Milliliters }

	/// <summary>
	/// How a formula was produced.
	/// </summary>
	public enum EGeneratedFormulaType
	{
		Lookup,

		Formulation,

		Edited,

		Correction
	}
}
