/*
 * Builds an IFormulaColorItem for one customer formula ID by reading the customer-files database
 * through typed table adapters, using the connection string of a CustomerFilesDao that is held
 * only through a weak reference. GetFormula loads the formula view row and the colorant rows, then
 * copies color, gloss, options, base, can and pigment amounts into the item. Each pigment shares
 * one Delimiters object built from the formula's unit row. When the formula's MODE resolves to a
 * database type other than CustomerFormula, AddformulaFormulaInfo also reads the stored
 * reflectance curves per geometry, resolves base and can indices against the paint database, and
 * attaches a FormulaFormulationInfo. The dao must be kept alive elsewhere for GetFormula to
 * succeed.
 */
using ColorLibWrapper.ColorSpace;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows;
using SoldaTix;
using SoldaTix.CanSizes;
using SoldaTix.Formulation;
using SoldaTix.Paint;
using SoldaTix.ProductOptions;
using GalsaRio.CustomerFiles;
using EvreRo.Dao;
using EvreRo.Formulation;
using PigmentQuantity = SoldaTix.PigmentQuantity;

namespace GalsaRio.CustomerFiles
{
	using log4net;
	using System.Data;
	using System.Xml.Serialization;

	/// <summary>
	/// Builds a formula from a customer file
	/// </summary>
	internal class CustomerFileToFormulaItemCreator
	{
		/// <summary>
		/// We'll strongly reference the container, but not the provided dao so that we don't
		/// create a strong reference chain from the dao to the mother ship.
		/// </summary>
		private readonly WeakReference _customerFilesDaoReference;
		/// <summary>
		/// Looks up the paint database by the formula's part number, so that base and can indices
		/// can be resolved against it.
		/// </summary>
		private readonly IPaintLineFactory _paintLineFactory;
		/// <summary>
		/// Supplies the colorant file and the can sizes of a resolved paint database.
		/// </summary>
		private readonly IGalsaRio _galsaRio;
		/// <summary>
		/// Shared by all instances. It receives the missing-customer warning and the geometry 'All'
		/// info message.
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger(typeof(CustomerFileToFormulaItemCreator));

		/// <summary>
		/// ctor
		/// </summary>
		/// <param name="dao"></param>
		/// <param name="paintLineFactory"></param>
		/// <param name="galsaRio"></param>
		public CustomerFileToFormulaItemCreator(CustomerFilesDao dao, IPaintLineFactory paintLineFactory, IGalsaRio galsaRio)
		{
			_paintLineFactory = paintLineFactory;
			_galsaRio = galsaRio;
			// If the dao is collected because nothing else holds it, GetFormula throws
			// ApplicationException rather than this class keeping it alive.
			_customerFilesDaoReference = new WeakReference(dao);
		}

		/// <summary>
		/// Builds the four-level unit delimiters (major, minor, subminor, subsubminor) from the
		/// UNITS row named by the formula's UNITID. It also carries the formula's cached database
		/// part and version numbers.
		/// </summary>
		private static IDelimiters CreateDelimiters(string conStr, CustomerFiles.CustomerFormulaViewRow formulaRow)
		{
			// GetUnits returns null when no unit row matches, and the first property access below
			// would then throw NullReferenceException.
			var units = GetUnits(conStr, formulaRow.UNITID);

			var majorDelimiterUnit = new DelimiterUnit(units.MAJORTITLE, units.MAJORUNIT, units.MAJORPREFIX, units.MAJORSUFFIX);
			// Only the major unit is passed without a cast. The minor, subminor and subsubminor
			// unit columns are cast to float here.
			var minorDelimiterUnit = new DelimiterUnit(units.MINORTITLE, (float)units.MINORUNIT, units.MINORPREFIX, units.MINORSUFFIX);
			var subminorDelimiterUnit = new DelimiterUnit(units.SUBMINORTITLE, (float)units.SUBMINORUNIT, units.SUBMINORPREFIX, units.SUBMINORSUFFIX);
			var subSubMinorDelimiterUnit = new DelimiterUnit(units.SUBSUBMINORTITLE, (float)units.SUBSUBMINORUNIT, units.SUBSUBMINORPREFIX, units.SUBSUBMINORSUFFIX);

			//for backwards compatibility with 6.6 customer files: we now use columns 45 and 46 to cache the database part number and version number for the formula. As such, values of these columns take precedence when creating the delimiters for formulas, if those values exist.
			//otherwise, fall back to the legacy method of trying to deduce the development database and version from the delimiters.
			var databasePartNumber = formulaRow.IsDATABASEPARTNUMBERNull() ? null : formulaRow.DATABASEPARTNUMBER;
			// A null column becomes a null argument, which leaves Delimiters to work out the
			// database from the unit values themselves.
			var databaseVersionNumber = formulaRow.IsDATABASEVERSIONNUMBERNull() ? null : formulaRow.DATABASEVERSIONNUMBER;

			return new Delimiters(majorDelimiterUnit, minorDelimiterUnit, subminorDelimiterUnit, subSubMinorDelimiterUnit, "", units.TERMINATIONSTRING, databasePartNumber, databaseVersionNumber);
		}

