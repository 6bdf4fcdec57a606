/*
 * Writes one formula into the customer-files database as a set of linked rows in a typed DataSet,
 * saving each table through its own table adapter as soon as its rows are built. Add runs the
 * steps in a fixed order: color with reflectances, units, product info with its can size, formula,
 * 803 base, colorants, gloss, then available can sizes. Later steps take their foreign keys from
 * the first row of tables filled earlier (COLOR[0], UNITS.Rows[0], PRODUCTINFO[0], FORMULA[0]), so
 * reordering the steps breaks the links. Available can sizes come from the supplied list for a new
 * formula, or are copied through the DAO from the existing formula when CustomerFileFormulaID is
 * set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ColorLibWrapper.ColorSpace;
using log4net;
using SoldaTix;
using SoldaTix.BaseBarcode;
using SoldaTix.CanSizes;
using SoldaTix.Paint;
using SoldaTix.ProductOptions;
using SoldaTix.Utility;
using GalsaRio.CustomerFiles.CustomerFilesTableAdapters;
using GalsaRio.Properties;
using ColorCollectionItem = SoldaTix.ColorCollectionItem;

namespace GalsaRio.CustomerFiles
{
    /// <summary>
    /// Every table adapter is created, opened and disposed inside the step that uses it, so no
    /// connection stays open between steps or between calls.
    /// </summary>
    internal class FormulaAdder : IDisposable
    {
        /// <summary>
        /// Only stores its arguments. optionCats may be null and is swapped for an empty list
        /// later. availableCanSizes may be null, which skips the new-formula can sizes.
        /// baseBarcodeReader may be null, which leaves those rows without a barcode.
        /// </summary>
        public FormulaAdder(string connectionString,
                            IFormulaColorItem formulaColorItem,
                            IAvailableCanSizes availableCanSizes,
                            Guid customerID,
                            bool autoFormula,
                            string databasePartNumber,
                            string databaseVersion,
                            SoldaTix.BaseBarcode.IBaseBarcodeReader baseBarcodeReader,
                            List<Category> optionCats,
                            ICustomerFilesDao customerFilesDao)
        {
            _connectionString = connectionString;
            _formulaColorItem = formulaColorItem;
            _availableCanSizes = availableCanSizes;
            _customerID = customerID;
            _autoFormula = autoFormula;

            _databasePartNumber = databasePartNumber;
            _databaseVersion = databaseVersion;
            _baseBarcodeReader = baseBarcodeReader;
            _customerFilesDao = customerFilesDao;
            _optionCats = optionCats;
        }

        /// <summary>
        /// Shared by every step. Rows built by one step are read back by index 0 in later steps, so
        /// it should hold only the rows of a single Add.
        /// </summary>
        private readonly CustomerFiles _customerFiles = new CustomerFiles();
        /// <summary>
        /// The constructor always overwrites this. When true, AddFormulaRow gives the formula a
        /// timestamp code, unless the DAO branch there replaces it.
        /// </summary>
        private readonly bool _autoFormula = false;

        /// <summary>
        /// The order is required. Units and color must exist before product info, product info and
        /// color before the formula, and the formula before the 803 base and the colorants. Each
        /// step saves its own table before the next one starts.
        /// </summary>
        public void Add()
        {
            AddNewColorRow();
            AddUnitsRow();
            AddProductInfoRow();
            AddFormulaRow();
            Add803BaseRow();

            AddColorants();
            AddGloss();
            // Guid.Empty marks a formula that does not yet exist in customer files. Any other ID
            // means the can sizes are copied from that stored formula.
            if (_formulaColorItem.CustomerFileFormulaID == Guid.Empty)
            {
                AddAvailableCanSizesForNewFormula();
            }
            else
            {
                AddAvailableCanSizesForNewExistingFormula();
            }
        }

        /// <summary>
        /// Runs only when the item's base is a Base803. Any null link in the chain returns without
        /// adding or saving a row. The new row is keyed to FORMULA[0], so this must follow
        /// AddFormulaRow.
        /// </summary>
        private void Add803BaseRow()
        {
            if (_formulaColorItem == null)
                return;
            if (_formulaColorItem.FormulaFormulationInfo == null)
                return;
            if (_formulaColorItem.FormulaFormulationInfo.Base == null)
                return;
            var base803 = _formulaColorItem.FormulaFormulationInfo.Base as Base803;
            if (base803 == null)
                return;
            var b = _customerFiles.BASE803.NewBASE803Row();
            b.FORMULAID = _customerFiles.FORMULA[0].FORMULAID;
            b.BASE803ID = Guid.NewGuid();
            b.CALSETID = base803.CalsetID;
            b.PREFILLPERCENT = base803.PrefillPct;
            b.OVERFILLPERCENT = base803.CanOverfillPct;
            b.WHILECOLORANTID = base803.WhiteColorantID;
            b.TOPOFFCOLORANTID = base803.TopoffColorantID;
            _customerFiles.BASE803.AddBASE803Row(b);

            // Each adapter gets the connection string before opening. The typed adapter sends only
            // the pending changes of its own table from the whole DataSet.
            using (var a = new BASE803TableAdapter())
            {
                a.Connection.ConnectionString = _connectionString;
                a.Connection.Open();
                a.Update(_customerFiles);
                a.Connection.Close();
            }
        }

        /// <summary>
        /// Returns the formula row created by Add, not a bare ID. Reading it before Add has built
        /// the formula indexes an empty table.
        /// </summary>
        public CustomerFiles.FORMULARow NewFormulaID => _customerFiles.FORMULA[0];

        /// <summary>
        /// A null can-size source returns before anything is added, and the save is skipped too.
        /// Each size becomes one row tied to PRODUCTINFO[0], holding its name and volume.
        /// </summary>
        private void AddAvailableCanSizesForNewFormula()
        {
            if (_availableCanSizes == null)
                return;

            foreach (SoldaTix.CanSizes.CanSize canSize in _availableCanSizes.AvailableCanSizes)
            {
                var row = _customerFiles.AVAILABLECANSIZES.NewAVAILABLECANSIZESRow();
                row.AVAILABLECANSIZEID = Guid.NewGuid();
                row.PRODUCTID = _customerFiles.PRODUCTINFO[0].PRODUCTID;
                row.CANSIZE = canSize.Name;
                row.BASEAMT = canSize.Volume;

                if (_baseBarcodeReader != null)
                {
                    // The barcode is looked up from the four option values, in order, together
                    // with the base identifier name and the can's number.
                    row.BARCODE = _baseBarcodeReader.GetBarcodeFor(GetDisplayedProductSelections(),
                                                                   _formulaColorItem.BaseIdentifierName,
                                                                   canSize.Number, false);
                }
                _customerFiles.AVAILABLECANSIZES.AddAVAILABLECANSIZESRow(row);
            }

            SaveChangesToAvailableCanSizes();
        }

        /// <summary>
        /// Copies name, volume and base barcode from each can size stored for the existing formula.
        /// Each copy gets a fresh ID and the new PRODUCTINFO key.
        /// </summary>
        private void AddAvailableCanSizesForNewExistingFormula()
        {
            foreach (ICanSize canSize in _customerFilesDao.GetCansizesForFormula(_formulaColorItem.CustomerFileFormulaID))
            {
                var row = _customerFiles.AVAILABLECANSIZES.NewAVAILABLECANSIZESRow();
                row.AVAILABLECANSIZEID = Guid.NewGuid();
                row.PRODUCTID = _customerFiles.PRODUCTINFO[0].PRODUCTID;
                row.CANSIZE = canSize.Name;
                row.BASEAMT = canSize.Volume;

                // An empty or null stored barcode leaves BARCODE unassigned instead of writing an
                // empty string.
                if (!string.IsNullOrEmpty(canSize.BaseBarCode))
                {
                    row.BARCODE = canSize.BaseBarCode;
                }

                _customerFiles.AVAILABLECANSIZES.AddAVAILABLECANSIZESRow(row);
            }

            SaveChangesToAvailableCanSizes();
        }

        /// <summary>
        /// Shared by both can-size paths, so both save in the same way after their rows are added.
        /// </summary>
        private void SaveChangesToAvailableCanSizes()
        {
            using (var ta = new AVAILABLECANSIZESTableAdapter())
            {
                ta.Connection.ConnectionString = _connectionString;
                ta.Connection.Open();
                ta.Update(_customerFiles);
                ta.Connection.Close();
            }
        }


        /// <summary>
        /// Always returns four entries in option order. Null or empty values are kept, so each
        /// position still matches its category.
        /// </summary>
        private IList<string> GetDisplayedProductSelections()
        {
            return new List<string>
                       {
                           _formulaColorItem.Option1Value,
                           _formulaColorItem.Option2Value,
                           _formulaColorItem.Option3Value,
                           _formulaColorItem.Option4Value
                       };
        }

        /// <summary>
        /// Adds one COLORANT row per pigment quantity, each tied to FORMULA[0], then saves them all
        /// in one adapter update.
        /// </summary>
        private void AddColorants()
        {
            foreach (IPigmentQuantity pigQuantity in _formulaColorItem.PigmentQuantityList)
            {
                var row = _customerFiles.COLORANT.NewCOLORANTRow();
                row.FORMULAID = _customerFiles.FORMULA[0].FORMULAID;
                
                //Need to make sure we dont insert colorants that are longer than the column allows
                if (pigQuantity.PigmentName.Length > _customerFiles.COLORANT.PIGMENTIDColumn.MaxLength)
                {
                    // The cut keeps MaxLength minus one characters. For example, with a column
                    // limit of 10, a 12-character name is stored as its first 9 characters.
                    row.PIGMENTID = pigQuantity.PigmentName.Substring(0, (_customerFiles.COLORANT.PIGMENTIDColumn.MaxLength - 1));
                }
                else
                {
                    row.PIGMENTID = pigQuantity.PigmentName;
                }

                // The four amount levels are each narrowed to short for storage.
                row.MAJOR = (short) pigQuantity.MajorAmount;
                row.MINOR = (short) pigQuantity.MinorAmount;
                row.SUBMINOR = (short) pigQuantity.SubMinorAmount;
                row.SUBSUBMINOR = (short) pigQuantity.SubSubMinorAmount;
                row.R = pigQuantity.RGB.R;
                row.G = pigQuantity.RGB.G;
                row.B = pigQuantity.RGB.B;
                _customerFiles.COLORANT.AddCOLORANTRow(row);
            }

            using (var ta = new COLORANTTableAdapter())
            {
                ta.Connection.ConnectionString = _connectionString;
                ta.Connection.Open();
                ta.Update(_customerFiles);
                ta.Connection.Close();
            }
        }

        /// <summary>
        /// Needs COLOR[0] and PRODUCTINFO[0] to exist already, because the formula row links to
        /// both.
        /// </summary>
        private void AddFormulaRow()
        {
            var row = _customerFiles.FORMULA.NewFORMULARow();
            row.FORMULAID = Guid.NewGuid();
            row.AUTOFORMULACODE = _autoFormula;
            row.BASEAMT = 0;
            CustomerFiles.COLORRow newColorID = _customerFiles.COLOR[0];
            CustomerFiles.PRODUCTINFORow newProductInfo = _customerFiles.PRODUCTINFO[0];
            row.COLORID = newColorID.COLORID;
            row.DATABASEPARTNUMBER = _databasePartNumber;
            row.DATABASEVERSIONNUMBER = _databaseVersion;
            row.BASEAMT = _formulaColorItem.CanVolume;
            row.DATETIME = DateTime.Now;
            row.COLORSRC = _formulaColorItem.ColorCollectionItem.ColorCollection;
            // Correction formulas are named with the localized correction string. All other
            // formulas take the name of the color collection item.
            if (_formulaColorItem.GeneratedFormulaType == EGeneratedFormulaType.Correction)
            {
                row.COLORNAME = Strings.Correction;
            }
            else
            {
                row.COLORNAME = _formulaColorItem.ColorCollectionItem.Name;
            }
            row.COLORNUMBER = _formulaColorItem.ColorCollectionItem.Number;
            row.PRODUCTID = newProductInfo.PRODUCTID;
            row.COLORDESC = "";
            row.DEFAULTCAN = _formulaColorItem.CanSize;
            if ((_formulaColorItem.FormulaFormulationInfo != null) && (_formulaColorItem.FormulaFormulationInfo.ColorantFile != null))
            {
                row.COLORANTFILE = _formulaColorItem.FormulaFormulationInfo.ColorantFile;
            }
            // This code is only a default. The DAO branch below overwrites FORMULACODE whenever it
            // runs.
            if (_autoFormula)
            {
                row.FORMULACODE = GetNextAutoFormulaCode();
            }
            if (_formulaColorItem.FormulaFormulationInfo != null)
            {
                row.ILLUMINANT = (short) _formulaColorItem.FormulaFormulationInfo.Illuminant;
            }
            // MODE stores the enum member's name as text. For a value that is not a defined
            // member, Enum.GetName returns null.
            string databaseTypeName = Enum.GetName(typeof(EDatabaseType), _formulaColorItem.ColorCollectionItem.ColorCollectionDatabaseType);
            row.MODE = databaseTypeName;

            // When the item's customer ID matches a stored customer, four fields are copied from
            // the existing formula: job description, formula code, notes and color description.
            // These replace the auto code and the blank description set above.
            if (_customerFilesDao.GetCustomerForCustomerID(_formulaColorItem.CustomerFileCustomerID) != null)
            {
                row.JOBDESC = _customerFilesDao.GetJobDescription(_formulaColorItem.CustomerFileFormulaID);
                row.FORMULACODE = _customerFilesDao.GetFormulaCode(_formulaColorItem.CustomerFileFormulaID);
                row.NOTES = _customerFilesDao.GetFormulaNotes(_formulaColorItem.CustomerFileFormulaID);
                row.COLORDESC = _customerFilesDao.GetColorDescription(_formulaColorItem.CustomerFileFormulaID);
            }
            _customerFiles.FORMULA.AddFORMULARow(row);

            using (var ta = new FORMULATableAdapter())
            {
                ta.Connection.ConnectionString = _connectionString;
                ta.Connection.Open();
                ta.Update(_customerFiles);
                ta.Connection.Close();
            }
        }


        /// <summary>
        /// Adds exactly one GLOSS row per Add, keyed to COLOR[0], so it must follow AddNewColorRow.
        /// </summary>
        private void AddGloss()
        {

            //Always add gloss... gloss will be blank for new non-fandeck colors, and
            //will be populated from last measured for previous measured colors and fandecks
            CustomerFiles.GLOSSRow row = _customerFiles.GLOSS.NewGLOSSRow();
            Guid glossID = Guid.NewGuid();
            row.ID = glossID;
            CustomerFiles.COLORRow newColorID = _customerFiles.COLOR[0];
            row.ColorID = newColorID.COLORID;
            if (_formulaColorItem.ColorCollectionItem.Gloss != null)
            {
                row.GlossAngle = _formulaColorItem.ColorCollectionItem.Gloss.Angle;
                row.Value = _formulaColorItem.ColorCollectionItem.Gloss.Value;
            }
            else
            {
                // With no gloss on the item, the row gets the angle and value of the library's
                // empty gloss instead of nulls.
                GlossValue blankGloss = GlossValue.CreateEmptyGloss();
                row.GlossAngle = blankGloss.Angle;
                row.Value = blankGloss.Value;
            }
            _customerFiles.GLOSS.AddGLOSSRow(row);

            using (var ta = new GLOSSTableAdapter())
            {
                ta.Connection.ConnectionString = _connectionString;
                ta.Connection.Open();
                ta.Update(_customerFiles);
                ta.Connection.Close();
            }
        }

        /// <summary>
        /// The single "y" gives the year modulo 100 with no leading zero, so the code has 11 or 12
        /// digits. Two codes made within the same second are identical.
        /// </summary>
        private static string GetNextAutoFormulaCode()
        {
            return string.Format("{0:yMMddHHmmss}", DateTime.Now);
        }

        /// <summary>
        /// Counts the non-empty values among the four options and the product, so the result ranges
        /// from 0 to 5. It is used only by the fallback path of AddProductInfoRow.
        /// </summary>
        private int OptionCount
        {
            get
            {
                int count = 0;
                if (!string.IsNullOrEmpty(_formulaColorItem.Option1Value))
                {
                    count++;
                }
                if (!string.IsNullOrEmpty(_formulaColorItem.Option2Value))
                {
                    count++;
                }
                if (!string.IsNullOrEmpty(_formulaColorItem.Option3Value))
                {
                    count++;
                }
                if (!string.IsNullOrEmpty(_formulaColorItem.Option4Value))
                {
                    count++;
                }
                if (!string.IsNullOrEmpty(_formulaColorItem.ColorCollectionItem.Product))
                {
                    count++;
                }
                return count;
            }
        }

        /// <summary>
        /// Example: options A, B, C set and product empty gives a count of 3, so the result is "A".
        /// With a product also set, the count is 4 and the result is "A/B".
        /// </summary>
        private string GetUseTypeFromOptions()
        {
            if (OptionCount > 3)
            {
                return _formulaColorItem.Option1Value + "/" + _formulaColorItem.Option2Value;
            }
            return _formulaColorItem.Option1Value;
        }

        /// <summary>
        /// Below four filled values, Option2 is used, falling back to Option3 when Option2 is
        /// empty. From four values up, Option3 is always used.
        /// </summary>
        private string GetSheenFromOptions()
        {
            if (OptionCount < 4)
            {
                if (string.IsNullOrEmpty(_formulaColorItem.Option2Value))
                {
                    return _formulaColorItem.Option3Value;
                }
                return _formulaColorItem.Option2Value;
            }
            else
            {
                return _formulaColorItem.Option3Value;
            }
        }

        /// <summary>
        /// Chooses between two paths. If option categories exist or the formula already exists,
        /// option values are packed into USETYPE, SHEEN and PRODLINE by position. Otherwise the
        /// OptionCount helpers fill them. Both paths then set the base, the units key and a new
        /// product ID.
        /// </summary>
        private void AddProductInfoRow()
        {
            var row = _customerFiles.PRODUCTINFO.NewPRODUCTINFORow();
            row.SUPPLIER = _formulaColorItem.ColorCollectionItem.PaintDatabase;
            // A non-empty CustomerFileFormulaID means the formula is already stored. That path
            // keeps options regardless of categories.
            bool existingFormula = !_formulaColorItem.CustomerFileFormulaID.Equals(Guid.Empty);
            string prodLine = _formulaColorItem.ColorCollectionItem.Product == null ? "" : _formulaColorItem.ColorCollectionItem.Product;
            // Replacing null in the field lets the Count and index checks below run without null
            // tests, and it stays replaced for the rest of the instance.
            if (_optionCats == null)
            {
                _optionCats = new List<Category>();
            }

            if ((_optionCats.Count > 0) || existingFormula)
            {
                var opts = new List<string>();
                // For an existing formula, every non-empty option is kept unless it equals the
                // product line. This stops the product from also showing up as a use type or
                // sheen.
                if (existingFormula)
                {
                    //Include option even if ndex 1 doesnt exist to properly handle category skipping
                    if (!string.IsNullOrEmpty(_formulaColorItem.Option1Value) && !_formulaColorItem.Option1Value.Equals(prodLine))
                    {
                        opts.Add(_formulaColorItem.Option1Value);
                    }
                    if (!string.IsNullOrEmpty(_formulaColorItem.Option2Value) && !_formulaColorItem.Option2Value.Equals(prodLine))
                    {
                        opts.Add(_formulaColorItem.Option2Value);
                    }
                    if (!string.IsNullOrEmpty(_formulaColorItem.Option3Value) && !_formulaColorItem.Option3Value.Equals(prodLine))
                    {
                        opts.Add(_formulaColorItem.Option3Value);
                    }
                    if (!string.IsNullOrEmpty(_formulaColorItem.Option4Value) && !_formulaColorItem.Option4Value.Equals(prodLine))
                    {
                        opts.Add(_formulaColorItem.Option4Value);
                    }
                }
                else
                {
                    //Should only need to length check for new products;
                    if (!string.IsNullOrEmpty(_formulaColorItem.Option1Value) && (_optionCats.Count > 0))
                    {
                        if (_optionCats[0].Type != ECategoryType.ArbitraryList || StringUtils.IsEmpty(prodLine))
                        {
                            opts.Add(_formulaColorItem.Option1Value);
                        }
                    }
                    if (!string.IsNullOrEmpty(_formulaColorItem.Option2Value) && (_optionCats.Count > 1))
                    {
                        if (_optionCats[1].Type != ECategoryType.ArbitraryList || StringUtils.IsEmpty(prodLine))
                        {
                            opts.Add(_formulaColorItem.Option2Value);
                        }
                    }
                    if (!string.IsNullOrEmpty(_formulaColorItem.Option3Value) && (_optionCats.Count > 2))
                    {
                        if (_optionCats[2].Type != ECategoryType.ArbitraryList || StringUtils.IsEmpty(prodLine))
                        {
                            opts.Add(_formulaColorItem.Option3Value);
                        }
                    }
                    if (!string.IsNullOrEmpty(_formulaColorItem.Option4Value) && (_optionCats.Count > 3))
                    {
                        if (_optionCats[3].Type != ECategoryType.ArbitraryList || StringUtils.IsEmpty(prodLine))
                        {
                            opts.Add(_formulaColorItem.Option4Value);
                        }
                    }
                }
                // Mapping by position: the first two kept options form USETYPE joined by "/", the
                // third becomes SHEEN. Example: kept A, B, C gives USETYPE "A/B" and SHEEN "C".
                // With no product, C also becomes PRODLINE below.
                if(opts.Count > 0)
                {
                    row.USETYPE = opts[0];
                }
                if(opts.Count > 1)
                {
                    // With just one kept option, USETYPE stays that single value with no
                    // separator.
                    row.USETYPE +=  "/" + opts[1];
                }
                if(opts.Count > 2)
                {
                    row.SHEEN = opts[2];
                }

                // Overwrite product from options
                // We should never have a length 3 option that isnt a type list (list only viable category)
                // When we have two category list, last will be type list
                if (StringUtils.IsEmpty(prodLine) && opts.Count > 0)
                {
                    // With no product line, the last kept option is used as the product line. This
                    // may be the same value already placed in USETYPE or SHEEN.
                    prodLine = opts[opts.Count - 1];
                }

                //overwrite product information
                row.PRODLINE = prodLine;
            }
            else
            {
                // Fallback when there are no option categories and the formula is new. It relies
                // on the order of the four option values alone.
                row.USETYPE = GetUseTypeFromOptions();
                row.SHEEN = GetSheenFromOptions();
                if (_formulaColorItem.ColorCollectionItem.Product != null)
                {
                    row.PRODLINE = _formulaColorItem.ColorCollectionItem.Product;
                }
                // Above three filled values, the product and all four options are set to "" in
                // place of null. This changes the shared item the caller passed in, not just this
                // row.
                if (OptionCount > 3)
                {
                    if (_formulaColorItem.ColorCollectionItem.Product == null)
                    {
                        _formulaColorItem.ColorCollectionItem.Product = "";
                    }

                    _formulaColorItem.Option1Value = _formulaColorItem.Option1Value ?? "";
                    _formulaColorItem.Option2Value = _formulaColorItem.Option2Value ?? "";
                    _formulaColorItem.Option3Value = _formulaColorItem.Option3Value ?? "";
                    _formulaColorItem.Option4Value = _formulaColorItem.Option4Value ?? "";

                    // PRODLINE is still empty here only when the product was null or empty, so
                    // prodLine is "". In that case any empty option gives an empty PRODLINE;
                    // otherwise Option4Value is used.
                    if (string.IsNullOrEmpty(row.PRODLINE))
                    {
                        if (_formulaColorItem.Option4Value.Equals(prodLine)
                            || _formulaColorItem.Option3Value.Equals(prodLine)
                            || _formulaColorItem.Option2Value.Equals(prodLine)
                            || _formulaColorItem.Option1Value.Equals(prodLine))
                        {
                            row.PRODLINE = "";
                        }
                        else
                        {
                            row.PRODLINE = StringUtils.IsEmpty(_formulaColorItem.Option4Value) ? prodLine : _formulaColorItem.Option4Value;
                        }
                    }
                }
                else
                {
                    // With three or fewer filled values, PRODLINE becomes Option3Value. This
                    // replaces any product assigned just above.
                    row.PRODLINE = _formulaColorItem.Option3Value ?? "";
                }
            }

            row.BASE = _formulaColorItem.BaseDisplayName;
            // Takes the key of the first units row, so AddUnitsRow must have run first.
            var units = ((CustomerFiles.UNITSRow) _customerFiles.UNITS.Rows[0]);
            row.UNITID = units.UNITID;
            row.PRODUCTID = Guid.NewGuid();

            // The can-size row is queued with the new product ID. The product adapter runs first,
            // so the PRODUCTINFO row is stored before the CANSIZE row that carries its ID.
            CreateCanSizeRow(row.PRODUCTID);

            _customerFiles.PRODUCTINFO.AddPRODUCTINFORow(row);
            using (var ta = new PRODUCTINFOTableAdapter())
            {
                ta.Connection.ConnectionString = _connectionString;
                ta.Connection.Open();
                ta.Update(_customerFiles);
                ta.Connection.Close();
            }
            using (var ta = new CANSIZETableAdapter())
            {
                ta.Connection.ConnectionString = _connectionString;
                ta.Connection.Open();
                ta.Update(_customerFiles);
                ta.Connection.Close();
            }
        }

        private void CreateCanSizeRow(Guid productid)
        {
            // Records the item's default can name, its volume as a double, and the scanned or
            // default barcode for the new product.
            _customerFiles.CANSIZE.AddCANSIZERow(productid, _formulaColorItem.CanSize, (double) _formulaColorItem.CanVolume, _formulaColorItem.ScannedOrDefaultBarcode, null);
        }

        /// <summary>
        /// Copies every delimiter setting of the item into one new UNITS row. The minor-level unit
        /// amounts are converted to decimal for their columns.
        /// </summary>
        private void AddUnitsRow()
        {
            var row = _customerFiles.UNITS.NewUNITSRow();
            row.UNITID = Guid.NewGuid();
            IDelimiters delimiters = _formulaColorItem.Delimiters;
            row.MAJORUNIT = delimiters.MajorUnit;
            row.MAJORPREFIX = delimiters.MajorPrefix;
            row.MAJORSUFFIX = delimiters.MajorSuffix;
            row.MAJORTITLE = delimiters.MajorTitle;
            row.MINORUNIT = (decimal) delimiters.MinorUnit;
            row.MINORPREFIX = delimiters.MinorPrefix;
            row.MINORSUFFIX = delimiters.MinorSuffix;
            row.MINORTITLE = delimiters.MinorTitle;
            row.SUBMINORUNIT = (decimal) delimiters.SubMinorUnit;
            row.SUBMINORPREFIX = delimiters.SubMinorPrefix;
            row.SUBMINORSUFFIX = delimiters.SubMinorSuffix;
            row.SUBMINORTITLE = delimiters.SubMinorTitle;
            row.SUBSUBMINORUNIT = (decimal) delimiters.SubSubMinorUnit;
            row.SUBSUBMINORPREFIX = delimiters.SubSubMinorPrefix;
            row.SUBSUBMINORSUFFIX = delimiters.SubSubMinorSuffix;
            row.SUBSUBMINORTITLE = delimiters.SubSubMinorTitle;
            row.TERMINATIONSTRING = delimiters.TerminationString;
            _customerFiles.UNITS.AddUNITSRow(row);

            using (var ta = new UNITSTableAdapter())
            {
                ta.Connection.ConnectionString = _connectionString;
                ta.Connection.Open();
                ta.Update(_customerFiles);
                ta.Connection.Close();
            }
        }

        /// <summary>
        /// Must run first, since units, product info, formula and gloss all read COLOR[0].
        /// Reflectance rows are only built when formulation info exists.
        /// </summary>
        private void AddNewColorRow()
        {
            var row = _customerFiles.COLOR.NewCOLORRow();
            Guid newColorID = Guid.NewGuid();
            row.COLORID = newColorID;
            row.CUSTOMERID = _customerID;

            if (_formulaColorItem.FormulaFormulationInfo != null)
            {
                //add reflectances for any possible geometry
                foreach (EGeometry geometry in Enum.GetValues(typeof(EGeometry)).Cast<EGeometry>().Distinct())
                {
                    AddReflectanceForGeometry(newColorID, geometry);
                }
                using (var ta = new REFLECTANCESTableAdapter())
                {
                    ta.Connection.ConnectionString = _connectionString;
                    ta.Connection.Open();
                    ta.Update(_customerFiles);
                    ta.Connection.Close();
                }
            }

            // The RGB values are stored only when the swatch is shown. Otherwise all three columns
            // are written as null instead of an unseen color.
            if (_formulaColorItem.ColorCollectionItem.ColorSwatchVisible == System.Windows.Visibility.Visible)
            {
                row.R = _formulaColorItem.ColorCollectionItem.Color.R;
                row.G = _formulaColorItem.ColorCollectionItem.Color.G;
                row.B = _formulaColorItem.ColorCollectionItem.Color.B;
            }
            else
            {
                row.SetRNull();
                row.SetGNull();
                row.SetBNull();
            }

            if (_formulaColorItem.ColorCollectionItem.SampleImage != null)
            {
                // The sample image is stored as JPEG-compressed bytes. A null image leaves
                // SNAPSHOT unset.
                byte[] jpegBitmapBytes = ImageBytesCompression.BitmapBytesToJpegBytes(_formulaColorItem.ColorCollectionItem.SampleImage);
                row.SNAPSHOT = jpegBitmapBytes;
            }

            _customerFiles.COLOR.AddCOLORRow(row);
            using (var ta = new COLORTableAdapter())
            {
                ta.Connection.ConnectionString = _connectionString;
                ta.Connection.Open();
                // Only this single COLOR row is sent, not the whole DataSet.
                ta.Update(row);
                ta.Connection.Close();
            }
            using (var ta = new REFLECTANCESTableAdapter())
            {
                ta.Connection.ConnectionString = _connectionString;
                ta.Connection.Open();
                ta.Update(_customerFiles);
                ta.Connection.Close();
            }
            // The logged color ID is the key every later row of this Add links back to.
            Log.Info("Added CustomerFiles data with ColorID: " + newColorID.ToString());
        }

        /// <summary>
        /// Adds one REFLECTANCES row per value for a single geometry. It adds nothing when there
        /// are no target reflectances, or when the geometry is None.
        /// </summary>
        private void AddReflectanceForGeometry(Guid colorID, EGeometry geometry)
        {
            if (_formulaColorItem.FormulaFormulationInfo.TargetReflectances == null)
            {
                return;
            }
            //SPEC-4427 If it is a fandeck, and the geometry is 0/45, we are going to convert .. basically add ref. 
            if (geometry == EGeometry.None || (!_formulaColorItem.FormulaFormulationInfo.TargetReflectances.HasReflectances(geometry) && !IsAFandeckAndSavingAsZero45(geometry)))
            {
                return;
            }
            // Conversion is used only for a fandeck 0/45 that has no direct data. Every other case
            // reads the stored values unchanged.
            double[] reflectanceValues = IsAFandeckAndSavingAsZero45(geometry) && !_formulaColorItem.FormulaFormulationInfo.TargetReflectances.HasReflectances(geometry)
                                             ? ConvertReflectanceGeometryIfNeeded(geometry)
                                             : _formulaColorItem.FormulaFormulationInfo.TargetReflectances.GetReflectances(geometry);
            if (reflectanceValues == null || reflectanceValues.Length == 0)
            {
                return;
            }
            // Counts other than 16 or 31 throw here. The exception leaves AddNewColorRow before
            // the COLOR row is added or saved, and it ends Add.
            int wavelengthIncrement = GetWavelengthIncrement(reflectanceValues.Length);
            for (int i = 0; i < reflectanceValues.Length; i++)
            {
                double reflectanceValue = reflectanceValues[i];
                var row = _customerFiles.REFLECTANCES.NewREFLECTANCESRow();
                row.ColorID = colorID;
                row.Value = reflectanceValue;
                // Labels start at R400. Example: 31 values step by 10 up to R700, and 16 values
                // step by 20 up to R700.
                row.Wavelength = "R" + (400 + (i*wavelengthIncrement));
                // Stored type codes: sphere included 1, 0/45 2, Colorgen sphere included 3, the two sphere-excluded
                // geometries 5 and 6. Any other geometry is stored as 0.
                switch (geometry)
                {
                    case EGeometry.Geometry045:
                        row.Type = 2;
                        break;
                    case EGeometry.GeometrySphereIncluded:
                        row.Type = 1;
                        break;
                    case EGeometry.GeometrySphereColorgen:
                        row.Type = 3;
                        break;
                    case EGeometry.GeometrySphereExcluded:
                        row.Type = 5;
                        break;
                    case EGeometry.GeometrySphereColorgenExcluded:
                        row.Type = 6;
                        break;
                    default:
                        row.Type = 0;
                        break;
                }
                _customerFiles.REFLECTANCES.AddREFLECTANCESRow(row);
            }
        }
        /// <summary>
        /// True only when the item comes from a fandeck database and the geometry is 0/45.
        /// </summary>
        private bool IsAFandeckAndSavingAsZero45(EGeometry geometry)
        {
            if (_formulaColorItem.ColorCollectionItem.ColorCollectionDatabaseType != EDatabaseType.Fandeck)
                return false;
            return geometry == EGeometry.Geometry045;
        }
        /// <summary>
        /// Checked in order: a fandeck 0/45 uses conversion, a sphere database reads
        /// sphere-included values, and anything else reads 0/45 values.
        /// </summary>
        private double[] ConvertReflectanceGeometryIfNeeded(EGeometry geometry)
        {
            if (IsAFandeckAndSavingAsZero45(geometry))
            {
                return _formulaColorItem.FormulaFormulationInfo.TargetReflectances.GetReflectancesWithConversion(EGeometry.Geometry045);
            }
            if (Utility.IsSphereDatabase(_formulaColorItem.ColorCollectionItem.PaintDatabasePartNumber))
            {
                return _formulaColorItem.FormulaFormulationInfo.TargetReflectances.GetReflectances(EGeometry.GeometrySphereIncluded);
            }
            return _formulaColorItem.FormulaFormulationInfo.TargetReflectances.GetReflectances(EGeometry.Geometry045);
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Maps a spectrum length to its wavelength step. 16 values give 20 and 31 give 10. Any
        /// other length throws an ApplicationException.
        /// </summary>
        public static int GetWavelengthIncrement(int numWavelengths)
        {
            if (numWavelengths == 16)
                return 20;
            if (numWavelengths == 31)
                return 10;
            throw new ApplicationException("Number of wavelengths must be either 16 or 31");
        }

        private static readonly ILog Log = LogManager.GetLogger(typeof(FormulaAdder));

        private readonly string _connectionString;
        private readonly IFormulaColorItem _formulaColorItem;
        private readonly IAvailableCanSizes _availableCanSizes;
        private readonly Guid _customerID;
        private readonly string _databasePartNumber;
        private readonly string _databaseVersion;
        private readonly IBaseBarcodeReader _baseBarcodeReader;
        private readonly ICustomerFilesDao _customerFilesDao;
        /// <summary>
        /// Not readonly, because AddProductInfoRow replaces a null list with an empty one.
        /// </summary>
        private List<Category> _optionCats;
    }
}
