/*
 * Writes a color formula book into SQL Server tables: the database record, can sizes, display
 * delimiters, color collections, colors with reflectance curves, bases, product lines, formulas
 * with their allowed cans and colorant amounts, formulation info files and UPC barcodes. Most
 * inserts end with SELECT CAST(SCOPE_IDENTITY() AS INT), and the new id goes into a per-instance
 * dictionary keyed by a natural key, so a repeated collection, color, base, colorant or product
 * line reuses its first row. The bulk loaders share one SqlCommand and one transaction, and they
 * commit every TransactionSize items. Can sizes, the database record, delimiters and UPC data each
 * use their own short-lived connection. AddCansizes has to run before formulas are added, because
 * native and allowed can ids are read from _canSizes. The converter-data AddFormulas builds the
 * _formulaScaler that the colorant code uses for very small amounts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using ColorLibWrapper.ColorSpace;
using log4net;
using RaimaNet.Dao;
using SoldaTix;
using SoldaTix.BaseBarcode;
using SoldaTix.CanSizes;
using SoldaTix.Fandeck;
using SoldaTix.Formulation;
using SoldaTix.ProductNames;
using SoldaTix.ProductOptions;
using SoldaTix.Utility;
using GalsaRio.ProductNames;
using EvreRo.BaseBarcode;
using ReflectanceValue = SoldaTix.ReflectanceValue;

namespace GalsaRio.MelbeZa
{
    /// <summary>
    /// The id caches live as long as the instance, so rows inserted by one call are reused by later
    /// calls. This holds unless a method clears the matching cache first, as ResetDatabaseIDs, the
    /// list AddFormulas and AddFandeckColors each do for different subsets.
    /// </summary>
    internal class FormulaSqlAdderVersion2 : IFormulaSqlAdderSchema2
    {
        /// <summary>
        /// Created by both constructors. It is read only when AddUPCValuesFromBaseBarcodesXml
        /// builds the XML barcode reader.
        /// </summary>
        private readonly IBaseBarcodeReaderFactory _baseBarcodeReaderFactory;

        /// <summary>
        /// Written into the SchemaVersion column of the MELBEZADATABASE row by AddDatabase, and
        /// repeated in its log lines.
        /// </summary>
        private const int SchemaVersion = 2;
        /// <summary>
        /// Number of items a bulk loop processes in one transaction before it commits and starts a
        /// new one. A smaller value saves work to disk more often, at the cost of more commits.
        /// </summary>
        private const int TransactionSize = 5000;
        /// <summary>
        /// Statements ending in SELECT CAST(SCOPE_IDENTITY() AS INT) return the new identity as an
        /// int through ExecuteScalar, which is why their callers cast the result straight to int.
        /// SCOPE_IDENTITY is limited to the current batch, so a trigger inserting elsewhere does
        /// not change the id returned.
        /// </summary>
        private const string InsertProductLinesSql = "INSERT INTO PRODUCTLINES (Option1,Option2,Option3,ProductName,BaseId) VALUES " +
        "(@Option1,@Option2,@Option3,@ProductName,@BaseId); SELECT  CAST(SCOPE_IDENTITY() AS INT);";
        private const string InsertColorCollectionsSql = "INSERT INTO COLORCOLLECTIONS (CollectionName) VALUES " +
         "(@CollectionName); SELECT  CAST(SCOPE_IDENTITY() AS INT)";
        private const string InsertBaseSql = "INSERT INTO BASES (BaseName,DisplayName,CalsetName) VALUES " +
        "(@BaseName,@DisplayName,@CalsetName); SELECT  CAST(SCOPE_IDENTITY() AS INT)";
        private const string InsertColorSql = "INSERT INTO COLORS (ColorName,ColorNumber,CollectionId,BarCode,UseForSearchAndCorrect,UseForLookup) VALUES " +
         "(@ColorName,@ColorNumber,@CollectionId,@BarCode,@UseForSearchAndCorrect,@UseForLookup); SELECT  CAST(SCOPE_IDENTITY() AS INT);";
        private const string InsertColorantSql = "INSERT INTO COLORANTS (ColorantName,R,G,B) VALUES " +
           "(@ColorantName,@R,@G,@B); SELECT  CAST(SCOPE_IDENTITY() AS INT);";
        private const string InsertFormulaSql = "INSERT INTO FORMULAS (ColorId,NativeCanSizeId,MessageId,ProductLineId,ProductLineIndex) VALUES " +
         "(@ColorId,@NativeCanSizeId,@MessageId,@ProductLineId,@ProductLineIndex); SELECT  CAST(SCOPE_IDENTITY() AS INT);";
        /// <summary>
        /// This and the allowed-can, file, delimiter and reflectance-value inserts return no id.
        /// They are run with ExecuteNonQuery or through the non-returning helper.
        /// </summary>
        private const string InsertColorantQuantitiesSql = "INSERT INTO COLORANTQUANTITIES (FormulaId,ColorantId,MajorAmount,MinorAmount,SubMinorAmount,SubSubMinorAmount) " +
         "VALUES (@FormulaId,@ColorantId,@MajorAmount,@MinorAmount,@SubMinorAmount,@SubSubMinorAmount)";
        private const string InsertAllowedCanSizesSql = "INSERT INTO ALLOWEDCANSIZES (FormulaId,CanSizeId) VALUES " +
           "(@FormulaId,@CanSizeId)";
        private const string InsertCanSizeSql = "INSERT INTO CANSIZES (CanName,CanVolume,CanIndex,IsDefault,ShortName) VALUES " +
         "(@CanName,@CanVolume,@CanIndex,@IsDefault,@ShortName); SELECT  CAST(SCOPE_IDENTITY() AS INT);";
        private const string InsertFormulationInfoFilesSql = "INSERT INTO FORMULATIONINFOFILES (Filename,FileContents, SpectroModel) VALUES " +
            "(@Filename,@FileContents, @SpectroModel)";
        private const string InsertDelimitersSql = "INSERT INTO DELIMITERS (MajorUnit,MajorPrefix,MajorSuffix,MajorTitle,MinorUnit,MinorPrefix,MinorSuffix,MinorTitle," +
                                                   "SubMinorUnit,SubMinorPrefix,SubMinorSuffix,SubMinorTitle,SubSubMinorUnit,SubSubMinorPrefix,SubSubMinorSuffix,SubSubMinorTitle," +
                                                   "TerminationString) VALUES " +
                                                   "(@MajorUnit,@MajorPrefix,@MajorSuffix,@MajorTitle,@MinorUnit,@MinorPrefix,@MinorSuffix,@MinorTitle," +
                                                   "@SubMinorUnit,@SubMinorPrefix,@SubMinorSuffix,@SubMinorTitle,@SubSubMinorUnit,@SubSubMinorPrefix," +
                                                   "@SubSubMinorSuffix,@SubSubMinorTitle,@TerminationString)";
        /// <summary>
        /// Returns the new database row id, which AddDatabase passes back to its caller.
        /// </summary>
        private const string InsertMelbeZaDatabaseSql = @"INSERT INTO MELBEZADATABASE (DatabaseName, DatabasePartNumber, DatabaseVersion, DatabasePath, SchemaVersion) VALUES (@DatabaseName, @DatabasePartNumber, @DatabaseVersion, @DatabasePath, @SchemaVersion); SELECT  CAST(SCOPE_IDENTITY() AS INT);";

        /// <summary>
        /// Header row per color and geometry. Its returned id becomes the ReflectanceId of every
        /// row inserted by InsertReflectanceValuesSql.
        /// </summary>
        private const string InsertReflectancesSql = "INSERT INTO REFLECTANCES (ColorId, Geometry, Instrument) VALUES " +
                                                    "(@ColorId, @Geometry, @Instrument); SELECT  CAST(SCOPE_IDENTITY() AS INT);";
        private const string InsertReflectanceValuesSql = "INSERT INTO REFLECTANCEVALUES (ReflectanceId, Wavelength, Value) VALUES " +
                                                         "(@ReflectanceId, @Wavelength, @Value)";

        /// <summary>
        /// UPCSET ids are returned to the caller and then used as the SetId of each UPCVALUES row.
        /// The identity selected by the UPCVALUES insert is discarded by every caller.
        /// </summary>
        private const string InsertUPCSetSql = "INSERT INTO UPCSET (SetName, IsDefault) VALUES (@SetName, @IsDefault); SELECT  CAST(SCOPE_IDENTITY() AS INT);";
        private const string InsertUPCValuesSql = "INSERT INTO UPCVALUES (SetId, ProductId, CanSize, UPCCode) VALUES (@SetId, @ProductId, @CanSize, @UPCCode); SELECT  CAST(SCOPE_IDENTITY() AS INT);";
        private readonly string _connectionString;

        private static readonly ILog Log = LogManager.GetLogger(typeof(FormulaSqlAdderVersion2));
        /// <summary>
        /// Built only by the converter-data AddFormulas from the four delimiter unit values.
        /// AddColorantQuantites hands it to pigments whose amounts are too small, so they can be
        /// rescaled.
        /// </summary>
        private FormulaScaler _formulaScaler;
        /// <summary>
        /// Keyed by color name followed by color number, for example "Red"+"12" gives "Red12".
        /// Values are COLORS ids.
        /// </summary>
        private readonly Dictionary<string, int> _colorsToColorIDs;
        /// <summary>
        /// Keyed by pigment name, with COLORANTS ids as values. It is filled only by AddColorant.
        /// </summary>
        private readonly Dictionary<string, int> _colorantsToColorantIDs;
        /// <summary>
        /// Keyed by the collection name after the empty-name fallback to the database name.
        /// </summary>
        private readonly Dictionary<string, int> _collectionsToCollectionIDs;
        /// <summary>
        /// Keyed by CreateBaseKey, the plain concatenation of base name, display name and calset
        /// name.
        /// </summary>
        private readonly Dictionary<string, int> _basesToBaseIDs;
        /// <summary>
        /// Maps a can's number (its CanIndex) to its name and CANSIZES id. AddCanSize fills it, and
        /// the allowed-can mask and CansizeIDFor read it.
        /// </summary>
        private readonly Dictionary<int, CanNameId2> _canSizes;
        /// <summary>
        /// Lookups depend on how UniqueProductLines defines equality and hashing over its BaseName
        /// and ProductName.
        /// </summary>
        private readonly Dictionary<UniqueProductLines, int> _productLinesToIDs;
        /// <summary>
        /// Null when the single-argument constructor is used. UpdateBusyText and the converter
        /// AddFormulas check for that before firing.
        /// </summary>
        private readonly GenericEventWithIntHandler _onSaveProgressPercentChanged;
        private readonly GenericEventWithStringHandler _onBusyTextChanged;
        /// <summary>
        /// Color id to the geometries already written for it during AddFandeckColors, so one
        /// geometry per color is inserted at most once per run.
        /// </summary>
        private readonly Dictionary<int, List<EGeometry>> _colorIDsToReflectanceGeometries;
        /// <summary>
        /// Amounts below this are treated as nothing to dispense by IsInvalidPigment.
        /// </summary>
        private const double TooSmallAmountToDispense = 0.00000001;
        /// <summary>
        /// Leaves both progress events null. Use the three-argument constructor when callers need
        /// progress reporting.
        /// </summary>
        public FormulaSqlAdderVersion2(string connectionString)
        {
            _connectionString = connectionString;
            _canSizes = new Dictionary<int, CanNameId2>();
            _colorsToColorIDs = new Dictionary<string, int>();
            _colorantsToColorantIDs = new Dictionary<string, int>();
            _collectionsToCollectionIDs = new Dictionary<string, int>();
            _colorIDsToReflectanceGeometries = new Dictionary<int, List<EGeometry>>();
            _basesToBaseIDs = new Dictionary<string, int>();
            _productLinesToIDs = new Dictionary<UniqueProductLines, int>();
            _baseBarcodeReaderFactory = new BaseBarcodeReaderFactory();
        }

        /// <summary>
        /// Same setup as the other constructor, plus the two progress callbacks that the bulk
        /// loaders fire every seventh item.
        /// </summary>
        public FormulaSqlAdderVersion2(string connectionString, GenericEventWithIntHandler onSaveProgressPercentChanged, GenericEventWithStringHandler onBusyTextChanged)
        {
            _onSaveProgressPercentChanged = onSaveProgressPercentChanged;
            _onBusyTextChanged = onBusyTextChanged;
            _connectionString = connectionString;
            _canSizes = new Dictionary<int, CanNameId2>();
            _colorsToColorIDs = new Dictionary<string, int>();
            _colorantsToColorantIDs = new Dictionary<string, int>();
            _collectionsToCollectionIDs = new Dictionary<string, int>();
            _colorIDsToReflectanceGeometries = new Dictionary<int, List<EGeometry>>();
            _basesToBaseIDs = new Dictionary<string, int>();
            _productLinesToIDs = new Dictionary<UniqueProductLines, int>();
            _baseBarcodeReaderFactory = new BaseBarcodeReaderFactory();
        }

        /// <summary>
        /// Forwards status text to the busy-text handler, and does nothing when no handler was
        /// passed.
        /// </summary>
        private void UpdateBusyText(string txt)
        {
            if (_onBusyTextChanged != null)
            {
                _onBusyTextChanged.FireEvent(txt);
            }
        }

        /// <summary>
        /// Writes formulas for items without a color collection, which the converter AddFormulas
        /// skips. It uses its own connection and no transaction, so each insert commits by itself.
        /// It writes the product line, formula and allowed cans, but no colorant quantities.
        /// </summary>
        public void AddFormulaLinkingRows(IMelbezaDatabaseConverterData melbezaDatabaseConverterData, IProductNamesCollector productOptions)
        {
            using (var con = new SqlConnection(_connectionString))
            {
                con.Open();
                using (var cmd=con.CreateCommand())
                {
                    var formulaCounter = 0;
                    foreach (var data in melbezaDatabaseConverterData.MelbezaDatabaseColors)
                    {
                        // Only items with no color collection are handled here. They get formulas
                        // with ColorId -1 and a running index shared across all of them.
                        if (data.FormulaColorItem.ColorCollectionItem == null)
                        {
                            // Shares the product line and base caches with AddFormulas, so a line
                            // created there is reused here, and the reverse.
                            var productLineId = AddProductLineForFormula(data.FormulaColorItem, productOptions, cmd);
                            // The post-increment gives the first such formula index 0, the next 1,
                            // and so on across every collection-less item in this call.
                            var formulaId = AddFormula(-1, productLineId, data.FormulaColorItem, melbezaDatabaseConverterData.CanNameVolumeList, formulaCounter++, cmd);

                            if (data.CanSizeIndexs == null)
                            {
                                // With no explicit index list, the bit mask is mapped through
                                // _canSizes to CANSIZES ids.
                                AddAllowedCansizesForFormula((short) data.CanSizeBitMask, formulaId, cmd);
                            }
                            else
                            {
                                AddAllowedCansizesForFormula(data.CanSizeIndexs, formulaId, cmd);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears the ID caches so the next batch inserts fresh rows instead of reusing ids from an
        /// earlier database. Bases and can sizes are not cleared here.
        /// </summary>
        public void ResetDatabaseIDs()
        {
            _colorsToColorIDs.Clear();
            _colorantsToColorantIDs.Clear();
            _collectionsToCollectionIDs.Clear();
            _productLinesToIDs.Clear();
        }


        /// <summary>
        /// Loads every item that has a color collection inside batched transactions. It returns
        /// false on any exception instead of throwing, and batches committed before the failure
        /// stay in the database. Progress is reported from 50 to 100 percent.
        /// </summary>
        public bool AddFormulas(IMelbezaDatabaseConverterData melbezaDatabaseConverterData, IProductNamesCollector productOptions, IDatabase database)
        {
            var formulasAdded = 0;
            var totalItemsToAdd = melbezaDatabaseConverterData.MelbezaDatabaseColors.Count;
            var msg = string.Format(Properties.Strings.InsertingXFormulasColorAndProducts, totalItemsToAdd);
            Log.Info(msg);
            UpdateBusyText(msg);
            try
            {
                // Rounding is turned off, so rescaled amounts are left as computed. The integer
                // truncation happens later when the quantities are stored.
                _formulaScaler = new FormulaScaler(melbezaDatabaseConverterData.DelimiterSettings.MajorVal,
                                                melbezaDatabaseConverterData.DelimiterSettings.MinorVal,
                                                melbezaDatabaseConverterData.DelimiterSettings.SubMinorVal,
                                                melbezaDatabaseConverterData.DelimiterSettings.SubSubMinorVal) { IsUsingFormulaRounding = false };
                using (var con = new SqlConnection(_connectionString))
                {
                    con.Open();
                    using (var cmd = con.CreateCommand())
                    {
                        // Every helper below writes through this cmd, so their inserts join this
                        // transaction. The exception is can sizes created by CansizeIDFor, which
                        // use their own connection.
                        var trans = con.BeginTransaction();
                        cmd.Transaction = trans;
                        try
                        {
                            var previousCount = 0;

                            // Local to this call, so ProductLineIndex counts only the formulas
                            // added for a color during this call, starting at 0 again on each
                            // call.
                            var colorIdsToColorTintNumber = new Dictionary<int, int>();
                            foreach (var item in melbezaDatabaseConverterData.MelbezaDatabaseColors)
                            {
                                if (item.FormulaColorItem.ColorCollectionItem != null)
                                {
                                    var f = item.FormulaColorItem;
                                    var colorItem = f.ColorCollectionItem;
                                    // Returns the cached id when the collection name was seen
                                    // before, so many colors share one COLORCOLLECTIONS row.
                                    var colId = AddColorCollection(colorItem.ColorCollection, database.Name, cmd);
                                    // A color repeated with the same name and number returns its
                                    // cached id. Several formulas then hang off one color row, and
                                    // its reflectances are written only once.
                                    var clrId = AddColor(colorItem.Name, colorItem.Number, colId, colorItem.BarCode, item.UseForSearchAndCorrect, item.UseForLookup, colorItem.Reflectances, cmd);

                                    // The first formula for a color gets index 0, and each later
                                    // one for the same color gets the next number. This index is
                                    // stored as ProductLineIndex.
                                    if (colorIdsToColorTintNumber.ContainsKey(clrId))
                                    {
                                        colorIdsToColorTintNumber[clrId] = colorIdsToColorTintNumber[clrId] + 1;
                                    }
                                    else
                                    {
                                        colorIdsToColorTintNumber.Add(clrId, 0);
                                    }
                                    // Can insert a BASES row and a PRODUCTLINES row the first time
                                    // a base display name and product pair is seen.
                                    var productId = AddProductLineForFormula(f, productOptions, cmd);
                                    var formulaId = AddFormula(clrId, productId, f, melbezaDatabaseConverterData.CanNameVolumeList,
                                                               colorIdsToColorTintNumber[clrId], cmd);
                                    // Explicit can indexes take precedence over the bit mask when
                                    // both exist.
                                    if (item.CanSizeIndexs == null)
                                    {
                                        AddAllowedCansizesForFormula((short)item.CanSizeBitMask, formulaId, cmd);
                                    }
                                    else
                                    {
                                        AddAllowedCansizesForFormula(item.CanSizeIndexs, formulaId, cmd);
                                    }
                                    // Passes the converter's colorant list, so colorant RGB values
                                    // come from that list when it has a usable entry.
                                    AddColorantQuantites(f.PigmentQuantityList, formulaId, melbezaDatabaseConverterData.ColorantValueList, cmd);

                                    previousCount++;
                                    formulasAdded++;
                                    // Progress covers the second half of the bar, from 50 to 100.
                                    // For example, 35 of 70 done gives 35/70*50+50 = 75. It is
                                    // reported only every 7th record to limit event traffic. An
                                    // empty list never reaches this point, so no division by zero
                                    // occurs.
                                    var progressPercent = ((formulasAdded / (float)totalItemsToAdd) * 50) + 50;
                                    if (formulasAdded % 7 == 0)
                                    {
                                        // The single-argument constructor leaves these events
                                        // null, so they are fired only when set.
                                        if (_onSaveProgressPercentChanged != null)
                                        {
                                            _onSaveProgressPercentChanged.FireEvent((int)progressPercent);
                                        }
                                        UpdateBusyText(string.Format(Properties.Strings.AddingRecordXofY, formulasAdded, totalItemsToAdd));
                                    }
                                    // Every 5000 records the work is committed and a new
                                    // transaction is started. A later failure then loses only the
                                    // current batch, and earlier batches stay saved.
                                    if (previousCount >= TransactionSize)
                                    {
                                        Log.Info(string.Format("Commiting formulas: {0} records so far.", formulasAdded));
                                        previousCount = 0;
                                        trans.Commit();
                                        trans = con.BeginTransaction();
                                        cmd.Transaction = trans;
                                    }
                                }
                            }
                            // Commits the last, partial batch. With no items, this commits an
                            // empty transaction.
                            trans.Commit();
                        }
                        catch(Exception exc)
                        {
                            Log.Warn(string.Format("AddFormulas: After {0} records were added.", formulasAdded), exc);
                            return false;
                        }
                        finally
                        {
                            con.Close();
                        }

                    }

                    con.CloseIgnoreException();
                }
            }
            catch (Exception ex)
            {
                Log.Warn(string.Format("An exception occured in AddFormuals. {0} records were added.", formulasAdded), ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Called by AddColor only when the color row is new. Null entries are skipped, and each
        /// remaining reflectance gets one header row followed by its values.
        /// </summary>
        private static void AddReflectances(IEnumerable<Reflectance> reflectances, int colorId, SqlCommand cmd)
        {
            foreach (var reflectance in reflectances.Where(x => x!=null))
            {
                cmd.Parameters.Clear();
                cmd.CommandText = InsertReflectancesSql;
                cmd.Parameters.AddWithValue("@ColorId", colorId);
                cmd.Parameters.AddWithValue("@Geometry", (short) reflectance.Geometry);
                // A missing instrument name is stored as SQL NULL rather than as an empty string.
                cmd.Parameters.AddWithValue("@Instrument", (object)reflectance.InstrumentName ?? DBNull.Value);
                var reflectanceId = (int) ExecuteCommandCheckConnectionStateReturnResult(cmd);

                AddReflectanceValues(reflectance, reflectanceId, cmd);
            }
        }

        /// <summary>
        /// One REFLECTANCEVALUES row per wavelength. An empty value list leaves a header row with
        /// no values.
        /// </summary>
        private static void AddReflectanceValues(Reflectance reflectance, int reflectanceId, SqlCommand cmd)
        {
            foreach (var value in reflectance.ReflectanceValues)
            {
                cmd.Parameters.Clear();
                cmd.CommandText = InsertReflectanceValuesSql;
                cmd.Parameters.AddWithValue("@ReflectanceId", reflectanceId);
                cmd.Parameters.AddWithValue("@Wavelength", value.Wavelength);
                cmd.Parameters.AddWithValue("@Value", value.Value);
                ExecuteCommandCheckConnectionState(cmd);
            }
        }

        /// <summary>
        /// An empty collection name falls back to the database name. Collections are deduplicated
        /// by the resulting name.
        /// </summary>
        private int AddColorCollection(string colorCollection, string databaseName, SqlCommand cmd)
        {
            var collectionName = colorCollection;
            if (StringUtils.IsEmpty(colorCollection))
            {
                collectionName = databaseName;
            }
            if (IsCollectionAlreadyAdded(collectionName))
            {
                return GetExistingCollectionID(collectionName);
            }
            
            // Reached only for a name not yet cached. The row is inserted and then cached, so a
            // failed insert leaves the cache unchanged.
            cmd.Parameters.Clear();
            cmd.CommandText = InsertColorCollectionsSql;
            cmd.Parameters.AddWithValue("@CollectionName", collectionName);
            var collectionID = (int)ExecuteCommandCheckConnectionStateReturnResult(cmd);
            _collectionsToCollectionIDs.Add(collectionName, collectionID);
            return collectionID;
        }

        /// <summary>
        /// Returns the BASES id for the three-part key, inserting a row only on the first sight of
        /// that key.
        /// </summary>
        private int AddBase(string baseName, string displayName, string calsetName, SqlCommand cmd)
        {
            // The key is the plain concatenation of the three parts, so ("AB","C",x) and
            // ("A","BC",x) collide and share one id.
            var baseKey = CreateBaseKey(baseName, displayName, calsetName);

            if (IsBaseAlreadyAdded(baseKey))
            {
                return GetExistingBaseID(baseKey);
            }

            // The cache check comes first, so the insert runs at most once per key while the cache
            // lives.
            cmd.Parameters.Clear();
            cmd.CommandText = InsertBaseSql;
            cmd.Parameters.AddWithValue("@BaseName", baseName);
            cmd.Parameters.AddWithValue("@DisplayName", displayName);
            if (StringUtils.IsEmpty(calsetName))
            {
                // The parameter name differs from @CalsetName in the SQL only in case. The
                // case-insensitive default collation would be needed for it to bind.
                cmd.Parameters.AddWithValue("@CalSetName", DBNull.Value);
            }
            else
            {
                cmd.Parameters.AddWithValue("@CalSetName", calsetName);
            }

            var baseId = (int)ExecuteCommandCheckConnectionStateReturnResult(cmd);
            // Cached only after a successful insert, so a failing insert can be retried on the
            // next call.
            _basesToBaseIDs.Add(baseKey, baseId);
            return baseId;
        }

        private int AddColor(string name, string number, int collectionId, string barCode, bool? useForSearchAndCorrect, bool? useForLookup, IEnumerable<Reflectance> reflectances, SqlCommand cmd)
        {
            // Colors are deduplicated by name + number concatenation. Reflectances are written
            // only when the color row is first inserted.
            var colorKey = name + number;

            if (IsColorAlreadyAdded(colorKey))
            {
                return GetExistingColorID(colorKey);
            }

            cmd.Parameters.Clear();
            cmd.CommandText = InsertColorSql;
            cmd.Parameters.AddWithValue("@ColorName", name);
            cmd.Parameters.AddWithValue("@ColorNumber", number);
            cmd.Parameters.AddWithValue("@CollectionId", collectionId);
            // An empty bar code is stored as NULL so that absent codes are uniform in the table.
            if (StringUtils.IsEmpty(barCode))
            {
                cmd.Parameters.AddWithValue("@BarCode", DBNull.Value);
            }
            else
            {
                cmd.Parameters.AddWithValue("@BarCode", barCode);
            }

            // The nullable flags map to NULL when unset. The list loader and fandeck import pass
            // null, so their colors have NULL in both flag columns.
            if (!useForSearchAndCorrect.HasValue)
            {
                cmd.Parameters.AddWithValue("@UseForSearchAndCorrect", DBNull.Value);
            }
            else
            {
                cmd.Parameters.AddWithValue("@UseForSearchAndCorrect", useForSearchAndCorrect.Value);
            }

            if (!useForLookup.HasValue)
            {
                cmd.Parameters.AddWithValue("@UseForLookup", DBNull.Value);
            }
            else
            {
                cmd.Parameters.AddWithValue("@UseForLookup", useForLookup.Value);
            }



            var colorId = (int)ExecuteCommandCheckConnectionStateReturnResult(cmd);
            _colorsToColorIDs.Add(colorKey, colorId);

            // The list loader and fandeck import pass null here. Fandeck reflectances are written
            // separately by AddReflectance, so only converter colors get reflectances through this
            // path.
            if (reflectances != null)
            {
                AddReflectances(reflectances, colorId, cmd);
            }

            return colorId;

        }

       

        private bool IsColorAlreadyAdded(string colorKey)
        {
            return _colorsToColorIDs.ContainsKey(colorKey);
        }

        private bool IsColorantAlreadyAdded(string colorantKey)
        {
            return _colorantsToColorantIDs.ContainsKey(colorantKey);
        }

        private bool IsCollectionAlreadyAdded(string collectionKey)
        {
            return _collectionsToCollectionIDs.ContainsKey(collectionKey);
        }

        private bool IsBaseAlreadyAdded(string baseKey)
        {
            return _basesToBaseIDs.ContainsKey(baseKey);
        }

        /// <summary>
        /// String concatenation treats a null part as empty, so ("W","W",null) gives the key "WW".
        /// That is the key the Formula overload of AddProductLineForFormula produces.
        /// </summary>
        private static string CreateBaseKey(string baseName, string displayName, string calsetName)
        {
            return baseName + displayName + calsetName;
        }

        /// <summary>
        /// Returns -1 when the key is absent. Each caller checks the matching IsAlreadyAdded first,
        /// so these callers never get -1.
        /// </summary>
        private int GetExistingColorID(string colorKey)
        {
            if (_colorsToColorIDs.ContainsKey(colorKey))
                return _colorsToColorIDs[colorKey];
            return -1;
        }

        private int GetExistingColorantID(string colorantKey)
        {
            if (_colorantsToColorantIDs.ContainsKey(colorantKey))
                return _colorantsToColorantIDs[colorantKey];
            return -1;
        }

        private int GetExistingCollectionID(string collectionKey)
        {
            if (_collectionsToCollectionIDs.ContainsKey(collectionKey))
                return _collectionsToCollectionIDs[collectionKey];
            return -1;
        }

        private int GetExistingBaseID(string baseKey)
        {
            if (_basesToBaseIDs.ContainsKey(baseKey))
                return _basesToBaseIDs[baseKey];
            return -1;
        }

        /// <summary>
        /// Returns the PRODUCTLINES id for the item, creating its base and product line on the
        /// first sight of the key. The base row is created lazily, only when a new product line
        /// needs it.
        /// </summary>
        private int AddProductLineForFormula(IFormulaColorItem formulaColorItem, IProductNamesCollector productOptions, SqlCommand cmd)
        {
            // The condensed list is indexed at 0, 1 and 2 below, so it needs at least three
            // entries.
            var options = MenuOptionUtils.GetCondensedOptionList(formulaColorItem.Option1Value, formulaColorItem.Option2Value, formulaColorItem.Option3Value, formulaColorItem.Option4Value);
            // An explicit PaintProduct wins. Otherwise the name is built from the condensed
            // options.
            var product = StringUtils.IsEmpty(formulaColorItem.PaintProduct) ? BuildProductNameFromOptions(options) : formulaColorItem.PaintProduct;
            // Product lines are deduplicated by base display name and product name. The options
            // are not part of the key, so different options with the same product share the first
            // id.
            var productLines = new UniqueProductLines { BaseName = formulaColorItem.BaseDisplayName, ProductName = product };
            if (_productLinesToIDs.ContainsKey(productLines))
            {
                return _productLinesToIDs[productLines];
            }

            var baseId = AddBase(formulaColorItem.BaseIdentifierName, formulaColorItem.BaseDisplayName, formulaColorItem.CalSetName, cmd);
            

            cmd.Parameters.Clear();
            cmd.CommandText = InsertProductLinesSql;

            cmd.Parameters.AddWithValue("@BaseId", baseId);

            // An empty Option1 is stored as the text of DBNull.Value, not as SQL NULL.
            cmd.Parameters.AddWithValue("@Option1", !StringUtils.IsEmpty(options[0]) ? options[0] : DBNull.Value.ToString());
            // Option2 and Option3 become NULL only when null. An empty string is kept as an empty
            // string, unlike Option1, which tests for empty.
            if (options[1] != null)
            {
                cmd.Parameters.AddWithValue("@Option2", options[1]);
            }
            else
            {
                cmd.Parameters.AddWithValue("@Option2", DBNull.Value);
            }
            if (options[2] != null)
            {
                cmd.Parameters.AddWithValue("@Option3", options[2]);
            }
            else
            {
                cmd.Parameters.AddWithValue("@Option3", DBNull.Value);
            }

            cmd.Parameters.AddWithValue("@ProductName", product);
            var productLineId = (int)ExecuteCommandCheckConnectionStateReturnResult(cmd);
            // Cached only after the insert succeeds, so a failed insert is not remembered.
            _productLinesToIDs.Add(productLines, productLineId);
            // The options are registered with the collector only when a new product line row is
            // created.
            productOptions.AddProductOption(options, product);
            return productLineId;
        }

        /// <summary>
        /// Delegates to MenuOptionUtils, so product names built here match the names the menu code
        /// produces for the same options.
        /// </summary>
        private static string BuildProductNameFromOptions(List<string> options)
        {
            return MenuOptionUtils.GetProductName(options);
        }

        /// <summary>
        /// Returns the new FORMULAS id. Callers then use it for the allowed-can and
        /// colorant-quantity rows of the same formula.
        /// </summary>
        private int AddFormula(int colorID, int productLineID, IFormulaColorItem formulaColorItem, IEnumerable<CanNameVolume> canNameVolumeList, int productLineIndex, SqlCommand cmd)
        {
            cmd.Parameters.Clear();
            cmd.CommandText = InsertFormulaSql;
            cmd.Parameters.AddWithValue("@ColorId", colorID);
            // The native can is resolved by name. If the name is absent from canNameVolumeList,
            // the index passed is the list length.
            var canSizeIndex = CansizeIDFor(new CanSize(formulaColorItem.CanSize, "", formulaColorItem.CanVolume, GetCanSizeIndex(formulaColorItem.CanSize, canNameVolumeList)));
            // Stores the CANSIZES id, not the can's position in the list. The position only
            // numbers a can that CansizeIDFor has to create.
            cmd.Parameters.AddWithValue("@NativeCanSizeId", canSizeIndex);
            cmd.Parameters.AddWithValue("@MessageId", formulaColorItem.PopupMessage);
            cmd.Parameters.AddWithValue("@ProductLineId", productLineID);
            cmd.Parameters.AddWithValue("@ProductLineIndex", productLineIndex);
            return (int)ExecuteCommandCheckConnectionStateReturnResult(cmd);
        }

        /// <summary>
        /// The Formula overload takes the can directly from formula.CanSize. It writes MessageID as
        /// text, using the invariant culture so the digits do not depend on the machine's locale.
        /// </summary>
        private int AddFormula(int colorID, int productLineID, Formula formula, int productLineIndex, SqlCommand cmd)
        {
            cmd.Parameters.Clear();
            cmd.CommandText = InsertFormulaSql;
            cmd.Parameters.AddWithValue("@ColorId", colorID);
            cmd.Parameters.AddWithValue("@ProductLineId", productLineID);
            cmd.Parameters.AddWithValue("@NativeCanSizeId", CansizeIDFor(formula.CanSize));
            cmd.Parameters.AddWithValue("@MessageId", formula.MessageID.ToString(CultureInfo.InvariantCulture));
            cmd.Parameters.AddWithValue("@ProductLineIndex", productLineIndex);
            return (int)ExecuteCommandCheckConnectionStateReturnResult(cmd);
        }

        /// <summary>
        /// Writes each given value as CanSizeId directly, without mapping it through _canSizes as
        /// the mask overload does. Callers must pass values that are already CANSIZES ids.
        /// </summary>
        private void AddAllowedCansizesForFormula(IEnumerable<int> canSizeIndexs, int formulaId, SqlCommand cmd)
        {
            foreach (var canSizeIndex in canSizeIndexs)
            {
                cmd.Parameters.Clear();
                cmd.CommandText = InsertAllowedCanSizesSql;
                cmd.Parameters.AddWithValue("@FormulaId", formulaId);
                cmd.Parameters.AddWithValue("@CanSizeId", canSizeIndex);
                ExecuteCommandCheckConnectionState(cmd);
            }
        }

        /// <summary>
        /// Writes one ALLOWEDCANSIZES row per matching entry in _canSizes, using the stored
        /// CANSIZES id. Rows come out in the dictionary's enumeration order.
        /// </summary>
        private void AddAllowedCansizesForFormula(short misFlags, int formulaID, SqlCommand cmd)
        {
            foreach (var item in _canSizes)
            {
                // A mask of zero allows every known can size. Otherwise bit N of the mask allows
                // the can whose index is N. For example, a mask of 5 (binary 101) allows indexes 0
                // and 2. Only cans already in _canSizes are considered, so AddCansizes must run
                // first. An index of 15 or more can never match the short mask except through the
                // zero rule.
                if (misFlags == 0 || ((misFlags >> item.Key) & 1) == 1)
                {
                    cmd.Parameters.Clear();
                    cmd.CommandText = InsertAllowedCanSizesSql;
                    cmd.Parameters.AddWithValue("@FormulaId", formulaID);
                    cmd.Parameters.AddWithValue("@CanSizeId", item.Value.CanId);
                    ExecuteCommandCheckConnectionState(cmd);
                }
            }
        }

        /// <summary>
        /// Counts as invalid when there is no name, or when every unit level is below the dispense
        /// threshold of 1e-8.
        /// </summary>
        private static bool IsInvalidPigment(IPigmentQuantity pq)
        {
            return string.IsNullOrEmpty(pq.PigmentName) ||
                    (pq.MajorAmount < TooSmallAmountToDispense &&
                        pq.MinorAmount < TooSmallAmountToDispense &&
                        pq.SubMinorAmount < TooSmallAmountToDispense &&
                        pq.SubSubMinorAmount < TooSmallAmountToDispense);
        }

        /// <summary>
        /// Pigments with no name are skipped entirely, without a colorant row or a quantity row. A
        /// named pigment gets a colorant row even when no quantity is written.
        /// </summary>
        private void AddColorantQuantites(IEnumerable<IPigmentQuantity> pigmentQuantities, int formulaId, IList<ColorantValue> colorantValueList, SqlCommand cmd)
        {
            foreach (var pq in pigmentQuantities)
            {
                if (!string.IsNullOrEmpty(pq.PigmentName))
                {
                    // A named pigment whose four amounts are all below TooSmallAmountToDispense
                    // gets one chance to be rescaled through _formulaScaler. If it is still too
                    // small, only the colorant row is ensured and no quantity row is written.
                    if (IsInvalidPigment(pq))
                    {
                        // This uses the scaler built in the first AddFormulas overload. If only
                        // the list overload has run, _formulaScaler may still be unset.
                        pq.SetScaler(_formulaScaler);
                        pq.ScaleBy(1);
                        // The colorant is still added, so it appears in COLORANTS even when no
                        // formula dispenses it.
                        if (IsInvalidPigment(pq))
                        {
                            AddColorant(pq, colorantValueList, cmd);
                            continue;
                        }
                    }

                    // Reuses the cached colorant id for a pigment name seen before, so each
                    // quantity row points at one shared COLORANTS row.
                    var colorantId = AddColorant(pq, colorantValueList, cmd);
                    cmd.Parameters.Clear();
                    cmd.CommandText = InsertColorantQuantitiesSql;
                    cmd.Parameters.AddWithValue("@FormulaId", formulaId);
                    cmd.Parameters.AddWithValue("@ColorantId", colorantId);
                    // The amounts are stored as whole numbers. The cast truncates toward zero, so
                    // 2.9 is stored as 2.
                    cmd.Parameters.AddWithValue("@MajorAmount", (int)pq.MajorAmount);
                    cmd.Parameters.AddWithValue("@MinorAmount", (int)pq.MinorAmount);
                    cmd.Parameters.AddWithValue("@SubMinorAmount", (int)pq.SubMinorAmount);
                    cmd.Parameters.AddWithValue("@SubSubMinorAmount", (int)pq.SubSubMinorAmount);
                    // One COLORANTQUANTITIES row per dispensable pigment, in the order the
                    // pigments are listed.
                    ExecuteCommandCheckConnectionState(cmd);
                }
            }
        }

        /// <summary>
        /// Inserts the colorant list on its own connection with no transaction, so each row commits
        /// on its own. The id selected by the insert is discarded, because ExecuteNonQuery is used.
        /// </summary>
        public void AddColorants(IEnumerable<ColorantValue> colorantValueList)
        {
            using (var con = new SqlConnection(_connectionString))
            {
                con.Open();
                foreach (var cv in colorantValueList)
                {
                    // This checks the same cache by colorant id, but the rows inserted here are
                    // never added to the cache. A later AddColorant call can therefore insert the
                    // same name again.
                    if (!IsColorantAlreadyAdded(cv.ColorantId))
                    {
                        using (var cmd = con.CreateCommand())
                        {
                            cmd.CommandText = InsertColorantSql;
                            cmd.Parameters.AddWithValue("@ColorantName", cv.ColorantId);
                            cmd.Parameters.AddWithValue("@R", cv.R);
                            cmd.Parameters.AddWithValue("@G", cv.G);
                            cmd.Parameters.AddWithValue("@B", cv.B);
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the COLORANTS id for the pigment name, inserting a row with a chosen RGB only on
        /// the first sight of the name.
        /// </summary>
        private int AddColorant(IPigmentQuantity pigmentQuantity, IEnumerable<ColorantValue> colorantValueList, SqlCommand cmd)
        {
            // Colorants are deduplicated by pigment name for as long as this instance's cache
            // lives.
            var key = pigmentQuantity.PigmentName;

            if (IsColorantAlreadyAdded(key))
            {
                return GetExistingColorantID(key);
            }

            cmd.Parameters.Clear();
            cmd.CommandText = InsertColorantSql;
            cmd.Parameters.AddWithValue("@ColorantName", pigmentQuantity.PigmentName);
            // RGB is chosen in this order: a list entry with no negative channel, then the
            // pigment's own RGB when its square is visible, then white (255,255,255). The pigment
            // RGB is used only when no list was passed, even if the list has no match.
            var validBuildinColorantRGBColorOverride = false;
            if (colorantValueList != null)
            {
                // Matches the pigment name with ordinary string equality, which is case-sensitive,
                // and takes the first match in list order.
                var colorantValue = colorantValueList.FirstOrDefault(c => c.ColorantId == pigmentQuantity.PigmentName);
                if (colorantValue != null && !AreEmptyColorantRGBs(colorantValue))
                {
                    validBuildinColorantRGBColorOverride = true;
                    cmd.Parameters.AddWithValue("@R", colorantValue.R);
                    cmd.Parameters.AddWithValue("@G", colorantValue.G);
                    cmd.Parameters.AddWithValue("@B", colorantValue.B);
                }
            }
            else if (pigmentQuantity.IsColorSquareVisible)
            {
                validBuildinColorantRGBColorOverride = true;
                cmd.Parameters.AddWithValue("@R", pigmentQuantity.RGB.R);
                cmd.Parameters.AddWithValue("@G", pigmentQuantity.RGB.G);
                cmd.Parameters.AddWithValue("@B", pigmentQuantity.RGB.B);
            }

            if (!validBuildinColorantRGBColorOverride)
            {
                cmd.Parameters.AddWithValue("@R", 255);
                cmd.Parameters.AddWithValue("@G", 255);
                cmd.Parameters.AddWithValue("@B", 255);
            }
            // Each of the three RGB branches adds @R, @G and @B exactly once, so the statement
            // always has all its parameters.
            var colorantId = (int)ExecuteCommandCheckConnectionStateReturnResult(cmd);
            _colorantsToColorantIDs.Add(key, colorantId);
            return colorantId;
        }

        /// <summary>
        /// For example, (-1, 0, 0) counts as empty, and (0, 0, 0) is a usable black.
        /// </summary>
        private static bool AreEmptyColorantRGBs(ColorantValue colorantValue)
        {
            // A negative channel marks the list entry as having no usable RGB.
            return colorantValue.R < 0 || colorantValue.G < 0 || colorantValue.B < 0;
        }

        /// <summary>
        /// Returns the CANSIZES id for a can, creating the can when its name is unknown.
        /// </summary>
        private int CansizeIDFor(ICanSize canSize)
        {
            // Looks up the can by name, ignoring case, among those already added. An unknown name
            // inserts a new CANSIZES row on a separate connection outside the caller's
            // transaction. That row stays even if the caller's batch is later rolled back. When its
            // number is already taken (another can missing from the can list gets the same list
            // length), it is numbered after the highest can added.
            var value = _canSizes.Values.FirstOrDefault(value1 => StringUtils.EqualsIgnoreCase(value1.CanName, canSize.Name));
            if (value != null)
            {
                return value.CanId;
            }
            // For example, with can numbers 0, 1 and 2 already added and an unknown can numbered
            // 2, the number taken is 2 and the new can gets 3. An unknown can numbered 5 keeps 5.
            return AddCanSize(_canSizes.ContainsKey(canSize.Number) ? _canSizes.Keys.Max() + 1 : canSize.Number, canSize.Name, canSize.ShortName, canSize.Volume, false);
        }


        private static int GetCanSizeIndex(string canSize, IEnumerable<CanNameVolume> canSizeList)
        {
            // Returns the position of the first can whose name matches, ignoring case. If no name
            // matches, it returns the list length, which is one past the last valid index. With
            // cans [A, B, C], "b" gives 1 and "D" gives 3.
            return canSizeList.TakeWhile(can => !StringUtils.EqualsIgnoreCase(can.Name, canSize)).Count();
        }

        /// <summary>
        /// Inserts one MELBEZADATABASE row on its own connection and returns its id. Errors are
        /// logged and rethrown to the caller.
        /// </summary>
        public int AddDatabase(IDatabase database)
        {
            Log.Info(string.Format("Adding MelbeZa Database record for database: Name[{0}] Part[{1}] Version[{2}] using Schema Version [{3}]",
                                   database.Name, database.Part, database.Version, SchemaVersion));
            try
            {
                int id;
                using (var con = new SqlConnection(_connectionString))
                {
                    // The pool is cleared before the insert so the connection is opened fresh
                    // rather than reused from the pool.
                    SqlConnection.ClearPool(con);
                    using (var cmd = new SqlCommand(InsertMelbeZaDatabaseSql, con))
                    {
                        con.Open();
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@DatabaseName", database.Name);
                        cmd.Parameters.AddWithValue("@DatabasePartNumber", database.Part);
                        cmd.Parameters.AddWithValue("@DatabaseVersion", database.Version);
                        cmd.Parameters.AddWithValue("@DatabasePath", database.Path);
                        cmd.Parameters.AddWithValue("@SchemaVersion", SchemaVersion);
                        // ExecuteScalar returns the identity selected at the end of
                        // InsertMelbeZaDatabaseSql.
                        id = (int) cmd.ExecuteScalar();
                        con.CloseIgnoreException();
                    }
                }
                Log.Info(string.Format(
                    "Finished adding MelbeZa Database record for database: Name[{0}] Part[{1}] Version[{2}] using Schema Version [{3}]",
                    database.Name, database.Part, database.Version, SchemaVersion));
                return id;
            }
            catch (Exception ex)
            {
                Log.Error("AddFormulaBook exception", ex);
                throw;
            }
        }

        /// <summary>
        /// Cans added before a failure stay in the table and in _canSizes, because each AddCanSize
        /// commits by itself. The exception is logged and rethrown.
        /// </summary>
        public void AddCansizes(List<ICanSize> cansizes, int defaultCanSizeIndex)
        {
            Log.Info(string.Format("Adding {0} cansizes to database", cansizes.Count));
            try
            {
                // The map is cleared before re-adding so that allowed-can lookups and CansizeIDFor
                // see only this batch of cans.
                _canSizes.Clear();
                foreach (var cs in cansizes)
                {
                    // Only the can whose Number equals defaultCanSizeIndex is flagged as the
                    // default. If no can matches, none is flagged.
                    AddCanSize(cs.Number, cs.Name, cs.ShortName, cs.Volume, cs.Number == defaultCanSizeIndex);
                }
            }
            catch (Exception ex)
            {
                Log.Error("AddCansizes exception", ex);
                throw;
            }
            Log.Info(string.Format("{0} total cansizes added.", cansizes.Count));
        }

        /// <summary>
        /// Each call opens its own connection and commits immediately. It also records number -&gt;
        /// id in _canSizes. Adding a second can with the same number throws from Dictionary.Add
        /// after the row is already inserted.
        /// </summary>
        private int AddCanSize(int number, string name, string shortName, float volume, bool isDefault)
        {
            Log.Info(string.Format("Adding [{0}] cansize.", name));
            int id;
            using (var con = new SqlConnection(_connectionString))
            {
                using (var cmd = new SqlCommand(InsertCanSizeSql, con))
                {
                    con.Open();
                    cmd.Parameters.Clear();
                    // The can's number goes into CanIndex. This is the same number used as the key
                    // in _canSizes.
                    cmd.Parameters.AddWithValue("@CanIndex", number);
                    cmd.Parameters.AddWithValue("@CanName", name);
                    cmd.Parameters.AddWithValue("@ShortName", shortName);
                    cmd.Parameters.AddWithValue("@CanVolume", volume);
                    cmd.Parameters.AddWithValue("@IsDefault", isDefault);
                    id = (int)ExecuteCommandCheckConnectionStateReturnResult(cmd);
                    // Cached after the insert. The isDefault flag is stored only in the table, not
                    // in the cache.
                    _canSizes.Add(number, new CanNameId2 { CanName = name, CanId = id });
                }
                con.CloseIgnoreException();
            }
            return id;
        }

        /// <summary>
        /// Copies one formula's display delimiters into DELIMITERS through the caller's cmd, so the
        /// row joins the caller's transaction. Null strings are stored as empty strings.
        /// </summary>
        private static void AddDelimitersToFormulaBook(Formula formula, SqlCommand cmd)
        {
            cmd.CommandText = InsertDelimitersSql;
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@MajorUnit", formula.Delimiters.MajorUnit);
            cmd.Parameters.AddWithValue("@MajorPrefix", StringUtils.EmptyStringIfNull(formula.Delimiters.MajorPrefix));
            cmd.Parameters.AddWithValue("@MajorSuffix", StringUtils.EmptyStringIfNull(formula.Delimiters.MajorSuffix));
            cmd.Parameters.AddWithValue("@MajorTitle",
                                         StringUtils.EmptyStringIfNull(formula.Delimiters.MajorTitle));
            // Minor and lower unit values are converted to decimal before binding. The major unit
            // is bound with its own type.
            cmd.Parameters.AddWithValue("@MinorUnit", (decimal)formula.Delimiters.MinorUnit);
            cmd.Parameters.AddWithValue("@MinorPrefix", StringUtils.EmptyStringIfNull(formula.Delimiters.MinorPrefix));
            cmd.Parameters.AddWithValue("@MinorSuffix", StringUtils.EmptyStringIfNull(formula.Delimiters.MinorSuffix));
            cmd.Parameters.AddWithValue("@MinorTitle",
                                         StringUtils.EmptyStringIfNull(formula.Delimiters.MinorTitle));
            cmd.Parameters.AddWithValue("@SubMinorUnit", (decimal)formula.Delimiters.SubMinorUnit);
            cmd.Parameters.AddWithValue("@SubMinorPrefix",
                                         StringUtils.EmptyStringIfNull(formula.Delimiters.SubMinorPrefix));
            cmd.Parameters.AddWithValue("@SubMinorSuffix",
                                         StringUtils.EmptyStringIfNull(formula.Delimiters.SubMinorSuffix));
            cmd.Parameters.AddWithValue("@SubMinorTitle",
                                         StringUtils.EmptyStringIfNull(formula.Delimiters.SubMinorTitle));
            cmd.Parameters.AddWithValue("@SubSubMinorUnit", (decimal)formula.Delimiters.SubSubMinorUnit);
            cmd.Parameters.AddWithValue("@SubSubMinorPrefix",
                                         StringUtils.EmptyStringIfNull(formula.Delimiters.SubSubMinorPrefix));
            cmd.Parameters.AddWithValue("@SubSubMinorSuffix",
                                         StringUtils.EmptyStringIfNull(formula.Delimiters.SubSubMinorSuffix));
            cmd.Parameters.AddWithValue("@SubSubMinorTitle",
                                         StringUtils.EmptyStringIfNull(formula.Delimiters.SubSubMinorTitle));
            cmd.Parameters.AddWithValue("@TerminationString",
                                         StringUtils.EmptyStringIfNull(formula.Delimiters.TerminationString));
            ExecuteCommandCheckConnectionState(cmd);
        }

        /// <summary>
        /// Writes the delimiter settings as one DELIMITERS row on its own connection and
        /// transaction, committing right after the insert. If anything fails first, nothing is
        /// written, because closing the connection rolls back the open transaction.
        /// </summary>
        public void AddDelimitersToDatabase(FormulaDisplaySettings delimiterSettings)
        {
            try
            {
                // The log shows only the major title and the major and minor values. The row
                // stores all four levels.
                Log.Info(string.Format("Adding delimiters - Units: {0}  - Major unit: {1}  - Minor unit: {2}",
                                     delimiterSettings.MajorTitleStr,
                                     delimiterSettings.MajorVal, delimiterSettings.MinorVal));
                using (var connection = new SqlConnection(_connectionString))
                {
                    connection.Open();
                    using (var cmd = connection.CreateCommand())
                    {
                        var trans = connection.BeginTransaction();
                        cmd.Transaction = trans;
                        cmd.CommandText = InsertDelimitersSql;
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@MajorUnit", delimiterSettings.MajorVal);
                        cmd.Parameters.AddWithValue("@MajorPrefix", StringUtils.EmptyStringIfNull(delimiterSettings.MajorPrefix));
                        cmd.Parameters.AddWithValue("@MajorSuffix", StringUtils.EmptyStringIfNull(delimiterSettings.MajorSuffix));
                        cmd.Parameters.AddWithValue("@MajorTitle", StringUtils.EmptyStringIfNull(delimiterSettings.MajorTitleStr));
                        cmd.Parameters.AddWithValue("@MinorUnit", (decimal)delimiterSettings.MinorVal);
                        cmd.Parameters.AddWithValue("@MinorPrefix", StringUtils.EmptyStringIfNull(delimiterSettings.MinorPrefix));
                        cmd.Parameters.AddWithValue("@MinorSuffix", StringUtils.EmptyStringIfNull(delimiterSettings.MinorSuffix));
                        cmd.Parameters.AddWithValue("@MinorTitle", StringUtils.EmptyStringIfNull(delimiterSettings.MinorTitleStr));
                        cmd.Parameters.AddWithValue("@SubMinorUnit", (decimal)delimiterSettings.SubMinorVal);
                        cmd.Parameters.AddWithValue("@SubMinorPrefix", StringUtils.EmptyStringIfNull(delimiterSettings.SubMinorPrefix));
                        cmd.Parameters.AddWithValue("@SubMinorSuffix", StringUtils.EmptyStringIfNull(delimiterSettings.SubMinorSuffix));
                        cmd.Parameters.AddWithValue("@SubMinorTitle", StringUtils.EmptyStringIfNull(delimiterSettings.SubMinorTitleStr));
                        cmd.Parameters.AddWithValue("@SubSubMinorUnit", (decimal)delimiterSettings.SubSubMinorVal);
                        cmd.Parameters.AddWithValue("@SubSubMinorPrefix", StringUtils.EmptyStringIfNull(delimiterSettings.SubSubMinorPrefix));
                        cmd.Parameters.AddWithValue("@SubSubMinorSuffix",
                                                     StringUtils.EmptyStringIfNull(delimiterSettings.SubSubMinorSuffix));
                        cmd.Parameters.AddWithValue("@SubSubMinorTitle", StringUtils.EmptyStringIfNull(delimiterSettings.SubSubMinorTitle));
                        cmd.Parameters.AddWithValue("@TerminationString", StringUtils.EmptyStringIfNull(delimiterSettings.TerminationString));
                        ExecuteCommandCheckConnectionState(cmd);
                        trans.Commit();
                    }
                    connection.CloseIgnoreException();
                }
            }
            catch (Exception ex)
            {
                Log.Error("AddDelimitersToFormulaBook exception", ex);
                throw;
            }
        }

        private static void ExecuteCommandCheckConnectionState(SqlCommand command)
        {
            // The command's connection is reopened if it is closed. The transaction is not
            // reattached, so a reopened connection runs these commands outside it.
            if (command.Connection.State == ConnectionState.Closed)
            {
                Log.Warn("Connection was closed. Trying to open");
                command.Connection.Open();
            }
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns the first column of the first row. Callers cast it to int, so the statement has
        /// to end with a query yielding an int, such as an identity select or count(*).
        /// </summary>
        private static object ExecuteCommandCheckConnectionStateReturnResult(SqlCommand command)
        {
            if (command.Connection.State == ConnectionState.Closed)
            {
                Log.Warn("Connection was closed. Trying to open");
                command.Connection.Open();
            }
            return command.ExecuteScalar();
        }

        /// <summary>
        /// Returns the deepest option that is not empty. For example, ("Int","Flat","") gives
        /// "Flat", and ("Int","","") gives "Int". When all three are empty, option1 is returned as
        /// it is.
        /// </summary>
        private static string LastKnownOption(string option1, string option2, string option3)
        {
            if (!StringUtils.IsEmpty(option3))
                return option3;
            if (!StringUtils.IsEmpty(option2))
                return option2;
            return option1;
        }

        /// <summary>
        /// Builds a product line for a Formula, with its base name used as both base and display
        /// name and no calset. The name comes from a matching ProductOptions entry, or from the
        /// last known option. The base row is ensured before the cache check, so even a cache hit
        /// can insert a base on first sight.
        /// </summary>
        public int AddProductLineForFormula(Formula formula, IEnumerable<ProductOptions> productOptions, IProductNames productNames, SqlCommand cmd)
        {
            var baseId = AddBase(formula.BaseName, formula.BaseName, null, cmd);
            
            cmd.Parameters.Clear();
            cmd.CommandText = InsertProductLinesSql;

            cmd.Parameters.AddWithValue("@BaseId", baseId);
            ProductOptions options;
            try
            {
                // A null option on either side makes Equals throw. That case is treated as "no
                // match" and falls back to the last non-empty option as the product name.
                options = productOptions.Where(po => po.Option1.Equals(StringUtils.EmptyStringIfNull(formula.Option1)) &&
                                              po.Option2.Equals(StringUtils.EmptyStringIfNull(formula.Option2)) &&
                                              po.Option3.Equals(StringUtils.EmptyStringIfNull(formula.Option3)))
                                          .FirstOrDefault();
            }
            catch (NullReferenceException)
            {
                options = null;
            }
            // A matched options entry is named through productNames from its selections. Without a
            // match, the deepest non-empty formula option becomes the product name.
            var productName = options != null ? productNames.GetProductNameFor(options.GetSelections()) : LastKnownOption(formula.Option1, formula.Option2, formula.Option3);
            if (productName == null)
            {
                productName = "";
            }
            cmd.Parameters.AddWithValue("@ProductName", productName);

            // Keyed by base name and product name only, as in the other overload, so formulas with
            // different options but the same name share the first line's options.
            var productLines = new UniqueProductLines { BaseName = formula.BaseName, ProductName = productName };
            // A cache hit returns before the option parameters are added. The command is always
            // rebuilt before its next use.
            if (_productLinesToIDs.ContainsKey(productLines))
            {
                return _productLinesToIDs[productLines];
            }

            // Option1 is bound as it is. Option2 and Option3 are turned into NULL when empty.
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
            
            var productLineId = (int)ExecuteCommandCheckConnectionStateReturnResult(cmd);
            _productLinesToIDs.Add(productLines, productLineId);
            return productLineId;
        }

        /// <summary>
        /// Loads colors and their formulas from in-memory lists into batched transactions. Unlike
        /// the converter overload, it rethrows failures instead of returning false. Earlier batches
        /// stay committed, and the pending one is rolled back when the connection closes.
        /// </summary>
        public void AddFormulas(IList<IColorItem> colorItems, IDictionary<IColorItem, IList<Formula>> allFormulas, List<ProductOptions> productOptions,
                                    IProductNames productNames, IDatabase database, int totalFormulasToAdd = 0)
        {
            var delimitersAdded = false;
            var previousCount = 0;
            var colorsAdded = 0;
            var formulasAdded = 0;

            // The color, colorant and base caches are reset so the ids refer only to rows in this
            // load. Collections and product lines are kept.
            _colorsToColorIDs.Clear();
            _colorantsToColorantIDs.Clear();
            _basesToBaseIDs.Clear();

            var msg = string.Format(Properties.Strings.InsertingXFormulasColorAndProducts, totalFormulasToAdd);
            Log.Info(msg);
            UpdateBusyText(msg);
            using (var connection = new SqlConnection(_connectionString))
            {
                connection.Open();
                using (var cmd = connection.CreateCommand())
                {
                    var trans = connection.BeginTransaction();
                    cmd.Transaction = trans;
                    try
                    {
                        var colorIdsToColorTintNumber = new Dictionary<int, int>();
                        // Passing null makes every color in this load share one collection named
                        // after the database.
                        var collectionId = AddColorCollection(null, database.Name, cmd);
                        foreach (var colorItem in colorItems)
                        {
                            // No bar code, flags or reflectances are stored for these colors, so
                            // those columns are NULL.
                            var colorId = AddColor(colorItem.Name, colorItem.Number, collectionId, null, null, null, null, cmd);
                            if (!colorIdsToColorTintNumber.ContainsKey(colorId))
                            {
                                colorIdsToColorTintNumber.Add(colorId, 0);
                                // Counts distinct color ids in this call, so a color listed twice
                                // counts once.
                                colorsAdded++;
                            }
                            // Throws KeyNotFoundException if a color has no entry in allFormulas.
                            // That is caught below and ends the load.
                            foreach (var formula in allFormulas[colorItem])
                            {
                                // Only the first formula's display delimiters are stored, once per
                                // call.
                                if (!delimitersAdded)
                                {
                                    AddDelimitersToFormulaBook(formula, cmd);
                                    delimitersAdded = true;
                                }
                                var productId = AddProductLineForFormula(formula, productOptions, productNames, cmd);
                                // The current count is the index, and it is incremented
                                // afterwards. The first formula of a color gets 0 and the second
                                // gets 1.
                                var formulaId = AddFormula(colorId, productId, formula, colorIdsToColorTintNumber[colorId], cmd);
                                // The formula's MisFlags mask selects allowed cans from the cans
                                // already added by AddCansizes.
                                AddAllowedCansizesForFormula(formula.MisFlags, formulaId, cmd);
                                // With no colorant list, RGB comes from the pigment when its
                                // square is visible, and white otherwise.
                                AddColorantQuantites(formula.PigmentQuantities, formulaId, null, cmd);
                                colorIdsToColorTintNumber[colorId] = colorIdsToColorTintNumber[colorId] + 1;
                                previousCount++;
                                formulasAdded++;
                                // With the default totalFormulasToAdd of 0, this yields infinity,
                                // and the cast to int gives an undefined value.
                                var progressPercent = ((formulasAdded / (float)totalFormulasToAdd) * 50) + 50;
                                if (formulasAdded % 7 == 0)
                                {
                                    _onSaveProgressPercentChanged.FireEvent((int)progressPercent);
                                    _onBusyTextChanged.FireEvent(string.Format(Properties.Strings.AddingRecordXofY, formulasAdded, totalFormulasToAdd));
                                }
                            }
                            // The batch size is checked after each whole color, so a batch can
                            // exceed 5000 by that color's formulas.
                            if (previousCount >= TransactionSize)
                            {
                                Log.Info(string.Format("Commiting formulas: {0} records so far.", formulasAdded));
                                previousCount = 0;
                                trans.Commit();
                                trans = connection.BeginTransaction();
                                cmd.Transaction = trans;
                            }
                        }
                        trans.Commit();
                    }
                    catch (Exception ex)
                    {
                        // The logged count is colors started, not formulas, so it can be lower
                        // than the formulas actually written.
                        Log.Warn(string.Format("AddFormulas: After {0} recordsd were added.", colorsAdded), ex);
                        throw;
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
                connection.CloseIgnoreException();
            }
        }

        /// <summary>
        /// Imports fandeck colors and their reflectances in batched transactions, and rethrows any
        /// failure after logging it. It clears the color, collection and geometry caches, but keeps
        /// colorants, bases, product lines and can sizes.
        /// </summary>
        public void AddFandeckColors(Database fandeckDatabase, IList<FandeckColor> fandeckColors)
        {
            var formulasAdded = 0;

            //Clear out any old ids
            _colorsToColorIDs.Clear();
            _collectionsToCollectionIDs.Clear();
            _colorIDsToReflectanceGeometries.Clear();
            var totalItemsToAdd = fandeckColors.Count;
            var msg = string.Format(Properties.Strings.InsertingXColors, totalItemsToAdd);
            Log.Info(msg);
            UpdateBusyText(msg);
            try
            {
                using (var con = new SqlConnection(_connectionString))
                {
                    con.Open();
                    using (var cmd = con.CreateCommand())
                    {
                        var trans = con.BeginTransaction();
                        cmd.Transaction = trans;
                        try
                        {
                            var previousCount = 0;

                            foreach (var fanDeckColor in fandeckColors)
                            {
                                // A fandeck color with an empty collection name falls into a
                                // collection named after the fandeck database.
                                var colId = AddColorCollection(fanDeckColor.ColorCollection, fandeckDatabase.Name, cmd);
                                // Colors repeated by name and number reuse one row. Their later
                                // entries may still add a reflectance for a geometry not yet
                                // stored.
                                var clrId = AddColor(fanDeckColor.Name, fanDeckColor.Number, colId, fanDeckColor.BarCode, null, null, null, cmd);

                                //Add the reflectance, but we have a cheap database constraint that only
                                //allows us to add once per geometry per color.
                                if (!_colorIDsToReflectanceGeometries.ContainsKey(clrId) || 
                                    !_colorIDsToReflectanceGeometries[clrId].Contains(fanDeckColor.NativeGeometry))
                                {
                                    AddReflectance(clrId, fanDeckColor, cmd);
                                }

                                previousCount++;
                                formulasAdded++;
                                // Same 50 to 100 percent scale as the formula loaders. For
                                // example, 14 of 28 colors gives 75.
                                var progressPercent = ((formulasAdded / (float)totalItemsToAdd) * 50) + 50;
                                if (formulasAdded % 7 == 0)
                                {
                                    _onSaveProgressPercentChanged.FireEvent((int)progressPercent);
                                    _onBusyTextChanged.FireEvent(string.Format(Properties.Strings.AddingRecordXofY, formulasAdded, totalItemsToAdd));
                                }
                                // Here the batch size is checked after each color, so batches are
                                // exactly 5000 colors.
                                if (previousCount >= TransactionSize)
                                {
                                    Log.Info(string.Format("Commiting colors: {0} records so far.", formulasAdded));
                                    previousCount = 0;
                                    trans.Commit();
                                    trans = con.BeginTransaction();
                                    cmd.Transaction = trans;
                                }
                            }
                            trans.Commit();
                        }
                        catch (Exception exc)
                        {
                            Log.Warn(string.Format("AddFandeckColors: After {0} records were added.", formulasAdded), exc);
                            throw;
                        }
                        finally
                        {
                            con.Close();
                        }

                    }

                    con.CloseIgnoreException();
                }
            }
            catch (Exception ex)
            {
                Log.Warn(string.Format("An exception occured in AddFandeckColors. {0} records were added.", formulasAdded), ex);
                throw;
            }
        }

        /// <summary>
        /// Writes one reflectance header and its values for a fandeck color, then records the
        /// geometry so the caller can skip repeats.
        /// </summary>
        private void AddReflectance(int colorId, FandeckColor fandeckColor, SqlCommand cmd)
        {
            cmd.Parameters.Clear();
            cmd.CommandText = InsertReflectancesSql;

            // The stored reflectance is preferred, and one is built from the native array only
            // when none is stored.
            var reflectance = fandeckColor.Reflectance ?? BuildReflectanceFromFandeckColor(fandeckColor);

            cmd.Parameters.AddWithValue("@ColorId", colorId);
            cmd.Parameters.AddWithValue("@Geometry", (short)reflectance.Geometry);
            if (reflectance.InstrumentName == null)
            {
                cmd.Parameters.AddWithValue("@Instrument", DBNull.Value);
            }
            else
            {
                cmd.Parameters.AddWithValue("@Instrument", reflectance.InstrumentName);
            }
            var reflectanceId = (int)ExecuteCommandCheckConnectionStateReturnResult(cmd);

            AddReflectanceValues(reflectance, reflectanceId, cmd);
            // The geometry is recorded after the insert so that later duplicates in this run are
            // skipped.
            if (!_colorIDsToReflectanceGeometries.ContainsKey(colorId))
            {
                // The stored geometry is the fandeck color's NativeGeometry. This is what
                // AddFandeckColors compares against, even when a stored Reflectance carries its
                // own geometry.
                _colorIDsToReflectanceGeometries.Add(colorId, new List<EGeometry> { fandeckColor.NativeGeometry });
            }
            else
            {
                _colorIDsToReflectanceGeometries[colorId].Add(fandeckColor.NativeGeometry);
            }
        }

        /// <summary>
        /// Builds a Reflectance from the native reading array, taking geometry and instrument name
        /// from the fandeck color.
        /// </summary>
        private static Reflectance BuildReflectanceFromFandeckColor(FandeckColor fandeckColor)
        {
            var reflectanceArray = fandeckColor.GetNativeReflectances();

            var reflectance = new Reflectance
            {
                ReflectanceValues = new List<SoldaTix.ReflectanceValue>(),
                Geometry = fandeckColor.NativeGeometry,
                InstrumentName = fandeckColor.InstrumentName
            };

            // Native readings come at one of two spacings: 31 values at 10 nm steps cover 400 to
            // 700 nm, and 16 values at 20 nm steps cover 400 to 700 nm as well. For example, index
            // 30 maps to 400 + 30*10 = 700, and index 15 maps to 400 + 15*20 = 700. Any other
            // length throws, so callers must supply one of these two sizes.
            if (reflectanceArray.Length == 31)
            {
                for (int i = 0; i < 31; i++)
                {
                    reflectance.ReflectanceValues.Add(new ReflectanceValue { Value = reflectanceArray[i], Wavelength = 400 + (i * 10) });
                }
            }
            else if (reflectanceArray.Length == 16)
            {
                for (int i = 0; i < 16; i++)
                {
                    reflectance.ReflectanceValues.Add(new ReflectanceValue { Value = reflectanceArray[i], Wavelength = 400 + (i * 20) });
                }
            }
            else
            {
                throw new ApplicationException("FandeckColor must have native reflectance array of size 16 or 31");
            }

            return reflectance;
        }

        /// <summary>
        /// Stores each formulation info file on its own connection, so one file's failure does not
        /// undo the others. A SqlException is written to the console and the loop continues. Other
        /// exceptions propagate and stop the loop.
        /// </summary>
        public void AddFormulationInfoFiles(string databaseFolder, IEnumerable<Cxf3FormulationInfo> ifsFiles)
        {
            foreach (var ifsFile in ifsFiles)
            {
                Log.Info(string.Format("Adding ifs file: {0}", ifsFile.Filename));
                try
                {
                    using (var con = new SqlConnection(_connectionString))
                    {
                        using (var cmd = new SqlCommand(InsertFormulationInfoFilesSql, con))
                        {
                            con.Open();
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@Filename", ifsFile.Filename);
                            cmd.Parameters.AddWithValue("@FileContents", ifsFile.FileContents);
                            cmd.Parameters.AddWithValue("@SpectroModel", ifsFile.SpectroModel);
                            cmd.ExecuteNonQuery();
                            Log.Info(string.Format("Successfully added ifs file: {0} to formulationinfofiles table", ifsFile.Filename));
                        }
                    }
                }
                catch (SqlException exc)
                {
                    Console.WriteLine(exc);
                }
            }
        }

        /// <summary>
        /// Creates one UPCSET row on its own connection without a transaction, and returns its id
        /// for the UPCVALUES rows.
        /// </summary>
        public int AddUPCSet(string setName, bool isDefault)
        {
            using (var connection = new SqlConnection(_connectionString))
            {
                connection.Open();
                using (var cmd = connection.CreateCommand())
                {
                    cmd.Parameters.Clear();
                    cmd.CommandText = InsertUPCSetSql;
                    cmd.Parameters.AddWithValue("@SetName", setName);
                    // The default flag is stored as the character Y or N, not as a bit.
                    cmd.Parameters.AddWithValue("@IsDefault", isDefault ? "Y" : "N");
                    return (int)ExecuteCommandCheckConnectionStateReturnResult(cmd);
                }
            }
        }

        /// <summary>
        /// Reads BaseBarcodes.xml from the database folder and inserts one UPCVALUES row per
        /// barcode into the given set. The result tells the caller whether the file was missing,
        /// empty or loaded.
        /// </summary>
        public BarcodeSyncResult AddUPCValuesFromBaseBarcodesXml(int setId, IDatabase db)
        {
            var basebarcodeFilePath = Path.Combine(db.Path, "BaseBarcodes.xml");
            if (!File.Exists(basebarcodeFilePath))
            {
                Log.Info(string.Format("No BaseBarcodes.xml file for part [{0}]. No barcodes will be added.", db.Part));
                return BarcodeSyncResult.NoBaseBarcodesXml;
            }

            var reader = _baseBarcodeReaderFactory.CreateXMLBaseBarCodeReader(basebarcodeFilePath);
            var barcodeList = reader.GetBarcodes();
            // Only a null list counts as empty. An empty list returns BarcodesAdded with zero
            // rows.
            if (barcodeList == null)
            {
                Log.Info(string.Format("The BaseBarcodes.xml file does not contain any barcodes for part [{0}].", db.Part));
                return BarcodeSyncResult.EmptyBaseBarcodesXml;
            }

            var count = 0;
            using (var connection = new SqlConnection(_connectionString))
            {
                connection.Open();
                // Product line ids are read once, before any inserts, keyed by options and base
                // name joined together.
                var productLineIds = GetProductLineIds(connection);
                using (var cmd = connection.CreateCommand())
                {
                    foreach (var value in barcodeList)
                    {                        
                        cmd.Parameters.Clear();
                        cmd.CommandText = InsertUPCValuesSql;
                        cmd.Parameters.AddWithValue("@SetId", setId);
                        // The can size from the XML is stored as it is, without lookup against the
                        // can list.
                        cmd.Parameters.AddWithValue("@CanSize", value.CanSize);
                        cmd.Parameters.AddWithValue("@UPCCode", value.UpcCode);
                        // A barcode whose options and base name match no product line is stored
                        // with ProductId 0.
                        cmd.Parameters.AddWithValue("@ProductId", GetProductId(productLineIds, value));
                        ExecuteCommandCheckConnectionStateReturnResult(cmd);
                        count++;                        
                    }
                }
            }
            
            Log.Info(string.Format("Part Number [{0}] database was updated to include {1} barcode records.", db.Part, count));

            return BarcodeSyncResult.BarcodesAdded;
        }

        /// <summary>
        /// True when UPCSet has at least one row. The count(*) result comes back as an int, so the
        /// cast holds.
        /// </summary>
        private bool AlreadyHasUPCSet()
        {
            using (var connection = new SqlConnection(_connectionString))
            {
                connection.Open();
                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandText = @"Select count(*) from UPCSet";
                    var count = (int)ExecuteCommandCheckConnectionStateReturnResult(cmd);
                    return count > 0;
                }
            }
        }

        public BarcodeSyncResult AddUPCValuesFromBaseBarcodesXmlIfNotAlreadyThere(IDatabase db)
        {
            // Barcodes are imported only into a database that has no UPC set yet, so repeated
            // syncs do not duplicate them.
            if (AlreadyHasUPCSet())
            {
                Log.Info(string.Format("The UPCSet table already contains data for database part [{0}].", db.Part));
                return BarcodeSyncResult.AlreadyHasUpcSet;
            }
            // The new set is flagged as default and named with the localized default string, and
            // its id receives the barcodes.
            var setId = AddUPCSet(Properties.Strings.Default, true);
            return AddUPCValuesFromBaseBarcodesXml(setId, db);
        }
        /// <summary>
        /// Creates one UPC set per column name found in the first CSV row, flags the first name as
        /// default, and adds each row's code to each set. An empty but non-null list makes First
        /// throw.
        /// </summary>
        public void AddUPCs(IMelbezaDatabaseConverterData mrdcData)
        {
            if (mrdcData.BaseBarcodeCsvData == null)
            {
                Log.Info("No basebarcode csv data. Skipping insertion of barcodes into database");
                return;
            }
            //Prepare all the set names
            var setNames = mrdcData.BaseBarcodeCsvData.First().UPC.Select(upc => upc.Key).ToList();
            foreach (var setName in setNames)
            {
                // Only the first set name in the list gets the default flag, so exactly one set is
                // default per call.
                var setId = AddUPCSet(setName, setName == setNames[0]);
                foreach (var upcValue in mrdcData.BaseBarcodeCsvData)
                {
                    // Only values that parse as a 64-bit integer are stored, so blank or text
                    // codes are skipped.
                    if (StringUtils.IsInt64(upcValue.UPC[setName]))
                    {
                        AddUPCValues(setId, setName, mrdcData, upcValue);    
                    }
                }
            }
        }

        private void AddUPCValues(int setId, string setName, IMelbezaDatabaseConverterData mrdcData, BaseBarcodeCsvData barcodeItem)
        {
            
            // A new connection is opened and product lines are reloaded for every single barcode
            // row.
            using (var connection = new SqlConnection(_connectionString))
            {
                connection.Open();
                var productLineIds = GetProductLineIds(connection);
                using (var cmd = connection.CreateCommand())
                {
                    cmd.Parameters.Clear();
                    cmd.CommandText = InsertUPCValuesSql;
                    cmd.Parameters.AddWithValue("@SetId", setId);
                    // The can is stored as its position in CanNameVolumeList, not as a CANSIZES
                    // id. An unknown name gives the list length.
                    var indexCanSize = GetCanSizeIndex(barcodeItem.CanSizeName, mrdcData.CanNameVolumeList);
                    cmd.Parameters.AddWithValue("@CanSize", indexCanSize);
                    cmd.Parameters.AddWithValue("@UPCCode", barcodeItem.UPC[setName]);
                    cmd.Parameters.AddWithValue("@ProductId", GetProductId(productLineIds, barcodeItem));
                    
                    ExecuteCommandCheckConnectionStateReturnResult(cmd);
                }
            }
        }

        /// <summary>
        /// For example, UseType "A", Sheen "B", Product "C" and BaseVal "D" give the key "ABCD".
        /// This matches a product line whose options are A, B, C on a base named D.
        /// </summary>
        private static int GetProductId(Dictionary<string, int> productLineIds, BaseBarcodeSQLItem upcValue)
        {
            // The key must match GetProductLineIds' concatenation of Option1-3 and BaseName. If no
            // product line matches, ProductId 0 is stored.
            var key = String.Format("{0}{1}{2}{3}", upcValue.UseType, upcValue.Sheen, upcValue.Product, upcValue.BaseVal);
            var productId = 0;
            if (productLineIds.ContainsKey(key))
            {
                // ContainsKey is checked first, so TryGetValue always finds the key here.
                productLineIds.TryGetValue(key, out productId);
            }
            return productId;
        }

        /// <summary>
        /// Same key scheme as the other overload. The three condensed menu options are followed by
        /// the row's BaseID in the base-name position.
        /// </summary>
        private static int GetProductId(Dictionary<string, int> productLineIds, BaseBarcodeCsvData upcValue)
        {
            var productLines = MenuOptionUtils.GetCondensedOptionListCrf(upcValue.Menu1, upcValue.Menu2, upcValue.Menu3, upcValue.Menu4);
            // A null option formats as empty, the same as a DB NULL in the lookup, so missing
            // options still match.
            var key = String.Format("{0}{1}{2}{3}", productLines[0], productLines[1], productLines[2], upcValue.BaseID);
            var productId = 0;
            if (productLineIds.ContainsKey(key))
            {
                productLineIds.TryGetValue(key, out productId);
            }
            return productId;
        }

        /// <summary>
        /// Loads every product line joined with its base into a dictionary. The key is the three
        /// options and the base name joined with no separator, and the value is the product line
        /// id. Callers read it once and look barcodes up against it.
        /// </summary>
        private static Dictionary<string,int> GetProductLineIds(SqlConnection con)
        {
            var productLines = new Dictionary<string, int>();
            using (var readCmd = new SqlCommand("SELECT ProductLineId,Option1,Option2,Option3,BaseName from ProductLines inner join Bases ON PRODUCTLINES.BaseId = Bases.BaseId ", con))
            {
                using (var reader = readCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // A NULL id maps to 0. Two rows whose concatenated text is equal make Add
                        // throw.
                        var ID = !reader.IsDBNull(0) ? reader.GetInt32(0) : 0;
                        var retID = String.Format("{0}{1}{2}{3}",
                                                  !reader.IsDBNull(1) ? reader.GetString(1) : "",
                                                  !reader.IsDBNull(2) ? reader.GetString(2) : "",
                                                  !reader.IsDBNull(3) ? reader.GetString(3) : "",
                                                  !reader.IsDBNull(4) ? reader.GetString(4) : "");
                        productLines.Add(retID, ID);
                    }
                }
            }

            return productLines;
        }
    }
}
