/*
 * Reads a formula book from a SQL Server database into converter data. Delimiter settings and a
 * can-size lookup are read first. Then one joined query returns a row per formula, colorant
 * quantity and allowed can size, ordered by formula id. LoadFormulaBookData walks that result
 * once, grouping consecutive rows with the same formula id into one converter item that holds its
 * pigment list and a can-size bit mask. It also collects distinct colorant colors and reports
 * progress through the two handlers. All commands share one connection, and each helper query
 * closes its reader before the main reader opens.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Reflection;
using SoldaTix;
using SoldaTix.CanSizes;
using SoldaTix.DatabaseUtils;
using SoldaTix.MVVM;
using SoldaTix.Utility;
using GalsaRio.Properties;

namespace GalsaRio.MelbeZa
{
    public class FormulaBookSqlReader : IFormulaBookSqlReader
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Builds the converter data item by item. If FORMULAS has no rows it returns early,
        /// carrying only the delimiter settings already read and empty lists.
        /// </summary>
        public IMelbezaDatabaseConverterData LoadFormulaBookData(IDatabase databaseToConvert, string connectionString,
            GenericEventWithIntHandler onSaveProgressPercentChanged, GenericEventWithStringHandler onBusyTextChanged)
        {
            List<MelbezaDatabaseConverterDataItem> returnList = new List<MelbezaDatabaseConverterDataItem>();
            SmartObservableCollection<ColorantValue> colorantValueList = new SmartObservableCollection<ColorantValue>();
            IList<string> canSizeIdsForSortOrder = new List<string>();

            // The denominator of 48 is stored on the result as it stands. The display settings
            // built from it are replaced once the DELIMITERS table has been read.
            const string fractionalDenominator = "48";
            var delimiterSettings = new FormulaDisplaySettings { ShotSize = fractionalDenominator, MinorTitle = "Shots" };
            // The lists passed in here are the same instances the loop below fills, so the
            // returned object sees every item added later.
            IMelbezaDatabaseConverterData converterData = new MelbezaDatabaseConverterData
            {
                MelbezaDatabaseColors = returnList,
                CanNameVolumeList = new SmartObservableCollection<CanNameVolume>(),
                ColorantValueList = colorantValueList,
                CanSizeList = canSizeIdsForSortOrder,
                ColorantList = new List<string>(),
                FractionalDenominator = fractionalDenominator,
                IsDelimitersSet = false,
                DelimiterSettings = delimiterSettings
            };

            Log.Info("LoadFormulaBookData");
            using (var con = new SqlConnection(connectionString))
            {
                DatabaseUtility.OpenIfExists(con);
                converterData.DelimiterSettings = GetDelimiterSettings(con);
                // Maps each CanSizeId to its can size. The loop later uses it to turn each
                // formula's allowed can-size ids into bits.
                IDictionary<Guid, ICanSize> canIdToCanSizeList = GetCanSizeIdToCanSizeList(con);

                // The inner joins keep only formulas that have a color, a product line and a
                // native can size. The two left joins produce one row per colorant quantity per
                // allowed can size, or nulls where a formula has none. Ordering by FormulaId keeps
                // each formula's rows together, and the grouping loop relies on that. The reader
                // uses fixed ordinals 0 to 22 that follow this select list.
                string query = "SELECT     PRODUCTLINES.ProductName, "
                                       + "CANSIZES.CanName, "
                                       + "CANSIZES.CanVolume, "
                                       + "CANSIZES.CanIndex, "
                                       + "FORMULAS.NativeCanSizeId, "
                                       + "COLORS.ColorName, COLORS.ColorNumber, FORMULAS.MessageId, "
                                       + "PRODUCTLINES.Option1, PRODUCTLINES.Option2, PRODUCTLINES.Option3, PRODUCTLINES.Option4, PRODUCTLINES.BaseName, "
                                       + "COLORANTQUANTITIES.MajorAmount, COLORANTQUANTITIES.ColorantName, COLORANTQUANTITIES.MinorAmount, COLORANTQUANTITIES.SubMinorAmount, COLORANTQUANTITIES.SubSubMinorAmount, COLORANTQUANTITIES.R, COLORANTQUANTITIES.G, COLORANTQUANTITIES.B, "
                                       + "ALLOWEDCANSIZES.CanSizeId, "
                                       + "FORMULAS.FormulaId "
                                       + "FROM FORMULAS INNER JOIN "
                                       + "COLORS ON FORMULAS.ColorId = COLORS.ColorId INNER JOIN "
                                       + "PRODUCTLINES ON FORMULAS.ProductLineId = PRODUCTLINES.ProductLineId INNER JOIN "
                                       + "CANSIZES ON FORMULAS.NativeCanSizeId = CANSIZES.CanSizeId LEFT OUTER JOIN "
                                       + "COLORANTQUANTITIES ON FORMULAS.FormulaId = COLORANTQUANTITIES.FormulaId LEFT OUTER JOIN "
                                       + "ALLOWEDCANSIZES ON FORMULAS.FormulaId = ALLOWEDCANSIZES.FormulaId "
                                       + "ORDER BY formulas.formulaid";

                using (SqlCommand cmd = new SqlCommand(query, con))
                {
                    // CommandTimeout is in seconds and gives the large join room to finish.
                    cmd.CommandTimeout = 32000;

                    GenericEventWithStringHandlerHelper.FireEvent(onBusyTextChanged, Strings.AnalyzingDatabaseForConversion);
                    // The count is the denominator of the progress percentage. With zero formulas
                    // the main reader is never executed.
                    int numberOfFormulas = GetNumberOfFormulasToConvert(con);
                    if (numberOfFormulas == 0)
                    {
                        return converterData;
                    }
                    int numberOfFormulasConverted = 0;
                    GenericEventWithStringHandlerHelper.FireEvent(onBusyTextChanged, string.Format(Strings.PreparingToConvertRecords, numberOfFormulas));
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        // The first row's id seeds both trackers, so the inner loop is entered for
                        // the first formula.
                        bool read = reader.Read();
                        Guid formulaIdFromDatabase = reader.GetGuid(22);
                        var currentFormulaId = formulaIdFromDatabase;

                        while (read)
                        {
                            // Per-formula fields are taken from the first row of each group only.
                            // The other rows of the same formula repeat them because of the joins.
                            string productLine = reader.GetString(0);
                            string canSize = reader.GetString(1);
                            float canVolume = (float)reader.GetDouble(2);
                            Guid canSizeId = reader.GetGuid(4);
                            string colorName = reader.GetString(5);
                            string colorNumber = reader.GetString(6);
                            string popupMessage = reader.GetString(7);
                            string sOpt1 = reader.IsDBNull(8) ? null : reader.GetString(8);
                            string sOpt2 = reader.IsDBNull(9) ? null : reader.GetString(9);
                            string sOpt3 = reader.IsDBNull(10) ? null : reader.GetString(10);
                            string sOpt4 = reader.IsDBNull(11) ? null : reader.GetString(11);
                            string baseName = reader.GetString(12);
                            List<IPigmentQuantity> pigmentQuantityList = new List<IPigmentQuantity>();
                            List<Guid> allowedCanSizeIDList = new List<Guid>();
                            // Consumes every consecutive row that shares the current formula id.
                            // When the id changes, the loop exits with the reader already on the
                            // next formula's first row. When rows run out, read becomes false and
                            // both loops end.
                            while (read && currentFormulaId == formulaIdFromDatabase)
                            {
                                currentFormulaId = formulaIdFromDatabase;
                                Guid? idCanSizes = reader.IsDBNull(21) ? (Guid?)null : reader.GetGuid(21);
                                // Each colorant repeats once per allowed can size. Only rows whose
                                // allowed size is null or equals the native can size add pigments,
                                // so each colorant is counted once. Example: 2 colorants and 3
                                // allowed sizes give 6 rows, and 2 of them pass. If allowed sizes
                                // exist but none is the native size, the formula gets no pigments.
                                if (idCanSizes == null || canSizeId == idCanSizes)
                                {
                                    // Null amounts become 0. Null RGB channels become -1 so they
                                    // can be told apart from a real 0.
                                    int major = reader.IsDBNull(13) ? 0 : reader.GetInt32(13);
                                    string colorantName = reader.IsDBNull(14) ? null : reader.GetString(14);
                                    int minor = reader.IsDBNull(15) ? 0 : reader.GetInt32(15);
                                    int subMinor = reader.IsDBNull(16) ? 0 : reader.GetInt32(16);
                                    int subSubMinor = reader.IsDBNull(17) ? 0 : reader.GetInt32(17);
                                    int r = reader.IsDBNull(18) ? -1 : reader.GetInt32(18);
                                    int g = reader.IsDBNull(19) ? -1 : reader.GetInt32(19);
                                    int b = reader.IsDBNull(20) ? -1 : reader.GetInt32(20);
                                    // A formula with no colorant rows still gets one pigment entry
                                    // with a null name and zero amounts. It adds no colorant
                                    // color.
                                    if (colorantName != null)
                                    {
                                        AddColorantValue(colorantValueList, colorantName, r, g, b);
                                    }

                                    pigmentQuantityList.Add(new PigmentQuantity
                                    {
                                        PigmentName = colorantName,
                                        MajorAmount = major,
                                        MinorAmount = minor,
                                        SubMinorAmount = subMinor,
                                        SubSubMinorAmount = subSubMinor
                                    });
                                }

                                // Allowed sizes are gathered from every row, matching or not.
                                // Duplicates are dropped because each size repeats once per
                                // colorant.
                                if (idCanSizes.HasValue && !allowedCanSizeIDList.Contains(idCanSizes.Value))
                                {
                                    allowedCanSizeIDList.Add(idCanSizes.Value);
                                }

                                read = reader.Read();
                                if (read)
                                {
                                    // The id is read only when a row exists. At end of data the
                                    // previous id stays, and the read flag ends the loops.
                                    formulaIdFromDatabase = reader.GetGuid(22);
                                }
                            }

                            numberOfFormulasConverted++;

                            // Reading fills the first half of the progress range. For example, 14
                            // of 28 formulas gives 0.5 × 50 = 25 percent.
                            float percentageConverted = ((float)numberOfFormulasConverted / numberOfFormulas) * 50;

                            // Events fire only on every seventh formula. A total that is not a
                            // multiple of 7 ends without a final report from this loop.
                            if (numberOfFormulasConverted % 7 == 0)
                            {
                                GenericEventWithIntHandlerHelper.FireEvent(onSaveProgressPercentChanged, (int)percentageConverted);
                                GenericEventWithStringHandlerHelper.FireEvent(onBusyTextChanged,
                                    string.Format(Strings.ReadingRecordXofY, numberOfFormulasConverted, numberOfFormulas));
                            }

                            returnList.Add(new MelbezaDatabaseConverterDataItem
                            {
                                FormulaColorItem = new FormulaColorItem
                                {
                                    ColorCollectionItem = new ColorCollectionItem
                                    {
                                        CanSize = canSize,
                                        CanVolume = canVolume,
                                        Name = colorName,
                                        Number = colorNumber,
                                        Base = baseName
                                    },
                                    PigmentQuantityList = pigmentQuantityList,
                                    CanSize = canSize,
                                    BaseDisplayName = baseName,
                                    BaseIdentifierName = baseName,
                                    PopupMessage = popupMessage,
                                    Option1Value = sOpt1,
                                    Option2Value = sOpt2,
                                    Option3Value = sOpt3,
                                    Option4Value = sOpt4,
                                    PaintProduct = productLine
                                },
                                CanSizeBitMask = BuildCanSizeBitMaskFromAllowedCanSizesList(allowedCanSizeIDList, canIdToCanSizeList)
                            });

                            // formulaIdFromDatabase now holds the id of the row the reader is on,
                            // so adopting it starts the next group.
                            currentFormulaId = formulaIdFromDatabase;
                        }
                    }
                }

                converterData.ColorantValueList = colorantValueList;
            }

            return converterData;
        }

        /// <summary>
        /// Looks up each allowed id in the CANSIZES map. An id missing from that map makes the
        /// dictionary indexer throw KeyNotFoundException. An empty list yields mask 0.
        /// </summary>
        private static int BuildCanSizeBitMaskFromAllowedCanSizesList(IEnumerable<Guid> allowedCanSizeIDList, IDictionary<Guid, ICanSize> canIdToCanSizeList)
        {
            return CreateCanSizeBitMaskFromValidCanSizes(allowedCanSizeIDList.Select(guid => canIdToCanSizeList[guid]).ToList());
        }

        private static int CreateCanSizeBitMaskFromValidCanSizes(IEnumerable<ICanSize> canSizes)
        {
            // Sets one bit at position Number for each can size. Numbers 0, 2 and 5 give 1 | 4 |
            // 32 = 37. The result is cast to short before it widens back to int, so only the low
            // 16 bits survive and bit 15 acts as the sign.
            return (short)canSizes.Aggregate(0, (current, canSize) => current | (1 << canSize.Number));
        }

        /// <summary>
        /// Loads every can size keyed by CanSizeId. A repeated id would make Dictionary.Add throw,
        /// and a null ShortName becomes an empty string.
        /// </summary>
        private static IDictionary<Guid, ICanSize> GetCanSizeIdToCanSizeList(SqlConnection con)
        {
            Dictionary<Guid, ICanSize> canIdToCanSizeList = new Dictionary<Guid, ICanSize>();
            using (SqlCommand cmd = new SqlCommand("SELECT CanSizeId, CanName, ShortName, CanVolume, CanIndex FROM CANSIZES", con))
            {
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Guid canSizeId = reader.GetGuid(0);
                        string cansize = reader.GetString(1);
                        string shortCanSize = reader.IsDBNull(2) ? "" : reader.GetString(2);
                        double volume = reader.GetDouble(3);
                        int sortOrder = reader.GetInt32(4);
                        canIdToCanSizeList.Add(canSizeId, new CanSize(cansize, shortCanSize, (float)volume, sortOrder));
                    }
                }
            }
            return canIdToCanSizeList;
        }

        private int GetNumberOfFormulasToConvert(SqlConnection con)
        {
            // Counts every row in FORMULAS. The main query's inner joins decide which of those
            // rows are actually read.
            const string numberOfFormulasToConvertQuery = "select count (*) from formulas";
            using (SqlCommand cmd = new SqlCommand(numberOfFormulasToConvertQuery, con))
            {
                cmd.CommandTimeout = 32000;
                return (int)cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Keeps the first color seen for each colorant name. Later rows with the same name are
        /// ignored even if their RGB differs. Each call scans the whole list.
        /// </summary>
        private void AddColorantValue(SmartObservableCollection<ColorantValue> colorantValueList, string colorantName, int r, int g, int b)
        {
            if (!colorantValueList.Any(colorantValue => colorantValue.ColorantId.Equals(colorantName)))
            {
                colorantValueList.Add(new ColorantValue() { ColorantId = colorantName, R = r, G = g, B = b });
            }
        }

        /// <summary>
        /// Reads only the first DELIMITERS row. With no rows, a default FormulaDisplaySettings is
        /// returned.
        /// </summary>
        private FormulaDisplaySettings GetDelimiterSettings(SqlConnection con)
        {
            FormulaDisplaySettings settings = new FormulaDisplaySettings();
            using (
                SqlCommand cmd =
                    new SqlCommand(
                        "SELECT MajorUnit, MajorPrefix, MajorSuffix, MajorTitle, MinorUnit, MinorPrefix, MinorSuffix, MinorTitle, SubMinorUnit, SubMinorPrefix, SubMinorSuffix, SubMinorTitle, SubSubMinorUnit, SubSubMinorPrefix, SubSubMinorSuffix, SubSubMinorTitle, TerminationString FROM DELIMITERS",
                        con))
            {
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        // A read that throws, for example GetDouble on a null MajorUnit, is logged
                        // and stops the copy. Fields assigned before it keep their values, and the
                        // rest stay at their defaults.
                        try
                        {
                            double majorDouble = reader.GetDouble(0);
                            // Invariant culture keeps a dot as the decimal separator whatever the
                            // machine locale.
                            settings.MajorValue = majorDouble.ToString(CultureInfo.InvariantCulture);
                            settings.MajorPrefix = reader.IsDBNull(1) ? "" : reader.GetString(1);
                            settings.MajorSuffix = reader.IsDBNull(2) ? "" : reader.GetString(2);
                            settings.MajorTitle = reader.IsDBNull(3) ? "" : reader.GetString(3);

                            settings.MinorValue = reader.GetDecimal(4).ToString(CultureInfo.InvariantCulture);
                            settings.MinorPrefix = reader.IsDBNull(5) ? "" : reader.GetString(5);
                            settings.MinorSuffix = reader.IsDBNull(6) ? "" : reader.GetString(6);
                            settings.MinorTitle = reader.IsDBNull(7) ? "" : reader.GetString(7);

                            // Null sub-minor and sub-sub-minor units become empty strings instead
                            // of numbers.
                            settings.SubMinorValue = reader.IsDBNull(8) ? "" : reader.GetDecimal(8).ToString(CultureInfo.InvariantCulture);
                            settings.SubMinorPrefix = reader.IsDBNull(9) ? "" : reader.GetString(9);
                            settings.SubMinorSuffix = reader.IsDBNull(10) ? "" : reader.GetString(10);
                            settings.SubMinorTitle = reader.IsDBNull(11) ? "" : reader.GetString(11);

                            settings.SubSubMinorValue = reader.IsDBNull(12) ? "" : reader.GetDecimal(12).ToString(CultureInfo.InvariantCulture);
                            settings.SubSubMinorPrefix = reader.IsDBNull(13) ? "" : reader.GetString(13);
                            settings.SubSubMinorSuffix = reader.IsDBNull(14) ? "" : reader.GetString(14);
                            settings.SubSubMinorTitle = reader.IsDBNull(15) ? "" : reader.GetString(15);

                            settings.TerminationString = reader.IsDBNull(16) ? "" : reader.GetString(16);
                        }
                        catch (Exception e)
                        {
                            Log.Error(@"Bad Col", e);
                        }
                    }
                }
            }

            return settings;
        }
    }
}