		/// <summary>
		/// Having both Geometry045 and GeometrySphereIncluded counts as ambiguous and gives None, and so does an empty
		/// list. Otherwise GeometrySphereIncluded wins over Geometry045, and any other set falls back to the first
		/// geometry stored, which follows the order in which the types were seen.
		/// </summary>
		private static EGeometry DetermineNativeGeometry(ICollection<EGeometry> storedGeometries)
		{
			if (!storedGeometries.Any())
				return EGeometry.None;
			if (storedGeometries.Contains(EGeometry.Geometry045) && storedGeometries.Contains(EGeometry.GeometrySphereIncluded))
				return EGeometry.None;
			if (storedGeometries.Contains(EGeometry.GeometrySphereIncluded))
				return EGeometry.GeometrySphereIncluded;
			if (storedGeometries.Contains(EGeometry.Geometry045))
				return EGeometry.Geometry045;

			// Reached only when neither Geometry045 nor GeometrySphereIncluded is present. For
			// example, [GeometryDataColor, GeometrySphereColorgen] yields GeometryDataColor
			// because it was added first.
			return storedGeometries.First();
		}

		/// <summary>
		/// Maps the short Type code stored with reflectance rows to a geometry. For example, 2 maps
		/// to Geometry045 and 5 to GeometrySphereExcluded. Any code outside 0 to 6 throws, which
		/// aborts the whole GetFormula call.
		/// </summary>
		private static EGeometry GeometryFromDatabase(short index)
		{
			switch (index)
			{
				case 0:
					return EGeometry.None;
				case 1:
					return EGeometry.GeometrySphereIncluded;
				case 2:
					return EGeometry.Geometry045;
				case 3:
					return EGeometry.GeometrySphereColorgen;
				case 4:
					return EGeometry.GeometryDataColor;
				case 5:
					return EGeometry.GeometrySphereExcluded;
				case 6:
					return EGeometry.GeometrySphereColorgenExcluded;

				default:
					throw new ArgumentOutOfRangeException("index", "Index should be between 0 and 6");
			}
		}

		/// <summary>
		/// Returns the first gloss row stored for the color, or null when there is none. The caller
		/// then falls back to an empty gloss.
		/// </summary>
		private static CustomerFiles.GLOSSRow GetGloss(string conStr, Guid colorId)
		{
			using (var glossTableAdapter = new global::GalsaRio.CustomerFiles.CustomerFilesTableAdapters.GLOSSTableAdapter())
			{
				glossTableAdapter.Connection.ConnectionString = conStr;

				return glossTableAdapter.GetDataByColorID(colorId).FirstOrDefault();
			}
		}

		/// <summary>
		/// Returns the first units row with this ID, or null when none matches.
		/// </summary>
		private static CustomerFiles.UNITSRow GetUnits(string conStr, Guid id)
		{
			using (var unitsTableAdapter = new global::GalsaRio.CustomerFiles.CustomerFilesTableAdapters.UNITSTableAdapter())
			{
				unitsTableAdapter.Connection.ConnectionString = conStr;
				return unitsTableAdapter.GetDataByUnitID(id).FirstOrDefault();
			}
		}

