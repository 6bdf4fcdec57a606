/*
 * Builds an in-memory paint database from a directory of text files. LoadDatabase first reads
 * NAME.DAT for the header. It then loads the supported can sizes, sorted by number, and the
 * alternate base names, and finally reads OPTIONS2.DAT, or OPTIONS.DAT when that file is absent.
 * An options file holds category lines, then lines that map category selections to colorant files,
 * and lines that list the available can sizes and bases for each colorant file. Flag strings in
 * those lines pick can sizes by position in the sorted list, so that order must be fixed before
 * any options line is parsed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using log4net;
using SoldaTix;
using SoldaTix.CanSizes;
using SoldaTix.Paint;
using SoldaTix.ProductOptions;
using SoldaTix.Utility;
using EvreRo.Properties;


namespace EvreRo.Dao
{
    public class PaintDatabaseFactory
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(PaintDatabaseFactory));
        private readonly CanSizeIniFactory _canSizeIniFactory;
        private readonly BaseTblFactory _baseTblFactory;
        private const string MenuSpecialDataFileName = "MenuSpecialData.xml";
        public PaintDatabaseFactory(CanSizeIniFactory canSizeIniFactory, BaseTblFactory baseTblFactory)
        {
            _canSizeIniFactory = canSizeIniFactory;
            _baseTblFactory = baseTblFactory;
        }

        /// <summary>
        /// Leaves both factory fields null, so the base LoadDatabase reached through this
        /// constructor fails with NullReferenceException at the latest when alternate base names
        /// are loaded.
        /// </summary>
        protected PaintDatabaseFactory()
        {

        }

        public virtual IPaintDatabase LoadDatabase(string databasePath)
        {
            Log.Info(string.Format("Loading 703 Paint database [{0}]", databasePath));
            // A missing directory is logged and thrown as FileNotFoundException with a localized
            // message before any file is opened.
            if (!Directory.Exists(databasePath))
            {
                Log.Error(string.Format("Failed to load 703 database because it cannot be found at this path [{0}]", databasePath));
                throw new FileNotFoundException(string.Format(Strings.FailedToLoadDatabaseDatabase, databasePath));
            }

            // The sorted can-size list is passed to both the alternate-name loader and the options
            // parser, so it must be built before either of them runs.
            var paintDatabase = CreatePaintDatabaseFromNameDat(databasePath);

            var allSupportedCanSizes = LoadCanSizesIniSortByCanIndex(databasePath);
            var alternateBaseNames = LoadAlternateBaseNames(databasePath, allSupportedCanSizes);

            LoadMenuOptionsToPaintDatabase(databasePath, paintDatabase, allSupportedCanSizes, alternateBaseNames);
            return paintDatabase;
        }

        public virtual SpecialMenuData LoadSpecialMenuData(string databasePath)
        {
            var filePath = Path.Combine(databasePath, MenuSpecialDataFileName);
            // Unlike in LoadDatabase, a missing file is not an error here: null is returned and
            // callers must handle it, while a malformed file makes XDocument.Parse throw.
            if (!File.Exists(filePath))
            {
                return null;
            }

            return new SpecialMenuData(XDocument.Parse(File.ReadAllText(filePath)));
        }

        private List<ICanSize> LoadCanSizesIniSortByCanIndex(String databasePath)
        {
            var allSupportedCanSizes = new DefaultCanSize(databasePath, _canSizeIniFactory).LoadDefaultCanSizes();
            // Sorts ascending by Number in place, so flag position i in the options lines maps to
            // the i-th lowest-numbered can.
            allSupportedCanSizes.Sort((a, b) => a.Number.CompareTo(b.Number));
            return allSupportedCanSizes;
        }

        private Dictionary<BaseAltNameKey, string> LoadAlternateBaseNames(String databasePath, List<ICanSize> allSupportedCanSizes)
        {
            return _baseTblFactory.LoadAlternateBaseNames(databasePath, allSupportedCanSizes);
        }


        //method to loat the 703 database
        private static void LoadMenuOptionsToPaintDatabase(String path, PaintDatabase paintDatabase, List<ICanSize> allSupportedCanSizes, Dictionary<BaseAltNameKey, string> alternateBaseNames)
        {
            // OPTIONS2.DAT is used whenever it exists, even if OPTIONS.DAT is also present, and
            // loading fails only when neither file exists.
            var option2DatPath = Path.Combine(path, "OPTIONS2.DAT");
            if (File.Exists(option2DatPath))
            {
                LoadOption2DatToPaintDatabase(option2DatPath, paintDatabase, allSupportedCanSizes, alternateBaseNames);
            }
            else
            {
                var optionDatPath = Path.Combine(path, "OPTIONS.DAT");
                if (!File.Exists(optionDatPath))
                {
                    Log.Error(string.Format("Failed to load 703 database because it does not contain an OPTIONS.DAT [{0}] or OPTIONS2.Dat file [{1}]",optionDatPath, option2DatPath));
                    throw new FileNotFoundException(string.Format(Strings.FailedToLoadDatabaseFile, optionDatPath));
                }
                LoadOptionDatToPaintDatabase(optionDatPath, paintDatabase, allSupportedCanSizes, alternateBaseNames);
            }
        }

        private static void LoadOption2DatToPaintDatabase(String option2Path, PaintDatabase paintDatabase, List<ICanSize> allSupportedCanSizes, Dictionary<BaseAltNameKey, string> alternateBaseNames)
        {
            // Reads the file as Windows-1252 unless a byte order mark says otherwise. The first
            // line is skipped and the second must be an integer count of category lines: int.Parse
            // throws on text and on a missing line.
            using (var option2DatStream = new StreamReader(option2Path, Encoding.GetEncoding("Windows-1252"), true))
            {
                option2DatStream.ReadLine();
                var numCategories = int.Parse(option2DatStream.ReadLine());
                for (int i = 0; i < numCategories; i++)
                {
                    // All categories must be added before the remaining lines are parsed, because
                    // path lines index the categories by position and are recognized by the
                    // category count.
                    paintDatabase.AddCategory(ParseCategory(option2DatStream));
                }
                ParseOption2ColorantAndBasesInfo(option2DatStream, paintDatabase, allSupportedCanSizes, alternateBaseNames);
            }
        }

        private static void LoadOptionDatToPaintDatabase(String optionPath, PaintDatabase paintDatabase, List<ICanSize> allSupportedCanSizes, Dictionary<BaseAltNameKey, string> alternateBaseNames)
        {
            using (var optionDatStream = new StreamReader(optionPath, Encoding.GetEncoding("Windows-1252"), true))
            {
                optionDatStream.ReadLine();
                var numCategories = int.Parse(optionDatStream.ReadLine());
                for (int i = 0; i < numCategories; i++)
                {
                    paintDatabase.AddCategory(ParseCategory(optionDatStream));
                }
                ParseColorantAndBasesInfo(optionDatStream, paintDatabase, allSupportedCanSizes, alternateBaseNames);
            }
        }

        private static void ParseOption2ColorantAndBasesInfo(TextReader optionDatStream, PaintDatabase paintDatabase, List<ICanSize> allSupportedCanSizes, Dictionary<BaseAltNameKey, string> alternateBaseNames)
        {
            for (var lineItem = optionDatStream.ReadLine();
                 lineItem != null;
                 lineItem = optionDatStream.ReadLine())
            {
                var lineItems = lineItem.Split(new[] { ',' });
                // A path line holds one integer option index per category, plus the colorant file
                // name. With three categories, '0,2,1,x.xc' has four fields, ends in .xc, and
                // selects options 0, 2 and 1 of categories 0, 1 and 2.
                var categoryCountPlusOne = paintDatabase.GetOptionCategories().Count + 1;

                if (lineItems.Length == categoryCountPlusOne && lineItems[lineItems.Length - 1].ToLower().EndsWith(".xc"))
                {
                    paintDatabase.AddColorantFileOptionPath(ParseCategorySelections(lineItems, paintDatabase), lineItems[lineItems.Length - 1]);
                }
                else if (lineItems.Length >= 3 && lineItems[0].ToLower().EndsWith(".xc"))
                {
                    // Other lines start with a colorant file name, then a can-size flag string,
                    // then base names from the fourth field on. Lines that match neither form,
                    // blank ones included, are ignored.
                    paintDatabase.AddCanSizesForColorantFile(lineItems[0], ParseCanSizes(lineItems[1], allSupportedCanSizes));
                    ParseBases(lineItems, paintDatabase, allSupportedCanSizes, alternateBaseNames);

                }
            }

        }


        /// <summary>
        /// For each '1' in the flag string, builds the base list for the colorant file and the can
        /// at the same index, and registers that list even when it is empty. Field 2 is not read
        /// here.
        /// </summary>
        private static void ParseBases(IList<String> optionsBaseItems, PaintDatabase paintDatabase, IList<ICanSize> allSupportedCanSizes, IDictionary<BaseAltNameKey, String> alternateBaseNames)
        {
            var colorantFileName = optionsBaseItems[0];
            var availabilityStatus = optionsBaseItems[1];
            for (int i = 0; i < availabilityStatus.Length; i++)
            {
                if (availabilityStatus[i] == '1')
                {
                    List<IBase> bases = new List<IBase>();
                    // The order counter advances for every name, skipped ones included, so orders
                    // can have gaps: with names P, Q and R, where only P and R are in the
                    // alternate-name table, they get orders 1 and 3.
                    var baseOrder = 1;
                    for (int j = 3; j < optionsBaseItems.Count; j++)
                    {
                        var baseName = optionsBaseItems[j];
                        var key = new BaseAltNameKey(colorantFileName, allSupportedCanSizes[i], baseName);


                        // With an empty alternate-name table, every base is kept under its own
                        // name. Once the table has any entry, only bases whose file, can and name
                        // key is present are kept, under the name from the table.
                        if (HasAlternateBaseNames(alternateBaseNames))
                        {
                            bases.Add(new Base(baseName, baseName, baseOrder));
                        }
                        else if (alternateBaseNames.ContainsKey(key))
                        {
                            bases.Add(new Base(baseName, alternateBaseNames[key], baseOrder));
                        }
                        baseOrder++;
                    }
                    paintDatabase.AddBasesForColorantAndCan(colorantFileName, allSupportedCanSizes[i], bases);
                }
            }
        }

        private static bool HasAlternateBaseNames(IDictionary<BaseAltNameKey, String> alternateBaseNames)
        {
            return alternateBaseNames.Count == 0;
        }

        /// <summary>
        /// Position i of the flag string selects can i of the sorted list when it holds '1', and
        /// any other character skips that can, so '101' selects the first and third cans. A string
        /// longer than the list throws ArgumentOutOfRangeException.
        /// </summary>
        private static List<ICanSize> ParseCanSizes(String availableQuantities, IList<ICanSize> allSupportedCanSizes)
        {
            List<ICanSize> applicableCanSizes = new List<ICanSize>();
            for (int i = 0; i < availableQuantities.Length; i++)
            {
                if (availableQuantities[i] == '1')
                {
                    applicableCanSizes.Add(allSupportedCanSizes[i]);
                }
            }
            return applicableCanSizes;
        }

        private static void ParseColorantAndBasesInfo(TextReader optionDatStream, PaintDatabase paintDatabase, List<ICanSize> allSupportedCanSizes, Dictionary<BaseAltNameKey, string> alternateBaseNames)
        {
            for (var lineItem = optionDatStream.ReadLine();
                 lineItem != null;
                 lineItem = optionDatStream.ReadLine())
            {
                var lineItems = lineItem.Split(new[] { ',' });
                // OPTIONS.DAT path lines have exactly two fields: a string with one character per
                // category, then the colorant file, as in '0A1,x.xc'.
                if (lineItems.Length == 2 && lineItems[1].ToLower().EndsWith(".xc"))
                {
                    paintDatabase.AddColorantFileOptionPath(ParseCategorySelections(lineItems[0], paintDatabase), lineItems[1]);
                }
                else if (lineItems.Length >= 3 && lineItems[0].ToLower().EndsWith(".xc"))
                {
                    paintDatabase.AddCanSizesForColorantFile(lineItems[0], ParseCanSizes(lineItems[1], allSupportedCanSizes));
                    ParseBases(lineItems, paintDatabase, allSupportedCanSizes, alternateBaseNames);

                }
            }

        }

        /// <summary>
        /// Each field but the last is parsed as an index into the options of the category at the
        /// same position; a non-numeric field or an index past the end throws.
        /// </summary>
        private static CategorySelections ParseCategorySelections(IList<string> lineItems, PaintDatabase paintDatabase)
        {
            var selectedOptions = new List<Option>(lineItems.Count - 1);
            for (int i = 0; i < lineItems.Count - 1; i++)
            {
                var optionIndex = int.Parse(lineItems[i]);
                selectedOptions.Add(paintDatabase.GetOptionCategories()[i].Options[optionIndex]);
            }

            return CreateCategorySelection(selectedOptions);
        }

        /// <summary>
        /// Decodes one character per category: digits give 0 to 9, and letters count up from 10, so
        /// 'C' gives 12. With three categories, '0A1' selects options 0, 10 and 1.
        /// </summary>
        private static CategorySelections ParseCategorySelections(String pathDefinition, IPaintDatabase paintDatabase)
        {
            var numberOfCategories = paintDatabase.GetOptionCategories().Count;

            // A length mismatch is only logged. The loop still runs over the full category count,
            // so extra characters in a longer string are ignored.
            if (pathDefinition.Length != numberOfCategories)
            {
                Log.Warn(string.Format("The number of colorant path definition selections [{0}] does not match the supported number of category options [{1}] in database {2}.  This database is technically illegal, but we will load it anyways.", pathDefinition.Length, numberOfCategories, paintDatabase.DatabasePartNumber));
            }
            var selectedOptions = new List<Option>(numberOfCategories);
            for (int i = 0; i < numberOfCategories; i++)
            {
                int optionIndex;
                if (pathDefinition[i] >= 'A')
                {
                    optionIndex = pathDefinition[i] - 'A' + 10; //the A is value starts at "10".           
                }
                else
                {
                    optionIndex = pathDefinition[i] - '0';
                }

                selectedOptions.Add(paintDatabase.GetOptionCategories()[i].Options[optionIndex]);
            }

            return CreateCategorySelection(selectedOptions);
        }

        private static CategorySelections CreateCategorySelection(IList<Option> selectedOptions)
        {
            // CategorySelections is built only for one to four options; any other count, zero
            // categories included, is logged and throws ApplicationException.
            switch (selectedOptions.Count)
            {
                case 1: return new CategorySelections(selectedOptions[0]);
                case 2: return new CategorySelections(selectedOptions[0], selectedOptions[1]);
                case 3: return new CategorySelections(selectedOptions[0], selectedOptions[1], selectedOptions[2]);
                case 4: return new CategorySelections(selectedOptions[0], selectedOptions[1], selectedOptions[2], selectedOptions[3]);
            }

            Log.Error(string.Format("Failed to parse the colorant path definition because it has an invalid number of options [{0}].  1-4 are the only valid number.", selectedOptions.Count));
            throw new ApplicationException("Failed to parse the colorant path definition");
        }

        private static Category ParseCategory(TextReader optionDat)
        {
            //first line of the category describes the category
            var categoryLineItems = optionDat.ReadLine().Split(new[] { ',' });

            // Empty fields are dropped anywhere in the line, not only at its end, so each removed
            // field shifts the later fields left by one.
            categoryLineItems = categoryLineItems.Where(categoryLineItem => !StringUtils.IsEmpty(categoryLineItem)).ToArray(); //Some of the ProductLine .dat already have an extra comma in them so we are going to just remove them.


            // A line whose first field is exactly PL becomes the product line category; any other
            // line must start with a numeric category index.
            if (categoryLineItems[0].Equals("PL"))
            {
                return CreateProductLineCategory(categoryLineItems);
            }
            return CreateNormalCategory(categoryLineItems);
        }

        private static Category CreateNormalCategory(string[] categoryLineItems)
        {
            // Field 0 is the index, field 1 the option count and field 4 the name; fields 2 and 3
            // are not read. Options follow as pairs from field 5, so '1,2,p,q,Base,a,b,c,d' has 9
            // fields, passes the check because 9 minus 5 is 2 times 2, and yields options (a,b)
            // and (c,d).
            var zeroBasedCategoryIndex = int.Parse(categoryLineItems[0]);
            var numberOfQuantities = int.Parse(categoryLineItems[1]);
            var categoryName = categoryLineItems[4];
            // A mismatch is only written to the console and parsing continues, so the options list
            // is built from whatever pairs are present.
            if (categoryLineItems.Length - 5 != numberOfQuantities * 2)
            {
                Console.WriteLine(string.Format("The number of options for category index {0} does not match the number of available category options", zeroBasedCategoryIndex));
            }
            var options = new List<Option>(numberOfQuantities);

            for (int i = 5; i < categoryLineItems.Length; i += 2)
            {
                options.Add(new Option(categoryLineItems[i], categoryLineItems[i + 1]));
            }
            return new Category(categoryName, GetCategoryTypeForIndex(zeroBasedCategoryIndex), options);
        }

        private static ECategoryType GetCategoryTypeForIndex(int categoryIndex)
        {
            // Only indexes 0, 1 and 2 are accepted, giving ink, base and color; any other index
            // throws ApplicationException.
            switch (categoryIndex)
            {
                case 0: return ECategoryType.Ink;
                case 1: return ECategoryType.Base;
                case 2: return ECategoryType.Color;
                default:
                    throw new ApplicationException(string.Format("Category Index [{0}] is invalid", categoryIndex));
            }
        }

        private static Category CreateProductLineCategory(string[] categoryLineItems)
        {
            var options = new List<Option>(categoryLineItems.Length);
            // Option names start at field 2, so field 1 is skipped, and each option gets an empty
            // second value.
            for (int i = 2; i < categoryLineItems.Length; i++)
            {
                options.Add(new Option(categoryLineItems[i], string.Empty));
            }

            return new Category(Strings.ProductLine, ECategoryType.ProductLine, options);
        }

        /// <summary>
        /// NAME.DAT is required. Its first three lines are read in order and the third is passed as
        /// the first constructor argument; if lines are missing, null values are passed rather than
        /// raising an error here.
        /// </summary>
        private static PaintDatabase CreatePaintDatabaseFromNameDat(String path)
        {
            var nameDatPath = Path.Combine(path, "NAME.DAT");
            if (!File.Exists(nameDatPath))
            {
                Log.Error(string.Format("Failed to load 703 database because it does not contain a NAME.DAT file [{0}]", nameDatPath));
                throw new FileNotFoundException(string.Format(Strings.FailedToLoadDatabaseFile, nameDatPath));
            }
            using (var nameDatStream = File.OpenText(nameDatPath))
            {
                var firstLine = nameDatStream.ReadLine();
                var secondLine = nameDatStream.ReadLine();

                return new PaintDatabase(nameDatStream.ReadLine(), path, firstLine, secondLine);
            }

        }

        public IPaintDatabase Load803Database(string path)
        {
            return null;
        }

        /// <summary>
        /// Builds the delimiters source from the folder path of the given database.
        /// </summary>
        public IDelimiters GetDelimiters(IDatabase database)
        {
            return new NameDat(database.Path);
        }
    }
}
