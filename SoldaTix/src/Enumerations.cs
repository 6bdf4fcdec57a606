using System.ComponentModel;

namespace SoldaTix
{
	public enum EApplicationType
	{
		ColorDesignerPlus,
		MRDC,
		// The dispenser program, on the MELBEZA instance: SqlSchemaUpdater attaches its formula
		// books for each piece of work and detaches them afterwards, which the main program does not.
		MelbeZa,
		// The formula-book writer (not part of this source), which alone keeps a book's converter
		// data beside it as fb.json (DatabaseSyncItem).
		FormulaBookWriterWpf,

		// Other names the callers use for the same two programs: the main program (its SQL
		// instance, activation product and paint-line writer) and the database converter.
		WCP = ColorDesignerPlus,
		ESportsSystem = ColorDesignerPlus,
		MRCE = ColorDesignerPlus,
		PaintLine = ColorDesignerPlus,
		VALNEVIKPlus = ColorDesignerPlus,
		Wombat = ColorDesignerPlus,
		ColorPortal = ColorDesignerPlus,
		LDC = MRDC,
		Server = MRDC,
		WB = MRDC,
		WombatLab = MRDC,
		ColorPortalLab = MRDC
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
		[Description("Unknown")] Unknown,
		[Description("Colorgen Fan Deck")] ColorGenFandeck,

		// Other names the callers use for the same types.
		Paint = ColorMatchingDB,
		Drn = ColorMatchingDB,
		Standard = ColorMatchingDB,
		Enterprise = ColorMatchingDB,
		PaintDatabase = ColorMatchingDB,
		ColorMatchingDatabase = ColorMatchingDB,
		EFandeck = ColorMatchingDB,
		PigmentLine = ColorMatchingDB,
		Legacy = ColorMatchingDB,
		ColorLink = ColorMatchingDB,
		Interior = ColorMatchingDB,
		BasePaint = ColorMatchingDB,
		MeasuredColor = ColorMatchingDB,
		TestColors = ColorMatchingDB,
		None = ColorMatchingDB,
		Generic = ColorMatchingDB,
		NotApplicable = ColorMatchingDB,
		Formula = FormulaBook,
		Basic = FormulaBook,
		ColorFormulaBook = FormulaBook,
		FormulaBookDB = FormulaBook,
		eFormulaBook = FormulaBook,
		ColorDesigner = FormulaBook,
		FanDeck = Fandeck,
		Basic00 = Fandeck,
		ColorFandeck = Fandeck,
		FandeckDB = Fandeck,
		FandeckBook = Fandeck,
		FormulaFandeck = Fandeck,
		ColorCollection = FormulaBook,
		Wombat = Fandeck,
		WaterDB = Fandeck,
		Drarebex = Fandeck,
		DATABASE_TYPE_903 = PaintLine,
		ProductLineDatabase = PaintLine,
		SqlServerPaintLine = PaintLine,
		Development = PaintLine,
		Instrument = PaintLine,
		PaintLineMulti = PaintLine,
		Formulator = PaintLine,
		Formulabook = PaintLine,  // the paint-line helper's type in manual entry
		Formulate = PaintLine,
		BaseFandeck = PaintLine,
		Exterior = PaintLine,
		TintBase = PaintLine,
		Tint = PaintLine,
		Dispenser = PaintLine,
		Custom = CustomerFile,
		CustomerFiles = CustomerFile,
		CustomerFormula = CustomerFile,
		T2Database = CustomerFile,
		ColorFormulation = FormulaBook,
		LogoDatabase = Logo,
		ScreenSaverDatabase = ScreenSaver,
		Config = Configuration,
		// The kinds without formulas in one lookup switch, each a distinct type.
		CustomMatches = CustomerFile,
		ManualEntry = Unknown,
		Nearest5 = Configuration,
		FloatingLib = ScreenSaver,
		PccItems = Logo
	}

	public enum EUnitOfMeasurement
	{
		Ounces,
		Milliliters
	}

	/// <summary>
	/// How a formula was produced.
	/// </summary>
	public enum EGeneratedFormulaType
	{
		Lookup,

		Formulation,

		Edited,

		Correction,

		// Other names the callers use for the same kinds.
		ManualEntry = Edited,
		Manual = Edited,
		CustomFormula = Edited
	}
}