		/// <summary>
		/// Makes sure the dataset holds a formula view row and returns the colorant rows of the
		/// formula. GetFormula reads CustomerFormulaView[0] afterwards, so the view must hold at
		/// least one row once this method returns.
		/// </summary>
		private static IEnumerable<CustomerFiles.COLORANTRow> LoadDatasetForFormulaId(string conStr, CustomerFiles customerFiles, Guid formulaID)
		{
			if (customerFiles == null)
			{
				customerFiles = new CustomerFiles();
			}

			//if there isn't any formula record, or if it's an auto formula, then we need to get the formula record
			if (customerFiles.CustomerFormulaView.Count == 0 || customerFiles.CustomerFormulaView[0].AUTOFORMULACODE)
			{
				using (var formulaTableAdapter = new global::GalsaRio.CustomerFiles.CustomerFilesTableAdapters.CustomerFormulaViewTableAdapter())
				{
					formulaTableAdapter.Connection.ConnectionString = conStr;
					customerFiles.EnforceConstraints = false; // WELP 2276 Attempt to relax detected constraints: dao is resetting EnforceConstraints for customer file type
					// The adapter's connection is opened only if it is closed, and the finally
					// block below closes it even when the fill throws.
					if (formulaTableAdapter.Connection.State == ConnectionState.Closed)
					{
						formulaTableAdapter.Connection.Open();
					}
					try
					{
						formulaTableAdapter.FillByFormulaId(customerFiles.CustomerFormulaView, formulaID);
					}
					finally
					{
						formulaTableAdapter.Connection.Close();
					}
				}
			}

			using (var pigmentQtyTA = new global::GalsaRio.CustomerFiles.CustomerFilesTableAdapters.COLORANTTableAdapter())
			{
				pigmentQtyTA.Connection.ConnectionString = conStr;
				// The colorant table comes straight from the database for this formula ID. It is
				// not added to the passed dataset, and the adapter is disposed once the table has
				// been returned.
				return pigmentQtyTA.GetDataByFormulaID(formulaID);
			}
		}

