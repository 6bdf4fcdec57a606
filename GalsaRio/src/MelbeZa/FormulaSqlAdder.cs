/*
 * Copies a color formula book into a SQL Server database through parameterized INSERT statements,
 * and every row's key is a Guid generated here. The public calls take a formula book id, such as
 * the one AddFormulaBook returns, and can sizes must be added before formulas, because the formula
 * steps read the can map that AddCansizesForDatabase fills. Each formula follows the same path:
 * reuse or insert its color, insert a product line, insert the formula with its native can size,
 * insert one allowed-can row per permitted can, then insert its colorant quantities. Formula
 * inserts share one connection and command and are committed in batches. Book, can size and public
 * delimiter inserts each open their own connection and commit at once.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using log4net;
using RaimaNet.Dao;
using SoldaTix;
using SoldaTix.CanSizes;
using SoldaTix.Formulation;
using SoldaTix.ProductNames;
using SoldaTix.ProductOptions;
using SoldaTix.Utility;
using GalsaRio.Properties;
using GalsaRio.ProductNames;

namespace GalsaRio.MelbeZa
{
    /// <summary>
    /// Fields carry state from one public call to the next. _canSizes is filled by
    /// AddCansizesForDatabase and read by the formula steps. _colorKeys is rebuilt by each
    /// AddFormulas call. _formulaScaler is assigned only by the converter-data overload of
    /// AddFormulas.
    /// </summary>
    internal class FormulaSqlAdder : IFormulaSqlAdder
    {
        /// <summary>
        /// The INSERT statements bind every value by name through AddWithValue, so a parameter
        /// added under a different name than the one in the SQL text leaves that placeholder
        /// unbound and the insert fails.
        /// </summary>
        private const string InsertProductLinesSql = "INSERT INTO PRODUCTLINES (ProductLineId,Option1,Option2,Option3,ProductName,BaseName,ProductLineIndex) VALUES (@ProductLineId,@Option1,@Option2,@Option3,@ProductName,@BaseName,@ProductLineIndex)";

        private const string InsertColorsSql = "INSERT INTO COLORS (ColorId,ColorName,ColorNumber) VALUES (@ColorId,@ColorName,@ColorNumber)";

        private const string InsertFormulasSql =
            "INSERT INTO FORMULAS (FormulaId,ColorId,NativeCanSizeId,MessageId,FormulaBookId,ProductLineId) VALUES (@FormulaId,@ColorId,@NativeCanSizeId,@MessageId,@FormulaBookId,@ProductLineId)";

        private const string InsertColorantQuantitiesSql = "INSERT INTO COLORANTQUANTITIES (ColorantQuantityId,FormulaId,ColorantName,MajorAmount,MinorAmount,SubMinorAmount,SubSubMinorAmount,R,G,B) VALUES (@ColorantQuantityId,@FormulaId,@ColorantName,@MajorAmount,@MinorAmount,@SubMinorAmount,@SubSubMinorAmount,@R,@G,@B)";

        private const string InsertAllowedCanSizesSql = "INSERT INTO ALLOWEDCANSIZES (AllowedCanSizeId,FormulaId,CanSizeId) VALUES (@AllowedCanSizeId,@FormulaId,@CanSizeId)";

        private const string InsertCanSizesSql = "INSERT INTO CANSIZES (CanSizeId,CanName,CanVolume,CanIndex,FormulaBookId,IsDefault,ShortName) VALUES (@CanSizeId,@CanName,@CanVolume,@CanIndex,@FormulaBookId,@IsDefault,@ShortName)";

        private const string InsertDelimitersSql =
            "INSERT INTO DELIMITERS (DelimiterId,FormulaBookId,MajorUnit,MajorPrefix,MajorSuffix,MajorTitle,MinorUnit,MinorPrefix,MinorSuffix,MinorTitle,SubMinorUnit,SubMinorPrefix,SubMinorSuffix,SubMinorTitle,SubSubMinorUnit,SubSubMinorPrefix,SubSubMinorSuffix,SubSubMinorTitle,TerminationString) VALUES (@DelimiterId,@FormulaBookId,@MajorUnit,@MajorPrefix,@MajorSuffix,@MajorTitle,@MinorUnit,@MinorPrefix,@MinorSuffix,@MinorTitle,@SubMinorUnit,@SubMinorPrefix,@SubMinorSuffix,@SubMinorTitle,@SubSubMinorUnit,@SubSubMinorPrefix,@SubSubMinorSuffix,@SubSubMinorTitle,@TerminationString)";

        private const string InsertFormulaBookSql = "INSERT INTO FORMULABOOK (FormulaBookId,FormulaBookName,FormulaBookPart,FormulaBookVersion,FormulaBookPath) VALUES (@FormulaBookId,@FormulaBookName,@FormulaBookPart,@FormulaBookVersion,@FormulaBookPath)";
        /// <summary>
        /// One overload counts formulas toward this limit and the other counts color items, so a
        /// batch in the second one can hold many more than 5000 formulas.
        /// </summary>
        private const int TransactionSize = 5000;
        /// <summary>
        /// Maps the name and number of a color, joined with no separator, to the ColorId already
        /// inserted, so a repeated color is written once per AddFormulas call.
        /// </summary>
        private Dictionary<string, Guid> _colorKeys;
        private readonly string _connectionString;
        /// <summary>
        /// A pigment whose four unit amounts are all below this value counts as nothing to
        /// dispense.
        /// </summary>
        private const double TooSmallAmountToDispense = 0.00000001;
        /// <summary>
        /// Keyed by can number. This map decides which allowed-can rows are written, and it also
        /// grows when a formula names a can that the book's can list lacks.
        /// </summary>
        private Dictionary<int, CanNameId> _canSizes;
        /// <summary>
        /// Built from the delimiter unit values with rounding off. AddColorantQuantites uses it to
        /// rescale pigments that first look empty.
        /// </summary>
        private FormulaScaler _formulaScaler;

        public FormulaSqlAdder(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Inserts every converted formula in the order of MelbezaDatabaseColors. It returns true
        /// when all batches committed and false on any exception, including a failure to open the
        /// connection, which the outer catch handles.
        /// </summary>
        public bool AddFormulas(IMelbezaDatabaseConverterData melbezaDatabaseConverterData, Guid formulaBookId, IProductNamesSQL productOptions)
        {
            var total = 0;
            _colorKeys = new Dictionary<string, Guid>();

            Log.Info(string.Format(Strings.InsertingXFormulasColorAndProducts, melbezaDatabaseConverterData.MelbezaDatabaseColors.Count));
            try
            {
                // Rounding is switched off so that the rescale in AddColorantQuantites keeps the
                // converted amounts as they are.
                _formulaScaler = new FormulaScaler(melbezaDatabaseConverterData.DelimiterSettings.MajorVal, melbezaDatabaseConverterData.DelimiterSettings.MinorVal,
                                                   melbezaDatabaseConverterData.DelimiterSettings.SubMinorVal, melbezaDatabaseConverterData.DelimiterSettings.SubSubMinorVal)
                                 {
                                     IsUsingFormulaRounding = false
                                 };
                using (var conn = new SqlConnection(_connectionString))
                {
                    conn.Open();
                    using (var cmd = conn.CreateCommand())
                    {
                        // The same command object is reused for every insert, so each new
                        // transaction must be assigned back to cmd.Transaction or the next insert
                        // runs outside of it.
                        SqlTransaction t = conn.BeginTransaction();
                        cmd.Transaction = t;
                        try
                        {
                            int transactionItemCounter = 0;

                            // Counts earlier formulas per color. When one color appears three
                            // times in the list, its formulas get product line indexes 0, 1 and 2.
                            var colorIdOccurrenceCounter = new Dictionary<Guid, int>();

                            foreach (var mri in melbezaDatabaseConverterData.MelbezaDatabaseColors)
                            {
                                FormulaColorItem fci = mri.FormulaColorItem;
                                IColorCollectionItem cci = fci.ColorCollectionItem;
                                // Gives back the existing ColorId when this name and number were
                                // already seen in this call, so several formulas can point at one
                                // color row.
                                Guid colorId = AddColor(cci.Name, cci.Number, cmd);

                                if (colorIdOccurrenceCounter.ContainsKey(colorId))
                                {
                                    colorIdOccurrenceCounter[colorId] = colorIdOccurrenceCounter[colorId] + 1;
                                }
                                else
                                {
                                    colorIdOccurrenceCounter.Add(colorId, 0);
                                }

                                // The counter was just set or incremented above, so the indexer
                                // always finds the key.
                                Guid idProductLine = AddProductLineForFormula(fci, colorIdOccurrenceCounter[colorId], productOptions, cmd);
                                // When the formula names a can that the map lacks, this call
                                // commits a new can size row on a separate connection before the
                                // formula insert runs.
                                Guid formulaId = AddFormula(colorId, idProductLine, formulaBookId,
                                                            fci, melbezaDatabaseConverterData.CanNameVolumeList, cmd);
                                // The bit mask is narrowed to 16 bits here.
                                // AddAllowedCansizesForFormula tests one bit per can number.
                                AddAllowedCansizesForFormula((short) mri.CanSizeBitMask, formulaId, cmd);
                                AddColorantQuantites(fci.PigmentQuantityList, formulaId, melbezaDatabaseConverterData.ColorantValueList, cmd);
                                ++transactionItemCounter;
                                ++total;

                                // Commits every 5000 formulas and opens a fresh transaction, so a
                                // failure later on loses only the current batch.
                                if (transactionItemCounter >= TransactionSize)
                                {
                                    Log.Info("Commiting formulas: " + total + " records so far.");
                                    transactionItemCounter = 0;
                                    t.Commit();
                                    t = conn.BeginTransaction();
                                    cmd.Transaction = t;
                                }
                            }

                            t.Commit();
                        }
                        catch (Exception ex)
                        {
                            // Batches already committed stay in the database. The open transaction
                            // is never committed, so the rows of the current batch are discarded.
                            Log.Warn(String.Format("AddFormulas: After {0} records were added.", total), ex);
                            return false;
                        }
                        finally
                        {
                            // Runs on the early return as well, so the connection is closed even
                            // when a batch fails.
                            conn.Close();
                        }
                    }
                    conn.CloseIgnoreException();
                }
            }
            catch (Exception e)
            {
                Log.Warn(string.Format("An exception occured in AddFormuals. {0} records were added.", total), e);
                return false;
            }

            // Returns false when the copy failed part way. The details show only in the log.
            return true;
        }

        /// <summary>
        /// Returns the ColorId for this name and number. Only the first sighting inserts a COLORS
        /// row and records the new id in _colorKeys.
        /// </summary>
        private Guid AddColor(string name, string number, SqlCommand cmd)
        {
            string colorKey = name + number;
            Guid existingColorID = GetExistingColorID(colorKey);
            if (existingColorID != Guid.Empty)
            {
                return existingColorID;
            }

            // The key is recorded before the insert runs. If the insert throws, the whole
            // AddFormulas call fails anyway.
            Guid colorID = Guid.NewGuid();
            _colorKeys.Add(colorKey, colorID);
            cmd.Parameters.Clear();
            cmd.CommandText = InsertColorsSql;
            cmd.Parameters.AddWithValue("@ColorId", colorID);
            cmd.Parameters.AddWithValue("@ColorName", name);
            cmd.Parameters.AddWithValue("@ColorNumber", number);
            ExecuteCommandCheckConnectionState(cmd);
            return colorID;
        }

        /// <summary>
        /// Returns Guid.Empty when the key is unknown, and AddColor treats that value as "not
        /// inserted yet".
        /// </summary>
        private Guid GetExistingColorID(string cKey)
        {
            var existingColorID = Guid.Empty;
            if (_colorKeys.ContainsKey(cKey))
            {
                _colorKeys.TryGetValue(cKey, out existingColorID);
            }
            return existingColorID;
        }

        /// <summary>
        /// Writes a new product line row for every formula, with no reuse, built from the formula's
        /// condensed menu options, and then passes the same options and name to productOptions.
        /// </summary>
        private Guid AddProductLineForFormula(IFormulaColorItem formulaColorItem, int index, IProductNamesSQL productOptions, SqlCommand cmd)
        {
            cmd.Parameters.Clear();
            cmd.CommandText = InsertProductLinesSql;

            var productLineId = Guid.NewGuid();
            cmd.Parameters.AddWithValue("@ProductLineId", productLineId);
            cmd.Parameters.AddWithValue("@BaseName", formulaColorItem.BaseDisplayName);

            // Items 0 to 2 of the condensed list are read below, so the list needs at least three
            // entries or the indexing throws.
            List<string> optionList = MenuOptionUtils.GetCondensedOptionList(formulaColorItem.Option1Value, formulaColorItem.Option2Value, formulaColorItem.Option3Value,
                                                                             formulaColorItem.Option4Value);
            // Option1 is never stored as NULL: an empty value becomes an empty string. Option2 and
            // Option3 become DBNull only when they are null, and an empty string passes through
            // unchanged.
            cmd.Parameters.AddWithValue("@Option1", !StringUtils.IsEmpty(optionList[0]) ? optionList[0] : Convert.ToString(""));
            if (optionList[1] != null)
            {
                cmd.Parameters.AddWithValue("@Option2", optionList[1]);
            }
            else
            {
                cmd.Parameters.AddWithValue("@Option2", DBNull.Value);
            }

            if (optionList[2] != null)
            {
                cmd.Parameters.AddWithValue("@Option3", optionList[2]);
            }
            else
            {
                cmd.Parameters.AddWithValue("@Option3", DBNull.Value);
            }

            string name = MenuOptionUtils.GetProductName(optionList);
            cmd.Parameters.AddWithValue("@ProductName", name);
            cmd.Parameters.AddWithValue("@ProductLineIndex", index);
            ExecuteCommandCheckConnectionState(cmd);

            // This call is made right after the insert, whether or not the surrounding batch is
            // committed later.
            productOptions.AddProductOption(optionList, name);

            return productLineId;
        }

        /// <summary>
        /// Inserts one FORMULAS row for a converted formula. Its native can size is resolved, or
        /// created, from the can name, the volume and the can's position in the book's can list.
        /// </summary>
        private Guid AddFormula(Guid colorID, Guid productLineID, Guid formulaBookID, IFormulaColorItem formulaColorItem, IEnumerable<CanNameVolume> canNameVolumeList,
                                SqlCommand cmd)
        {
            var formulaID = Guid.NewGuid();
            cmd.Parameters.Clear();
            cmd.CommandText = InsertFormulasSql;
            cmd.Parameters.AddWithValue("@FormulaId", formulaID);
            cmd.Parameters.AddWithValue("@ColorId", colorID);
            // The can number passed here is the position of the can's name in canNameVolumeList.
            // CansizeIDFor uses that number only when no can with the same name is already known.
            cmd.Parameters.AddWithValue("@NativeCanSizeId", CansizeIDFor(new SoldaTix.CanSizes.CanSize(formulaColorItem.CanSize, "", formulaColorItem.CanVolume, GetCanSizeIndex(formulaColorItem.CanSize, canNameVolumeList)), formulaBookID));
            // PopupMessage is bound as it is. The Formula overload instead binds its message id as
            // an invariant-culture string.
            cmd.Parameters.AddWithValue("@MessageId", formulaColorItem.PopupMessage);
            cmd.Parameters.AddWithValue("@FormulaBookId", formulaBookID);
            cmd.Parameters.AddWithValue("@ProductLineId", productLineID);
            ExecuteCommandCheckConnectionState(cmd);

            return formulaID;
        }

        /// <summary>
        /// Inserts one FORMULAS row from a Formula object. It differs from the overload above in
        /// how the can size and message id are taken.
        /// </summary>
        private Guid AddFormula(Guid colorID, Guid productLineID, Guid formulaBookID, Formula formula, SqlCommand cmd)
        {
            var formulaID = Guid.NewGuid();
            cmd.Parameters.Clear();
            cmd.CommandText = InsertFormulasSql;
            cmd.Parameters.AddWithValue("@ColorId", colorID);
            cmd.Parameters.AddWithValue("@FormulaId", formulaID);
            cmd.Parameters.AddWithValue("@ProductLineId", productLineID);
            cmd.Parameters.AddWithValue("@FormulaBookId", formulaBookID);
            cmd.Parameters.AddWithValue("@NativeCanSizeId", CansizeIDFor(formula.CanSize, formulaBookID));
            cmd.Parameters.AddWithValue("@MessageId", formula.MessageID.ToString(CultureInfo.InvariantCulture));
            ExecuteCommandCheckConnectionState(cmd);

            return formulaID;
        }

        /// <summary>
        /// A mask of 0 allows every can in _canSizes. Otherwise bit n allows the can numbered n: a
        /// mask of 5 (binary 101) writes rows for cans 0 and 2 only. A can created by CansizeIDFor
        /// for this same formula is already in the map and is tested too.
        /// </summary>
        private void AddAllowedCansizesForFormula(short misFlags, Guid formulaID, SqlCommand cmd)
        {
            foreach (var keyValuePair in _canSizes)
            {
                if (misFlags == 0 || ((misFlags >> keyValuePair.Key) & 1) == 1)
                {
                    cmd.Parameters.Clear();
                    cmd.CommandText = InsertAllowedCanSizesSql;
                    cmd.Parameters.AddWithValue("@AllowedCanSizeId", Guid.NewGuid());
                    cmd.Parameters.AddWithValue("@FormulaId", formulaID);
                    cmd.Parameters.AddWithValue("@CanSizeId", keyValuePair.Value.CanId);
                    ExecuteCommandCheckConnectionState(cmd);
                }
            }
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so a pigment is invalid when its name is null or
        /// empty, or when all four amounts are below the threshold. A named pigment with any one
        /// amount at the threshold or above is valid.
        /// </summary>
        private static bool IsInvalidPigment(IPigmentQuantity pq)
        {
            return String.IsNullOrEmpty(pq.PigmentName) || pq.MajorAmount < TooSmallAmountToDispense && pq.MinorAmount < TooSmallAmountToDispense
                   && pq.SubMinorAmount < TooSmallAmountToDispense && pq.SubSubMinorAmount < TooSmallAmountToDispense;
        }

        /// <summary>
        /// Writes one COLORANTQUANTITIES row per valid pigment. Each amount is truncated to an int,
        /// and the row gets an RGB swatch taken from the colorant list, from the pigment itself, or
        /// white as the default.
        /// </summary>
        private void AddColorantQuantites(IEnumerable<IPigmentQuantity> pigmentQuantities, Guid formulaId, IList<ColorantValue> colorantValueList, SqlCommand cmd)
        {
            foreach (var pq in pigmentQuantities)
            {
                // An invalid pigment gets the shared scaler and is scaled by 1, and is then tested
                // again. It gets a row only if it now passes, and otherwise it is skipped without
                // an error.
                if (IsInvalidPigment(pq))
                {
                    pq.SetScaler(_formulaScaler);
                    pq.ScaleBy(1);
                }

                if (!IsInvalidPigment(pq))
                {
                    cmd.Parameters.Clear();

                    cmd.CommandText = InsertColorantQuantitiesSql;
                    cmd.Parameters.AddWithValue("@ColorantQuantityId", Guid.NewGuid());
                    cmd.Parameters.AddWithValue("@FormulaId", formulaId);
                    cmd.Parameters.AddWithValue("@ColorantName", pq.PigmentName);
                    // The cast truncates toward zero, so 2.9 is stored as 2 and a negative
                    // fraction such as -0.5 as 0.
                    cmd.Parameters.AddWithValue("@MajorAmount", (int) pq.MajorAmount);
                    cmd.Parameters.AddWithValue("@MinorAmount", (int) pq.MinorAmount);
                    cmd.Parameters.AddWithValue("@SubMinorAmount", (int) pq.SubMinorAmount);
                    cmd.Parameters.AddWithValue("@SubSubMinorAmount", (int) pq.SubSubMinorAmount);

                    var rgbAdded = false;
                    if (colorantValueList != null)
                    {
                        // Matches ColorantId to PigmentName with an exact, case-sensitive
                        // comparison and takes the first match. When the list is given but has no
                        // match, or the match has an empty ARGB, the pigment's own RGB is not
                        // consulted.
                        var colorant = colorantValueList.FirstOrDefault(c => c.ColorantId == pq.PigmentName);
                        if (colorant != null && !string.IsNullOrEmpty(colorant.ARGB))
                        {
                            rgbAdded = true;
                            cmd.Parameters.AddWithValue("@R", colorant.R);
                            cmd.Parameters.AddWithValue("@G", colorant.G);
                            cmd.Parameters.AddWithValue("@B", colorant.B);
                        }
                    }
                    else
                    {
                        if (pq.IsColorSquareVisible)
                        {
                            rgbAdded = true;
                            cmd.Parameters.AddWithValue("@R", pq.RGB.R);
                            cmd.Parameters.AddWithValue("@G", pq.RGB.G);
                            cmd.Parameters.AddWithValue("@B", pq.RGB.B);
                        }
                    }

                    // White is written whenever neither source supplied a color, so the R, G and B
                    // parameters are always bound.
                    if (!rgbAdded)
                    {
                        cmd.Parameters.AddWithValue("@R", 255);
                        cmd.Parameters.AddWithValue("@G", 255);
                        cmd.Parameters.AddWithValue("@B", 255);
                    }
                    ExecuteCommandCheckConnectionState(cmd);
                }
            }
        }

        /// <summary>
        /// Returns the id of the known can with the same name. When there is none, it inserts a new
        /// can size under a free number and returns the new id.
        /// </summary>
        private Guid CansizeIDFor(ICanSize canSize, Guid formulaBookID)
        {
            // Only the name is compared, ignoring case. Two cans with the same name but different
            // volumes resolve to the first one found.
            CanNameId cansizeMatchingNameAndVolume = _canSizes.Values.FirstOrDefault(value => value.CanName.EqualsIgnoreCase(canSize.Name));
            if (cansizeMatchingNameAndVolume != null)
            {
                return cansizeMatchingNameAndVolume.CanId;
            }

            var canSizeID = Guid.NewGuid();
            // AddCanSize opens its own connection and commits at once. The can size row therefore
            // stays even if the current formula batch is never committed. A number already taken
            // (another can missing from the can list gets the same list length) is replaced by the
            // one after the highest can added.
            AddCanSize(canSizeID, _canSizes.ContainsKey(canSize.Number) ? _canSizes.Keys.Max() + 1 : canSize.Number, canSize.Name, canSize.ShortName, canSize.Volume, formulaBookID, false);
            return canSizeID;
        }

        /// <summary>
        /// Counts the entries before the first name match, ignoring case. For a list of A, B, C,
        /// the name "B" gives 1, and a name absent from the list gives 3, the list length.
        /// </summary>
        private static int GetCanSizeIndex(string canSize, IEnumerable<CanNameVolume> canSizeList)
        {
            return canSizeList.TakeWhile(can => !can.Name.EqualsIgnoreCase(canSize)).Count();
        }

        /// <summary>
        /// Inserts the FORMULABOOK row in its own committed transaction and returns its new id.
        /// Exceptions are not caught here and reach the caller.
        /// </summary>
        public Guid AddFormulaBook(IDatabase database)
        {
            Log.Info(string.Format("Adding formula book record for database: {0} [{1}]", database.Name, database.Part));

            var formulaBookId = Guid.NewGuid();

            using (var connection = new SqlConnection(_connectionString))
            {
                connection.Open();
                using (var cmd = connection.CreateCommand())
                {
                    SqlTransaction st = connection.BeginTransaction();
                    cmd.Transaction = st;

                    cmd.CommandText = InsertFormulaBookSql;
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@FormulaBookId", formulaBookId);
                    cmd.Parameters.AddWithValue("@FormulaBookName", database.Name);
                    cmd.Parameters.AddWithValue("@FormulaBookPart", database.Part);
                    cmd.Parameters.AddWithValue("@FormulaBookVersion", database.Version);
                    cmd.Parameters.AddWithValue("@FormulaBookPath", database.Path);
                    ExecuteCommandCheckConnectionState(cmd);

                    st.Commit();
                }
                connection.CloseIgnoreException();
            }

            Log.Info(string.Format("Formula book record added for database: {0} [{1}]", database.Name, database.Part));
            return formulaBookId;
        }

        /// <summary>
        /// Rebuilds the can map from the book's can size ini and inserts each can with its own
        /// commit. If one insert fails, the cans committed before it stay, and the exception is
        /// logged and rethrown.
        /// </summary>
        public void AddCansizesForDatabase(IDatabase databaseToAdd, Guid formulaBookID)
        {
            Log.Info("Adding cansizes for " + databaseToAdd.Name);

            var canSizes = new CanSizeIniFactory().CreateCanSizeIni(databaseToAdd);
            try
            {
                // The map is replaced before the inserts run, so can sizes from an earlier book
                // never leak into this one.
                _canSizes = new Dictionary<int, CanNameId>();

                foreach (ICanSize canSize in canSizes.Cans)
                {
                    var canSizeID = Guid.NewGuid();
                    // A can is marked as the default when its number equals the ini's default
                    // index. If no number matches, no can is marked.
                    AddCanSize(canSizeID, canSize.Number, canSize.Name, canSize.ShortName, canSize.Volume, formulaBookID, canSize.Number == canSizes.DefaultCanSizeIndex);
                }
            }
            catch (Exception ex)
            {
                Log.Info("AddCansizesForDatabase exception", ex);
                throw;
            }
            // Reports how many can sizes the book defines.
            Log.Info(string.Format("{0} total cansizes added.", canSizes.Cans.Count));
        }

        /// <summary>
        /// Inserts one CANSIZES row on a new connection and adds it to the can map. Every can size
        /// row is therefore committed on its own, apart from any formula batch.
        /// </summary>
        private void AddCanSize(Guid canSizeID, int number, string name, string shortName, float volume, Guid formulaBookId, bool isDefault)
        {
            Log.Info(string.Format("Adding [{0}] cansize.", name));

            using (var conn = new SqlConnection(_connectionString))
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    SqlTransaction t = conn.BeginTransaction();
                    cmd.Transaction = t;

                    cmd.CommandText = InsertCanSizesSql;
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@CanSizeId", canSizeID);
                    cmd.Parameters.AddWithValue("@CanIndex", number);
                    cmd.Parameters.AddWithValue("@CanName", name);
                    cmd.Parameters.AddWithValue("@ShortName", shortName);
                    cmd.Parameters.AddWithValue("@CanVolume", volume);
                    cmd.Parameters.AddWithValue("@FormulaBookId", formulaBookId);
                    cmd.Parameters.AddWithValue("@IsDefault", isDefault);

                    ExecuteCommandCheckConnectionState(cmd);

                    // Added to the map just before the commit. A repeated can number makes
                    // Dictionary.Add throw, and the row is then not committed.
                    _canSizes.Add(number, new CanNameId {CanName = name, CanId = canSizeID});
                    t.Commit();
                }
                conn.CloseIgnoreException();
            }
        }

        /// <summary>
        /// Writes the delimiter row from a Formula's own delimiter settings, using the caller's
        /// command and transaction, so the row commits or is discarded together with that formula
        /// batch.
        /// </summary>
        private void AddDelimitersToFormulaBook(Guid formulaBookID, Formula formula, SqlCommand cmd)
        {
            cmd.CommandText = InsertDelimitersSql;
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@DelimiterId", Guid.NewGuid());
            cmd.Parameters.AddWithValue("@FormulaBookId", formulaBookID);
            cmd.Parameters.AddWithValue("@MajorUnit", formula.Delimiters.MajorUnit);
            cmd.Parameters.AddWithValue("@MajorPrefix", StringUtils.EmptyStringIfNull(formula.Delimiters.MajorPrefix));
            cmd.Parameters.AddWithValue("@MajorSuffix", StringUtils.EmptyStringIfNull(formula.Delimiters.MajorSuffix));
            cmd.Parameters.AddWithValue("@MajorTitle", StringUtils.EmptyStringIfNull(formula.Delimiters.MajorTitle));
            // The three smaller units are converted to decimal, while MajorUnit is bound with its
            // own type.
            cmd.Parameters.AddWithValue("@MinorUnit", (decimal) formula.Delimiters.MinorUnit);
            cmd.Parameters.AddWithValue("@MinorPrefix", StringUtils.EmptyStringIfNull(formula.Delimiters.MinorPrefix));
            cmd.Parameters.AddWithValue("@MinorSuffix", StringUtils.EmptyStringIfNull(formula.Delimiters.MinorSuffix));
            cmd.Parameters.AddWithValue("@MinorTitle", StringUtils.EmptyStringIfNull(formula.Delimiters.MinorTitle));
            cmd.Parameters.AddWithValue("@SubMinorUnit", (decimal) formula.Delimiters.SubMinorUnit);
            cmd.Parameters.AddWithValue("@SubMinorPrefix", StringUtils.EmptyStringIfNull(formula.Delimiters.SubMinorPrefix));
            cmd.Parameters.AddWithValue("@SubMinorSuffix", StringUtils.EmptyStringIfNull(formula.Delimiters.SubMinorSuffix));
            cmd.Parameters.AddWithValue("@SubMinorTitle", StringUtils.EmptyStringIfNull(formula.Delimiters.SubMinorTitle));
            cmd.Parameters.AddWithValue("@SubSubMinorUnit", (decimal) formula.Delimiters.SubSubMinorUnit);
            cmd.Parameters.AddWithValue("@SubSubMinorPrefix", StringUtils.EmptyStringIfNull(formula.Delimiters.SubSubMinorPrefix));
            cmd.Parameters.AddWithValue("@SubSubMinorSuffix", StringUtils.EmptyStringIfNull(formula.Delimiters.SubSubMinorSuffix));
            cmd.Parameters.AddWithValue("@SubSubMinorTitle", StringUtils.EmptyStringIfNull(formula.Delimiters.SubSubMinorTitle));
            cmd.Parameters.AddWithValue("@TerminationString", StringUtils.EmptyStringIfNull(formula.Delimiters.TerminationString));
            ExecuteCommandCheckConnectionState(cmd);
        }

        /// <summary>
        /// Writes the delimiter row from display settings in its own committed transaction. Null
        /// prefixes, suffixes, titles and the termination string are stored as empty strings. Any
        /// exception is logged and rethrown.
        /// </summary>
        public void AddDelimitersToFormulaBook(Guid formulaBookID, FormulaDisplaySettings delimiterSettings)
        {
            try
            {
                Log.Info(string.Format("Adding delimiters - Units: {0}  - Major unit: {1}  - Minor unit: {2}", delimiterSettings.MajorTitleStr, delimiterSettings.MajorVal,
                                       delimiterSettings.MinorVal));

                using (var conn = new SqlConnection(_connectionString))
                {
                    conn.Open();
                    using (var cmd = conn.CreateCommand())
                    {
                        SqlTransaction t = conn.BeginTransaction();
                        cmd.Transaction = t;
                        cmd.CommandText = InsertDelimitersSql;
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@DelimiterId", Guid.NewGuid());
                        cmd.Parameters.AddWithValue("@FormulaBookId", formulaBookID);
                        // The stored major unit is MajorValInUsOz, which is a different property
                        // from the MajorVal shown in the log line above.
                        cmd.Parameters.AddWithValue("@MajorUnit", delimiterSettings.MajorValInUsOz);
                        cmd.Parameters.AddWithValue("@MajorPrefix", StringUtils.EmptyStringIfNull(delimiterSettings.MajorPrefix));
                        cmd.Parameters.AddWithValue("@MajorSuffix", StringUtils.EmptyStringIfNull(delimiterSettings.MajorSuffix));
                        cmd.Parameters.AddWithValue("@MajorTitle", StringUtils.EmptyStringIfNull(delimiterSettings.MajorTitleStr));
                        cmd.Parameters.AddWithValue("@MinorUnit", (decimal) delimiterSettings.MinorVal);
                        cmd.Parameters.AddWithValue("@MinorPrefix", StringUtils.EmptyStringIfNull(delimiterSettings.MinorPrefix));
                        cmd.Parameters.AddWithValue("@MinorSuffix", StringUtils.EmptyStringIfNull(delimiterSettings.MinorSuffix));
                        cmd.Parameters.AddWithValue("@MinorTitle", StringUtils.EmptyStringIfNull(delimiterSettings.MinorTitleStr));
                        cmd.Parameters.AddWithValue("@SubMinorUnit", (decimal) delimiterSettings.SubMinorVal);
                        cmd.Parameters.AddWithValue("@SubMinorPrefix", StringUtils.EmptyStringIfNull(delimiterSettings.SubMinorPrefix));
                        cmd.Parameters.AddWithValue("@SubMinorSuffix", StringUtils.EmptyStringIfNull(delimiterSettings.SubMinorSuffix));
                        cmd.Parameters.AddWithValue("@SubMinorTitle", StringUtils.EmptyStringIfNull(delimiterSettings.SubMinorTitleStr));
                        cmd.Parameters.AddWithValue("@SubSubMinorUnit", (decimal) delimiterSettings.SubSubMinorVal);
                        cmd.Parameters.AddWithValue("@SubSubMinorPrefix", StringUtils.EmptyStringIfNull(delimiterSettings.SubSubMinorPrefix));
                        cmd.Parameters.AddWithValue("@SubSubMinorSuffix", StringUtils.EmptyStringIfNull(delimiterSettings.SubSubMinorSuffix));
                        cmd.Parameters.AddWithValue("@SubSubMinorTitle", StringUtils.EmptyStringIfNull(delimiterSettings.SubSubMinorTitleStr));
                        cmd.Parameters.AddWithValue("@TerminationString", StringUtils.EmptyStringIfNull(delimiterSettings.TerminationString));
                        ExecuteCommandCheckConnectionState(cmd);
                        t.Commit();
                    }
                    conn.CloseIgnoreException();
                }
            }
            catch (Exception ex)
            {
                Log.Info("AddDelimitersToFormulaBook exception", ex);
                throw;
            }
        }

        /// <summary>
        /// Reopens the command's connection only when its state is Closed, with a warning in the
        /// log. Any other state goes straight to ExecuteNonQuery, which then raises its own error.
        /// </summary>
        private static void ExecuteCommandCheckConnectionState(SqlCommand command)
        {
            if (command.Connection.State == System.Data.ConnectionState.Closed)
            {
                Log.Warn("Connection was closed. Trying to open");
                command.Connection.Open();
            }
            command.ExecuteNonQuery();
        }

        private static readonly ILog Log = LogManager.GetLogger(typeof(FormulaSqlAdder));

        /// <summary>
        /// Returns the last non-empty option, checking from option3 down. ("Gloss", "Interior", "")
        /// gives "Interior". When all three are empty, option1 is returned as it is, which may be
        /// null or empty.
        /// </summary>
        private static string LastKnownOption(string option1, string option2, string option3)
        {
            if (!StringUtils.IsEmpty(option3))
            {
                return option3;
            }
            if (!StringUtils.IsEmpty(option2))
            {
                return option2;
            }

            return option1;
        }

        /// <summary>
        /// Writes a product line for a Formula. The product name comes from the matching
        /// ProductOptions entry when there is one, and from the formula's last non-empty option
        /// otherwise.
        /// </summary>
        private static Guid AddProductLineForFormula(Formula formula, IEnumerable<ProductOptions> productOptions, IProductNames productNames, int index, SqlCommand cmd)
        {
            cmd.Parameters.Clear();

            cmd.CommandText = InsertProductLinesSql;
            var productLineID = Guid.NewGuid();
            cmd.Parameters.AddWithValue("@ProductLineId", productLineID);
            cmd.Parameters.AddWithValue("@BaseName", formula.BaseName);

            ProductOptions options;
            try
            {
                // Null options on the formula side are compared as empty strings. An entry with a
                // null option throws when it is checked before a match is found.
                options = productOptions.Where(po => po.Option1.Equals(StringUtils.EmptyStringIfNull(formula.Option1)) &&
                                                     po.Option2.Equals(StringUtils.EmptyStringIfNull(formula.Option2)) &&
                                                     po.Option3.Equals(StringUtils.EmptyStringIfNull(formula.Option3))).FirstOrDefault();
            }
            catch (NullReferenceException)
            {
                // A null reference during the search is treated the same as finding no match, so
                // the name falls back to LastKnownOption.
                options = null;
            }

            // Option1 is bound as it is. Option2 and Option3 become DBNull when they are null or
            // empty.
            cmd.Parameters.AddWithValue("@Option1", formula.Option1);
            if (!StringUtils.IsEmpty(formula.Option2))
            {
                cmd.Parameters.AddWithValue("@Option2", formula.Option2);
            }
            else
            {
                cmd.Parameters.AddWithValue("@Option2", DBNull.Value);
            }
            if (!StringUtils.IsEmpty(formula.Option3))
            {
                cmd.Parameters.AddWithValue("@Option3", formula.Option3);
            }
            else
            {
                cmd.Parameters.AddWithValue("@Option3", DBNull.Value);
            }
            cmd.Parameters.AddWithValue("@ProductLineIndex", index);

            // A null name from either source is stored as an empty string, so ProductName is never
            // NULL.
            string productName = options != null ? productNames.GetProductNameFor(options.GetSelections()) : LastKnownOption(formula.Option1, formula.Option2, formula.Option3);
            if (productName == null)
            {
                productName = "";
            }

            cmd.Parameters.AddWithValue("@ProductName", productName);
            ExecuteCommandCheckConnectionState(cmd);

            return productLineID;
        }

        /// <summary>
        /// Inserts the formulas of each color item, batching by color item. Unlike the other
        /// overload, a failure is logged and rethrown, and the formula book's delimiter row is
        /// written from the first formula found.
        /// </summary>
        public void AddFormulas(Guid formulaBookId, IList<IColorItem> colorItems,
                                IDictionary<IColorItem, IList<Formula>> allFormulas, List<ProductOptions> productOptions, IProductNames productNames)
        {
            bool delimitersAddedForFormulaBook = false;
            int totalColorItems = 0;
            int totalColors = colorItems.Count;
            _colorKeys = new Dictionary<string, Guid>();

            using (var conn = new SqlConnection(_connectionString))
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    SqlTransaction t = conn.BeginTransaction();
                    cmd.Transaction = t;

                    try
                    {
                        int transactionCounter = 0;

                        foreach (IColorItem colorItem in colorItems)
                        {
                            if (Log.IsDebugEnabled)
                            {
                                Log.Debug("Adding coloritem " + colorItem.Name + " " + colorItem.Number);
                            }

                            Guid colorID = AddColor(colorItem.Name, colorItem.Number, cmd);

                            int productLineIndex = 0;
                            // The indexer throws when a color item has no entry in allFormulas,
                            // and that aborts the current batch.
                            IList<Formula> formulas = allFormulas[colorItem];
                            int counter = 0;

                            foreach (Formula formula in formulas)
                            {
                                // The delimiter row is written once per call, from the first
                                // formula of the first color that has any. When no color has a
                                // formula, no delimiter row is written.
                                if (!delimitersAddedForFormulaBook)
                                {
                                    AddDelimitersToFormulaBook(formulaBookId, formula, cmd);
                                    delimitersAddedForFormulaBook = true;
                                }

                                // The index is pre-incremented and restarts for every color, so a
                                // color's product lines are numbered 1, 2, 3 and so on, whereas
                                // the other overload starts at 0.
                                Guid productLineID = AddProductLineForFormula(formula, productOptions, productNames, ++ productLineIndex, cmd);
                                Guid formulaID = AddFormula(colorID, productLineID, formulaBookId, formula, cmd);
                                AddAllowedCansizesForFormula(formula.MisFlags, formulaID, cmd);
                                // With a null colorant list, the swatch comes from the pigment's
                                // own RGB when its color square is visible, and is white
                                // otherwise.
                                AddColorantQuantites(formula.PigmentQuantities, formulaID, null, cmd);

                                if (Log.IsDebugEnabled)
                                {
                                    Log.DebugFormat("Added formula {0} of {1}", ++ counter, formulas.Count);
                                }
                            }

                            ++ transactionCounter;
                            ++ totalColorItems;

                            if (Log.IsDebugEnabled)
                            {
                                Log.DebugFormat("Added color {0} of {1}", totalColorItems, totalColors);
                            }

                            // Commits after every 5000 color items, together with all of their
                            // formulas, and continues in a fresh transaction on the same command.
                            if (transactionCounter >= TransactionSize)
                            {
                                Log.Info("Commiting formulas: " + totalColorItems + " records so far.");
                                transactionCounter = 0;
                                t.Commit();
                                t = conn.BeginTransaction();
                                cmd.Transaction = t;
                            }
                        }

                        t.Commit();
                    }
                    catch (Exception ex)
                    {
                        // Batches already committed stay in place. The exception is rethrown after
                        // the current batch is left uncommitted.
                        Log.Warn(String.Format("AddFormulas: After {0} recordsd were added.", totalColorItems), ex);
                        throw;
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
                conn.CloseIgnoreException();
            }
        }
    }
}