		/// <summary>
		/// Assembles the formula item for formulaID. A null dataset is replaced by a new one, which
		/// forces the formula row to be loaded from the database. Throws ApplicationException if
		/// the dao has been collected.
		/// </summary>
		public IFormulaColorItem GetFormula(Guid formulaID, CustomerFiles customerFiles)
		{
			var formulaColorItem = new FormulaColorItem();

			var dao = _customerFilesDaoReference.Target as CustomerFilesDao;

			if (dao == null)
			{
				throw new ApplicationException("The CustomerFilesDaoReference target is not of type 'CustomerFilesDao");
			}

			if (customerFiles == null)
			{
				customerFiles = new CustomerFiles();
			}

			var colorants = LoadDatasetForFormulaId(dao.ConnectionString, customerFiles, formulaID);

			// Starts from the first view row, then switches to the first row whose FORMULAID
			// matches. The first row is used when none matches.
			CustomerFiles.CustomerFormulaViewRow formulaRow = customerFiles.CustomerFormulaView[0];
			foreach (var form in customerFiles.CustomerFormulaView.Where(form => form.FORMULAID == formulaID))
			{
				formulaRow = form;
				break;
			}

			formulaColorItem.CanVolume = formulaRow.BASEAMT;

			var argbColor = Color.Empty;
			var colorSwatchVisision = Visibility.Hidden;
			// The color is used only when R, G and B are all non-null. Any negative channel, or an
			// exception from Color.FromArgb (for example a channel above 255), leaves Color.Empty.
			if (!formulaRow.IsRNull() && !formulaRow.IsBNull() && !formulaRow.IsGNull())
			{
				try
				{
					if (formulaRow.R < 0 || formulaRow.G < 0 || formulaRow.B < 0)
					{
						argbColor = Color.Empty;
					}
					else
					{
						argbColor = Color.FromArgb(formulaRow.R, formulaRow.G, formulaRow.B);
					}
				}
				catch (Exception)
				{
					argbColor = Color.Empty;
				}
				// The swatch is made visible whenever all three channels are non-null, even when
				// the color fell back to Color.Empty above.
				colorSwatchVisision = Visibility.Visible;
			}

			var glossRow = GetGloss(dao.ConnectionString, formulaRow.COLORID);
			GlossValue gloss;

			// A gloss needs both angle and value. A missing row or either null column gives an
			// empty gloss.
			if (glossRow != null && !glossRow.IsGlossAngleNull() && !glossRow.IsValueNull())
			{
				gloss = new GlossValue(glossRow.GlossAngle, glossRow.Value);
			}
			else
			{
				gloss = GlossValue.CreateEmptyGloss();
			}

			formulaColorItem.ColorCollectionItem = new ColorCollectionItem
			{
				ColorCollection = formulaRow.COLORSRC,
				Name = formulaRow.COLORNAME,
				Number = formulaRow.COLORNUMBER,
				PaintDatabase = formulaRow.SUPPLIER,
				PaintDatabasePartNumber = formulaRow.IsDATABASEPARTNUMBERNull() ? null : formulaRow.DATABASEPARTNUMBER,
				HexColor = ColorTranslator.ToHtml(argbColor),
				Base = formulaRow.BASE,
				Product = formulaRow.PRODLINE,
				CanSize = formulaRow.DEFAULTCAN,
				CanVolume = formulaRow.BASEAMT,
				Color = argbColor,
				ColorSwatchVisible = colorSwatchVisision,
				Gloss = gloss,
				SampleImage = formulaRow.SNAPSHOT,
			};
			formulaColorItem.FormulaCode = formulaRow.FORMULACODE;

			// Auto-formula-code rows carry no customer, so CUSTOMERID is read only for the others.
			// A failed read is logged as a warning and the ID is left unset.
			if (!formulaRow.AUTOFORMULACODE)
			{
				try
				{
					formulaColorItem.CustomerFileCustomerID = formulaRow.CUSTOMERID;
				}
				catch (Exception e)
				{
					Log.Warn("Customer record not found.", e);
				}
			}

			formulaColorItem.CustomerFileFormulaID = formulaRow.FORMULAID;
			formulaColorItem.Option1Title = "Option 1";
			formulaColorItem.Option2Title = "Option 2";
			formulaColorItem.Option3Title = "Option 3";
			formulaColorItem.Option4Title = "Option 4";

			// USETYPE is split on '/' into at most four option slots, and each non-empty SHEEN or
			// PRODLINE reserves one slot. For example, with SHEEN set and USETYPE "a/b/c/d/e", the
			// slot count is 3. Options 1 to 3 get a, b and c, option 3 is then rewritten as
			// "c/d/e", and SHEEN goes to option 4.
			if (!formulaRow.IsUSETYPENull())
			{
				var values = formulaRow.USETYPE.Split(new[] { '/' });
				var valCount = values.Length;
				var valSlotCount = 4;
				if (!formulaRow.IsSHEENNull() && !string.IsNullOrEmpty(formulaRow.SHEEN))
				{
					valSlotCount--;
				}
				if (!formulaRow.IsPRODLINENull() && !string.IsNullOrEmpty(formulaRow.PRODLINE))
				{
					valSlotCount--;
				}
				for (int i = 0; i < (valCount < valSlotCount ? valCount : valSlotCount); i++)
				{
					AddToNextAvailableOption(formulaColorItem, values[i]);
				}
				if (valCount > valSlotCount)
				{
					StringBuilder afterSlash = new StringBuilder();
					// Starts at the last slot's own segment, so the overflow text repeats that
					// segment followed by every later one, joined with '/'.
					for (int i = valSlotCount - 1; i < valCount; i++)
					{
						afterSlash.Append(values[i]);
						if (i < valCount - 1)
							afterSlash.Append("/");
					}
					if (valSlotCount == 4)
						formulaColorItem.Option4Value = afterSlash.ToString();
					else if (valSlotCount == 3)
						formulaColorItem.Option3Value = afterSlash.ToString();
					else
						formulaColorItem.Option2Value = afterSlash.ToString();
				}
			}
			// SHEEN and PRODLINE are added after the USETYPE segments so they take the slots
			// reserved for them above.
			if (!formulaRow.IsSHEENNull() &&
				 !string.IsNullOrEmpty(formulaRow.SHEEN))
			{
				AddToNextAvailableOption(formulaColorItem, formulaRow.SHEEN);

			}
			if (!formulaRow.IsPRODLINENull() &&
				 !string.IsNullOrEmpty(formulaRow.PRODLINE))
			{
				AddToNextAvailableOption(formulaColorItem, formulaRow.PRODLINE);
			}
			formulaColorItem.BaseIdentifierName = formulaRow.BASE;
			formulaColorItem.BaseDisplayName = formulaRow.BASE;
			// The identifier keeps BASE, while a non-empty ALTBASE replaces only the name shown
			// for display.
			if (!formulaRow.IsALTBASENull() && !string.IsNullOrEmpty(formulaRow.ALTBASE))
			{
				formulaColorItem.BaseDisplayName = formulaRow.ALTBASE;
			}
			formulaColorItem.CanSize = formulaRow.CANSIZE;
			formulaColorItem.DefaultCanSize = formulaRow.DEFAULTCAN;
			formulaColorItem.CanVolume = formulaRow.BASEAMT;
			if (!formulaRow.IsBARCODENull())
				formulaColorItem.BaseBarcode = formulaRow.BARCODE;

			formulaColorItem.PigmentQuantityList = new ObservableCollection<IPigmentQuantity>();
			var rowDelimiters = CreateDelimiters(dao.ConnectionString, formulaRow);
			formulaColorItem.Delimiters = rowDelimiters;

			// Each colorant becomes a PigmentQuantity that shares the formula's delimiters. ARGB
			// stays null when R is null, becomes the HTML form of Color.Empty when any channel is
			// negative, and otherwise holds the HTML color.
			foreach (var colorant in colorants)
			{
				var hasColor = !colorant.IsRNull() &&
								   colorant.R >= 0 && colorant.G >= 0 &&
								   colorant.B >= 0;

				var pigmentQtyData = new PigmentQuantity
				{
					Delimiters = rowDelimiters,
					PigmentName = colorant.PIGMENTID,
					MajorAmount = colorant.MAJOR,
					MinorAmount = colorant.MINOR,
					SubMinorAmount = colorant.SUBMINOR,
					SubSubMinorAmount = colorant.SUBSUBMINOR,
					IsColorSquareVisible = hasColor,
					ARGB = colorant.IsRNull()
						? null
						: colorant.R < 0 || colorant.G < 0 || colorant.B < 0
							? ColorTranslator.ToHtml(Color.Empty)
							: ColorTranslator.ToHtml(Color.FromArgb(colorant.R, colorant.G, colorant.B))
				};
				//calculate the amount based upon the major, minor, subminor and subsubminor values
				pigmentQtyData.Amount = pigmentQtyData.CalculateVolumeFromParts();
				formulaColorItem.PigmentQuantityList.Add(pigmentQtyData);
			}

			// Enum.TryParse ignores case, so any spelling of an EDatabaseType name is accepted.
			// The exact-case "ColorMatch" and "Measure" checks run only when parsing fails, and
			// both map to Development.
			EDatabaseType databaseType;

			//first, try parsing the databasetype value from the mode attribute
			if (Enum.TryParse(formulaRow.MODE, true, out databaseType))
			{
				formulaColorItem.ColorCollectionItem.ColorCollectionDatabaseType = databaseType;
			}
			else if (formulaRow.MODE.Equals("ColorMatch")) //backwards compatibility - 6.6 and earlier used 'Colormatch'
			{
				databaseType = formulaColorItem.ColorCollectionItem.ColorCollectionDatabaseType = EDatabaseType.Development;
			}
			else if (formulaRow.MODE.Equals("Measure"))
			{
				databaseType = formulaColorItem.ColorCollectionItem.ColorCollectionDatabaseType = EDatabaseType.Development;
			}
			else //if that fails, then it's 'CustomerFormula', so that is the unknown database type
			{
				databaseType = EDatabaseType.CustomerFormula;
			}

			//When the database type is not a CustomerFormula, we need to create a formula formulation info so that we can return the pca and the base
			if (databaseType != EDatabaseType.CustomerFormula)
			{
				// Only non-CustomerFormula modes get reflectances, base and can info. A null
				// COLORANTFILE is passed on as an empty string.
				AddformulaFormulaInfo(dao.ConnectionString, formulaRow.IsCOLORANTFILENull() ? "" : formulaRow.COLORANTFILE, customerFiles, formulaColorItem, formulaRow);
			}

			//add the base 803 if we have the values
			if (!formulaRow.IsBASE803IDNull())
			{
				// When a BASE803ID is stored, this replaces the plain base on the formulation info
				// with a Base803 built from the row's calibration, colorant and fill-percentage
				// columns.
				formulaColorItem.FormulaFormulationInfo.Base = new Base803(
					formulaRow.BASE,
					formulaRow.BASE,
					1,//We don't the base's index, so say 1 (as in the first
					formulaRow.CALSETID,
					formulaRow.WHILECOLORANTID,
					formulaRow.TOPOFFCOLORANTID,
					formulaRow.OVERFILLPERCENT,
					formulaRow.PREFILLPERCENT);
			}

			return formulaColorItem;
		}

		/// <summary>
		/// Reads every reflectance row for the formula's color into the dataset and groups the rows
		/// by geometry type into up to five curves. It then resolves base and can indices in the
		/// paint database and stores a FormulaFormulationInfo on the item.
		/// </summary>
		private void AddformulaFormulaInfo(string conStr, string colorantFile, CustomerFiles customerFiles, IFormulaColorItem formulaColorItem, CustomerFiles.CustomerFormulaViewRow formulaRow)
		{
			//determine the reflectance values
			using (var reflectancesTableAdapter = new global::GalsaRio.CustomerFiles.CustomerFilesTableAdapters.REFLECTANCESTableAdapter())
			{
				reflectancesTableAdapter.Connection.ConnectionString = conStr;
				reflectancesTableAdapter.FillByColorID(customerFiles.REFLECTANCES, formulaRow.COLORID);
			}
			// The stored illuminant number is cast directly to EMelbezaIlluminant, with no range
			// check.
			var illuminant = (EMelbezaIlluminant)formulaRow.ILLUMINANT;
			double[] reflectanceM45Values = null;
			double[] reflectanceD65Values = null;
			double[] reflectanceM45SValues = null;
			double[] reflectanceA10Values = null;
			double[] reflectanceM45CSDValues = null;
			string[] reflectanceM45Wavelengths = null;
			string[] reflectanceD65Wavelengths = null;
			string[] reflectanceM45SWavelengths = null;
			string[] reflectanceA10Wavelengths = null;
			string[] reflectanceM45CSDWavelengths = null;
			// Snapshots the REFLECTANCES table as it stands after the fill. Every row present
			// there, not only the rows of this color, takes part in the grouping below.
			var reflectanceRows = customerFiles.REFLECTANCES.Rows.Cast<CustomerFiles.REFLECTANCESRow>().ToList();
			var reflectanceGeometries = reflectanceRows.Select(row => row.Type).Distinct();
			var storedGeometries = new List<EGeometry>();

			foreach (short reflType in reflectanceGeometries)
			{
				double[] reflectances = new double[16];
				string[] reflectanceWavelengths = new string[16];

				//get the reflectance values for this geometry and sort them by wavelength
				var reflectanceValues = reflectanceRows.Where(refl => refl.Type == reflType).OrderBy(refl => refl.Wavelength).ToList();
				//There are 16 reflectance values (400-700), we'll take all 16
				if (reflectanceValues.Count == 16)
				{
					// A 16-point curve is labelled at 20 nm steps. Index 0 becomes "R400", index 1
					// "R420", and index 15 "R700".
					for (int i = 0; i < 16; i++)
					{
						reflectances[i] = reflectanceValues[i].Value;
						reflectanceWavelengths[i] = "R" + (400 + (i * 20));
					}
				}
				//The other option is that the data was imported and has 31
				else if (reflectanceValues.Count == 31)
				{
					reflectances = new double[31];
					reflectanceWavelengths = new string[31];
					// A 31-point curve is labelled at 10 nm steps, from "R400" through "R410" up
					// to "R700" at index 30.
					for (int i = 0; i < 31; i++)
					{
						reflectances[i] = reflectanceValues[i].Value;
						reflectanceWavelengths[i] = "R" + (400 + (i * 10));
					}
				}
				else
				{
					// Any other count for a single geometry, including a partial curve, fails the
					// whole formula load.
					throw new ApplicationException("Expected 16 or 31 reflectance values, actual: " + reflectanceValues.Count);
				}

				var geometry = GeometryFromDatabase(reflType);

				// Records geometries in the order they were first seen, which decides
				// DetermineNativeGeometry's fallback to the first entry.
				storedGeometries.Add(geometry);

				switch (geometry)
				{
					case EGeometry.GeometrySphereIncluded:
						reflectanceD65Values = reflectances;
						reflectanceD65Wavelengths = reflectanceWavelengths;
						break;
					case EGeometry.Geometry045:
						reflectanceM45Values = reflectances;
						reflectanceM45Wavelengths = reflectanceWavelengths;
						break;
					case EGeometry.GeometrySphereExcluded:
						reflectanceM45SValues = reflectances;
						reflectanceM45SWavelengths = reflectanceWavelengths;
						break;
					case EGeometry.GeometrySphereColorgen:
						reflectanceA10Values = reflectances;
						reflectanceA10Wavelengths = reflectanceWavelengths;
						break;
					case EGeometry.GeometrySphereColorgenExcluded:
						reflectanceM45CSDValues = reflectances;
						reflectanceM45CSDWavelengths = reflectanceWavelengths;
						break;
					case EGeometry.GeometryDataColor:
					{
						// A DataColor curve fills the sphere-included slot only if that slot is
						// still empty. A GeometrySphereIncluded curve seen later still overwrites
						// it.
						reflectanceD65Values = reflectanceD65Values ?? reflectances;
						reflectanceD65Wavelengths = reflectanceD65Wavelengths ?? reflectanceWavelengths;
					}
						break;
					case EGeometry.None:
					{
						// Type 0 ('All') is logged with the customer name, color and reflectance
						// values. Its curve then fills whichever of the 0/45, sphere-included and
						// sphere-excluded slots are still empty.
						string reflString = reflectances.Aggregate("", (current, refl) => current + refl + " ");
						string customerName =
							string.Format("{0} {1}",
								(string.IsNullOrEmpty(formulaRow.LASTNAME) ? "" : formulaRow.LASTNAME),
								(string.IsNullOrEmpty(formulaRow.FIRSTNAME) ? "" : ",") + formulaRow.FIRSTNAME);
						string colorDesc = string.IsNullOrEmpty(formulaRow.COLORDESC) ? "" : string.Format(" ({0})", formulaRow.COLORDESC);
						string logMsg =
							"Geometry set to type 'All' for customer [{0}] formula. " +
							"Color: [{1}{2}] - Reflectances: [{3}]";
						Log.Info(string.Format(logMsg, customerName, formulaRow.COLORNAME, colorDesc, reflString));

						//create defaults
						reflectanceD65Values = reflectanceD65Values ?? reflectances;
						reflectanceD65Wavelengths = reflectanceD65Wavelengths ?? reflectanceWavelengths;
						reflectanceM45Values = reflectanceM45Values ?? reflectances;
						reflectanceM45Wavelengths = reflectanceM45Wavelengths ?? reflectanceWavelengths;
						reflectanceM45SValues = reflectanceM45SValues ?? reflectances;
						reflectanceM45SWavelengths = reflectanceM45SWavelengths ?? reflectanceWavelengths;
					}
						break;
				}
			}

			// The native geometry is chosen from the list of stored types, not from the slots that
			// ended up filled.
			EGeometry nativeGeometry = DetermineNativeGeometry(storedGeometries);

			var reflectanceSet =
				new ReflectanceSet(
				reflectanceM45Values,
				reflectanceD65Values,
				reflectanceM45SValues,
				reflectanceA10Values,
				reflectanceM45CSDValues,
				nativeGeometry)
				{
					Wavelengths045 = reflectanceM45Wavelengths,
					WavelengthsAlraLioSphereInc = reflectanceD65Wavelengths,
					WavelengthsAlraLioSphereExc = reflectanceM45SWavelengths,
					WavelengthsColorgenSphereInc = reflectanceA10Wavelengths,
					WavelengthsColorgenSphereExc = reflectanceM45CSDWavelengths
				};

			//determine the base index and the canindex
			int baseindex = 0;
			int canindex = 0;
			// Both indices stay 0 unless the database is found, is Development or Enterprise, and
			// has a can size named like the formula's CANSIZE.
			var db = _paintLineFactory.FindDatabaseForID(formulaRow.DATABASEPARTNUMBER);
			if (db != null)
			{
				if (db.Type == EDatabaseType.Development || db.Type == EDatabaseType.Enterprise)
				{
					string colorant = _galsaRio.GetColorantFileFor(db, formulaRow.PRODLINE);
					var canSize = _galsaRio.GetCanSizesFor(db).FirstOrDefault(can => can.Name == formulaRow.CANSIZE);
					if (canSize != null)
					{
						// The base index is 1-based. If the loaded base names are [W, M, D] and
						// BASE is "M", IndexOf gives 1 and baseindex becomes 2. A name that is not
						// in the list gives -1 + 1 = 0.
						var bases = BaseTblParser.LoadNABaseNames(db.Path, colorant, canSize.Number);

						//We are going to replace the base name with the base number here. This was
						//being used by colorapi.dll. This probably isn't needed anymore, but left
						//it for safety sake.
						baseindex = bases.IndexOf(formulaRow.BASE) + 1;
						canindex = canSize.Number;
					}
				}
			}

			// BASE serves as both the identifier and the display name of the paint base.
			var paintBase = new SoldaTix.Paint.Base(formulaRow.BASE, formulaRow.BASE, baseindex);
			var formulaCanSize = new CanSize(formulaRow.CANSIZE, formulaRow.CANSIZE, formulaRow.BASEAMT, canindex);
			// Replaces any formulation info already on the item. GetFormula may then swap in a
			// Base803 on this object.
			formulaColorItem.FormulaFormulationInfo = new FormulaFormulationInfo(colorantFile, paintBase, illuminant, formulaCanSize, reflectanceSet);
		}

		/// <summary>
		/// Puts a non-empty value into the first empty slot among options 1 to 3. Null or empty
		/// values are ignored, so they never take a slot.
		/// </summary>
		private void AddToNextAvailableOption(FormulaColorItem formulaColorItem, string value)
		{
			if (string.IsNullOrEmpty(value))
				return;
			if (string.IsNullOrEmpty(formulaColorItem.Option1Value))
			{
				formulaColorItem.Option1Value = value;
				return;
			}

			if (string.IsNullOrEmpty(formulaColorItem.Option2Value))
			{
				formulaColorItem.Option2Value = value;
				return;
			}

			if (string.IsNullOrEmpty(formulaColorItem.Option3Value))
			{
				formulaColorItem.Option3Value = value;
				return;
			}
			// Option 4 takes the value without any check, so a fifth value overwrites whatever
			// option 4 already held.
			formulaColorItem.Option4Value = value;
		}
	}
}
