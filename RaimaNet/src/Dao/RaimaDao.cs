/*
 * Reads and writes the native fandeck and formula book databases through wrapper objects
 * (CMRFandeck, FormulaBookDatabase, MRFormBook, MRConfig). It turns their records into the
 * program's colors, formulas, can sizes and designators. Most database methods open a native
 * handle, set WombatConstants.IsRaimaBusy while it is open, then close the handle and clear the
 * flag, usually in a finally block. Read paths first load the colorant name table, can sizes,
 * delimiters and the optional FormulaDisplay.xml pigment colors, then decode each formula's seven
 * colorant slots into pigment quantities. Formula book items and can sizes are cached per database
 * and NameDat objects per path, so later queries avoid reopening the book.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using log4net;
using SoldaTix;
using SoldaTix.CanSizes;
using SoldaTix.Fandeck;
using SoldaTix.Linking;
using SoldaTix.ProductNames;
using SoldaTix.Utility;
using EvreRo.Crf;
using EvreRo.Dao;
using System.Drawing;
using System.Xml.Linq;

namespace RaimaNet.Dao
{
    /// <summary>
    /// Implements IRaimaDao on the native wrappers. Its state is the injected linker and
    /// installed-databases source plus three lookup caches; the caches fill lazily, and no member
    /// of this class removes entries from them.
    /// </summary>
    public class RaimaDao : IRaimaDao
    {
        /// <summary>
        /// Used only to report a missing FormulaDisplay.xml next to a formula book.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(RaimaDao));
        /// <summary>
        /// Number of colorant slots in one formula record; the native shot, flag and colorant
        /// arrays are read at indexes 0 to 6.
        /// </summary>
        private const int MaxColorantsInFormula = 7;
        /// <summary>
        /// Number of can-name slots in the formula book configuration that AddDefaultCans scans,
        /// indexes 0 to 9.
        /// </summary>
        private const int MaxCanSize = 10;

        /// <summary>
        /// Finds the fandecks linked to a formula book, and maps formula book colors to fandeck
        /// numbers when swatches are resolved.
        /// </summary>
        private readonly ILinker _linker;
        private readonly IInstalledDatabasesDao _installedDatabasesDao;
        /// <summary>
        /// NameDat objects keyed by database path, reused by
        /// GetFormulasForFormulaBookColorAndNumber so each path is parsed once per instance.
        /// </summary>
        private readonly IDictionary<string, NameDat> _nameDats = new Dictionary<string, NameDat>();
        /// <summary>
        /// Formula book items per database, filled by LoadFormulaBookItems on first use; a failed
        /// open leaves no entry, so the next request retries.
        /// </summary>
        private readonly IDictionary<IDatabase, IList<FormulaBookItem>> _formulaBookDatabaseToFormulaBookItems = new Dictionary<IDatabase, IList<FormulaBookItem>>();
        /// <summary>
        /// Can sizes per database, filled by LoadCanSizes the first time GetCanSizes asks for a
        /// database.
        /// </summary>
        private readonly IDictionary<IDatabase, IList<ICanSize>> _databasesToCanSizes = new Dictionary<IDatabase, IList<ICanSize>>();

        public RaimaDao(ILinker linker, IInstalledDatabasesDao installedDatabasesDao)
        {
            // Only stores the collaborators; no database is opened until a method needs one.
            _linker = linker;
            _installedDatabasesDao = installedDatabasesDao;
        }

        public IList<IDatabase> FandeckDatabaseList
        {
            // Same source as FandeckDatabases; both hand back whatever list the
            // installed-databases DAO returns.
            get { return _installedDatabasesDao.GetFandeckDatabases(); }
        }

        public IList<IDatabase> FormulaBookDatabaseList
        {
            // Wraps the DAO result in a new List, so callers can add or remove entries without
            // touching the list the DAO returned.
            get { return new List<IDatabase>(_installedDatabasesDao.GetFormulaBookDatabases()); }
        }
       
        /// <summary>
        /// Handed to every FormulaAmountConverter that the single-color formula lookups build.
        /// </summary>
        public bool FormulaRounding { get; set; }

        #region Fandeck Data Creation

        /// <summary>
        /// Creates a new, empty fandeck database in the given folder; the wrapper is disposed as
        /// soon as creation returns.
        /// </summary>
        public void CreateRaimaFandeck(string fandeckOutputFolder)
        {
            using (CMRFandeck cmrFandeck = new CMRFandeck())
            {
                cmrFandeck.CreateNewDatabase(fandeckOutputFolder);
            }
        }

        /// <summary>
        /// Appends colors to an existing fandeck database. Each color becomes a fandeck_color_wrap
        /// with name, number, native geometry and three reflectance arrays, and the records are
        /// pushed in batches. Progress is incremented once per color, before any batch write.
        /// </summary>
        public void AddRaimaFandeckColors(string fandeckDirectory, IList<FandeckColor> fandeckColors, IProgressReporter progressReporter)
        {
            using (CMRFandeck cmrFandeck = new CMRFandeck())
            {
                try
                {
                    // Set before opening, so it covers the whole time the native database is open;
                    // the finally block clears it even if opening or a write throws.
                    WombatConstants.IsRaimaBusy = true;
                    cmrFandeck.OpenDatabase(fandeckDirectory);

                    // Colors collect in this native vector and reach the database in batches
                    // rather than one call per color.
                    using (vectorfandeckdata outVector = new vectorfandeckdata())
                    {
                        int vectorFandeckDataCount = 0;
                        foreach (FandeckColor fandeckColor in fandeckColors)
                        {
                            using (fandeck_color_wrap outRecord = new fandeck_color_wrap())
                            {
                                outRecord.setName(fandeckColor.Name);
                                outRecord.setNumber(fandeckColor.Number);
                                outRecord.setNativeReflsGeometry((int)fandeckColor.NativeGeometry);
                                // The loop bound is the native reflectance count. For each index
                                // the 16-band reflectances for 0/45, sphere-included and
                                // sphere-colorgen geometry are fetched and written into the
                                // record's matching native float arrays.
                                for (int i = 0; i < fandeckColor.GetNativeReflectances().Count(); ++i)
                                {
                                    RaimaNet.floatArray_setitem(outRecord.refls_0_45, i, fandeckColor.GetReflectances16(ColorLibWrapper.ColorSpace.EGeometry.Geometry045)[i]);
                                    RaimaNet.floatArray_setitem(outRecord.refls_xriteIncluded, i, fandeckColor.GetReflectances16(ColorLibWrapper.ColorSpace.EGeometry.GeometrySphereIncluded)[i]);
                                    RaimaNet.floatArray_setitem(outRecord.refls_colorgenIncluded, i, fandeckColor.GetReflectances16(ColorLibWrapper.ColorSpace.EGeometry.GeometrySphereColorgen)[i]);
                                }
                                outVector.Add(outRecord);
                                progressReporter.IncrementProgress();
                            }
                            // Post-increment: the test sees the count before one is added, so the
                            // first flush comes after 5002 buffered colors (test value 5001 >
                            // 5000). The counter then restarts at 0, so each later batch also
                            // holds 5002.
                            if (vectorFandeckDataCount++ > 5000)
                            {
                                cmrFandeck.AddFandeckColors(outVector);
                                outVector.Clear();
                                vectorFandeckDataCount = 0;
                            }
                        }
                        // Writes what is left after the last full batch; when the color count is
                        // an exact multiple of 5002 this call receives an empty vector.
                        cmrFandeck.AddFandeckColors(outVector);
                    }
                }
                finally
                {
                    // Runs even when OpenDatabase or a batch write threw, before the using block
                    // disposes the wrapper.
                    cmrFandeck.CloseDatabase();
                    WombatConstants.IsRaimaBusy = false;
                }
            }
        }

        /// <summary>
        /// Exact match of the given path against each installed formula book's Path; returns null
        /// when none matches.
        /// </summary>
        public IDatabase FormulaBookAtPath(string databasePath)
        {
            return FormulaBookDatabases.FirstOrDefault(formulaBookDatabase => formulaBookDatabase.Path.Equals(databasePath));
        }

        /// <summary>
        /// Same exact-path lookup over the color matching databases, null when none matches.
        /// </summary>
        public IDatabase PaintDatabaseAtPath(string databasePath)
        {
            return PaintDatabases.FirstOrDefault(database => database.Path.Equals(databasePath));
        }

        /// <summary>
        /// Writes one converter result into a formula book database. Each color becomes a
        /// CUniversalRecord holding names, menu options, can availability, the delimiter titles and
        /// units, and one slot per non-zero colorant, added with AddRecord. Returns false when the
        /// book cannot be initialized or opened or a record is rejected; colors skipped for zero
        /// quantities do not change the result.
        /// </summary>
        public bool AddRaimaFormulaBookColors(string formulaBookName, IMelbezaDatabaseConverterData melbezaDatabaseConverterData, IDelimiters delimiters, IConversionLogger formulaBookLogger, bool isCrfFormulaBook)
        {
            bool success = true;

            // The book location comes from the NameDat directory in the delimiters;
            // formulaBookName is only written into each record.
            using (FormulaBookDatabase formulaBookDatabase = new FormulaBookDatabase(delimiters.NameDatDirectory))
            {
                // Initialization failure returns before the busy flag is set, so nothing needs
                // resetting here.
                if (!formulaBookDatabase.Initialize())
                {
                    return false;
                }

                WombatConstants.IsRaimaBusy = true;
                // On open failure the flag set just above is cleared before returning.
                if (!formulaBookDatabase.OpenDatabase())
                {
                    WombatConstants.IsRaimaBusy = false;
                    return false;
                }

                // Colors are written in the reverse of their order in MelbezaDatabaseColors.
                foreach (MelbezaDatabaseConverterDataItem melbezaDatabaseConverterDataStatus in melbezaDatabaseConverterData.MelbezaDatabaseColors.AsEnumerable().Reverse())
                {
                    using (CUniversalRecord formulaBookColor = new CUniversalRecord())
                    {
                        formulaBookColor.ClearDataRecord();
                        formulaBookColor.SetColorName(melbezaDatabaseConverterDataStatus.FormulaColorItem.ColorCollectionItem.Name);
                        formulaBookColor.SetColorNumber(melbezaDatabaseConverterDataStatus.FormulaColorItem.ColorCollectionItem.Number);
                        formulaBookColor.SetFormulaBookName(formulaBookName);
                        // Up to three menu options are stored, in the use, sheen and quality
                        // fields, each only when it is non-empty.
                        if (!string.IsNullOrEmpty(melbezaDatabaseConverterDataStatus.FormulaColorItem.Option1Value))
                        {
                            formulaBookColor.SetUse(melbezaDatabaseConverterDataStatus.FormulaColorItem.Option1Value);
                        }

                        if (!string.IsNullOrEmpty(melbezaDatabaseConverterDataStatus.FormulaColorItem.Option2Value))
                        {
                            formulaBookColor.SetSheen(melbezaDatabaseConverterDataStatus.FormulaColorItem.Option2Value);
                        }

                        if (!string.IsNullOrEmpty(melbezaDatabaseConverterDataStatus.FormulaColorItem.Option3Value))
                        {
                            formulaBookColor.SetQuality(melbezaDatabaseConverterDataStatus.FormulaColorItem.Option3Value);
                        }

                        // A fourth option has no field in the record, so it stops the whole
                        // conversion with an ApplicationException instead of being dropped.
                        if (!string.IsNullOrEmpty(melbezaDatabaseConverterDataStatus.FormulaColorItem.Option4Value))
                        {
                            throw new ApplicationException("Formula Books do not support more than 3 menu options");
                        }

                        int message;
                        // TryParse leaves message at 0 when PopupMessage is null, empty or not an
                        // integer, so such colors are stored with spare value 0.
                        int.TryParse(melbezaDatabaseConverterDataStatus.FormulaColorItem.PopupMessage, out message);
                        formulaBookColor.SetSpare(message);
                        // The can size is stored as a position in CanNameVolumeList; see
                        // GetCanSizeIndex for what happens when the name is absent.
                        formulaBookColor.SetCanSize(GetCanSizeIndex(melbezaDatabaseConverterDataStatus.FormulaColorItem.CanSize, melbezaDatabaseConverterData.CanNameVolumeList));
                        // With a mask, bits 0 to 4 enable can slots 0 to 4 one for one: mask 0x05
                        // enables slots 0 and 2 and disables 1, 3 and 4. Slots 5 to 15 are always
                        // off, and the raw mask is also kept as the misc flag.
                        if (melbezaDatabaseConverterDataStatus.CanSizeBitMask > 0)
                        {
                            formulaBookColor.SetCanAvailability(0, (melbezaDatabaseConverterDataStatus.CanSizeBitMask & 0x0001) > 0);
                            formulaBookColor.SetCanAvailability(1, (melbezaDatabaseConverterDataStatus.CanSizeBitMask & 0x0002) > 0);
                            formulaBookColor.SetCanAvailability(2, (melbezaDatabaseConverterDataStatus.CanSizeBitMask & 0x0004) > 0);
                            formulaBookColor.SetCanAvailability(3, (melbezaDatabaseConverterDataStatus.CanSizeBitMask & 0x0008) > 0);
                            formulaBookColor.SetCanAvailability(4, (melbezaDatabaseConverterDataStatus.CanSizeBitMask & 0x0010) > 0);
                            for (int i = 5; i < 16; i++)
                            {
                                formulaBookColor.SetCanAvailability(i, false);
                            }

                            formulaBookColor.SetMiscFlag(melbezaDatabaseConverterDataStatus.CanSizeBitMask);
                            formulaBookColor.SetConfigSpare(1);
                            formulaBookColor.SetUsesDistinctCansizes(true);
                        }
                        else
                        {
                            // No Can Size bit mask included
                            for (int i = 0; i < 3; i++)
                            {
                                // Without a mask the first three can slots are on and the rest
                                // off; misc flag and config spare are zeroed, and the
                                // distinct-can-sizes setting is left as cleared.
                                formulaBookColor.SetCanAvailability(i, true);
                            }

                            for (int i = 3; i < 16; i++)
                            {
                                formulaBookColor.SetCanAvailability(i, false);
                            }

                            formulaBookColor.SetMiscFlag(0);
                            formulaBookColor.SetConfigSpare(0);
                        }

                        // The base name comes from the color. Titles, units, prefixes and suffixes
                        // come from the delimiters, with null text replaced by an empty string or
                        // by the word none.
                        formulaBookColor.SetBaseName(melbezaDatabaseConverterDataStatus.FormulaColorItem.BaseDisplayName);
                        formulaBookColor.SetMajorTitle(delimiters.MajorTitle);
                        formulaBookColor.SetMajorUnit(delimiters.MajorUnit);
                        formulaBookColor.SetMajorPrefix(delimiters.MajorPrefix ?? "");
                        formulaBookColor.SetMajorSuffix(delimiters.MajorSuffix ?? "");

                        formulaBookColor.SetMinorTitle(delimiters.MinorTitle ?? "");
                        // For CRF books the minor unit comes from the converter data, otherwise
                        // from the delimiters; the two smaller units below follow the same rule.
                        formulaBookColor.SetMinorUnit(isCrfFormulaBook ? (int)melbezaDatabaseConverterData.MinorUnit : (int)delimiters.MinorUnit);
                        formulaBookColor.SetMinorPrefix(delimiters.MinorPrefix ?? "none"); //NOTE: none must be specified to print with minor title
                        formulaBookColor.SetMinorSuffix(delimiters.MinorSuffix ?? "none"); //NOTE: none must be specified to print with minor title

                        // set submunit to 2 if its greater because labels cannot print it
                        var subMinor = melbezaDatabaseConverterData.SubMinorUnit;
                        // A converter sub-minor unit of 4 is stored as 2, while 2 or less passes
                        // through. The clamp only affects CRF books, because other books take this
                        // unit from the delimiters.
                        if (subMinor > 2) subMinor = 2;

                        formulaBookColor.SetSubMinorTitle(delimiters.SubMinorTitle ?? "");
                        formulaBookColor.SetSubMinorUnit(isCrfFormulaBook ? (int)subMinor : (int)delimiters.SubMinorUnit);
                        formulaBookColor.SetSubMinorPrefix(delimiters.SubMinorPrefix ?? "");
                        formulaBookColor.SetSubMinorSuffix(delimiters.SubMinorSuffix ?? "none"); //NOTE: none must be specified to print with minor title

                        // set subsubmunit to 2 if its greater because labels cannot print it
                        var subSubMinor = melbezaDatabaseConverterData.SubSubMinorUnit;
                        // Same clamp for the sub-sub-minor unit: 3 becomes 2, and it again only
                        // matters for CRF books.
                        if (subSubMinor > 2) subSubMinor = 2;

                        formulaBookColor.SetSubSubMinorTitle(delimiters.SubSubMinorTitle ?? "");
                        formulaBookColor.SetSubSubMinorUnit(isCrfFormulaBook ? (int)subSubMinor : (int)delimiters.SubSubMinorUnit);
                        formulaBookColor.SetSubSubMinorPrefix(delimiters.SubSubMinorPrefix ?? "none"); //NOTE: none must be specified to print with minor title
                        formulaBookColor.SetSubSubMinorSuffix(delimiters.SubSubMinorSuffix ?? "none"); //NOTE: none must be specified to print with minor title
                        formulaBookColor.SetTerminationString(delimiters.TerminationString ?? "none"); //NOTE: none must be specified to print with terminator

                        // Counts stored colorants and also serves as the next free colorant slot,
                        // so skipped colorants leave no gaps between stored slots.
                        int numberOfColorants = 0;
                        foreach (var colorant in melbezaDatabaseConverterDataStatus.FormulaColorItem.PigmentQuantityList)
                        {
                            // CRF colorants arrive with their four parts filled, so only an
                            // all-zero split is skipped. Other colorants are first checked on
                            // total Amount, then split into parts with the delimiters and checked
                            // again.
                            if (isCrfFormulaBook)
                            {
                                // assume that the amount is parsed in order for CRFs
                                if (colorant.MajorAmount == 0 && colorant.MinorAmount == 0 && colorant.SubMinorAmount == 0 && colorant.SubSubMinorAmount == 0)
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                if (colorant.Amount == 0)
                                {
                                    continue; // colorants with 0 quantity like '$paint = 0$' will cause an exception during a print
                                }

                                // parse out the value in case the parts weren't calculated during parsing
                                colorant.GetPartsFromVolume(delimiters);

                                // do not skip if all parts are empty
                                if (colorant.MajorAmount == 0 && colorant.MinorAmount == 0 && colorant.SubMinorAmount == 0 && colorant.SubSubMinorAmount == 0)
                                {
                                    // A non-zero Amount whose split gives four zero parts has
                                    // nothing to store; it is logged with the colorant and the
                                    // formula's name, number and product, then skipped.
                                    formulaBookLogger.LogWarning(string.Format("Colorant skipped (zero quantity) for colorant [{0}] in formula [{1}]/[{2}]/[{3}]"                                                                                , colorant.PigmentName
                                                                                                                                                                                , melbezaDatabaseConverterDataStatus.FormulaColorItem.ColorCollectionItem.Name
                                                                                                                                                                                , melbezaDatabaseConverterDataStatus.FormulaColorItem.ColorCollectionItem.Number
                                                                                                                                                                                , melbezaDatabaseConverterDataStatus.FormulaColorItem.ColorCollectionItem.Product));

                                    continue; // no quantity to save for this colorant
                                }
                            }

                            // The (int) casts drop any fractional part of the amounts, so 2.7
                            // would be written as 2.
                            formulaBookColor.SetColorantName(numberOfColorants, colorant.PigmentName);
                            formulaBookColor.SetMajorQuantity(numberOfColorants, (int)colorant.MajorAmount);
                            formulaBookColor.SetMinorQuantity(numberOfColorants, (int)colorant.MinorAmount);
                            formulaBookColor.SetSubMinorQuantity(numberOfColorants, (int)colorant.SubMinorAmount);
                            formulaBookColor.SetSubSubMinorQuantity(numberOfColorants, (int)colorant.SubSubMinorAmount);

                            numberOfColorants++;
                        }

                        // Only a formula that listed colorants but had every one skipped is
                        // dropped with a warning; a formula with an empty colorant list is still
                        // added with no colorant slots.
                        if (melbezaDatabaseConverterDataStatus.FormulaColorItem.PigmentQuantityList.Count > 0 && numberOfColorants == 0)
                        {
                            // formula would be saved with 0 colorants - make sure this formula has at least 1 colorant
                            formulaBookLogger.LogWarning(string.Format("Formula skipped (all colorants specified have 0 volume) for formula name:[{0}] number:[{1}]/[{2}]", 
                                                                                                                                                                               melbezaDatabaseConverterDataStatus.FormulaColorItem.ColorCollectionItem.Name,
                                                                                                                                                                                melbezaDatabaseConverterDataStatus.FormulaColorItem.ColorCollectionItem.Number,
                                                                                                                                                                                melbezaDatabaseConverterDataStatus.FormulaColorItem.ColorCollectionItem.Product));
                            continue;
                        }

                        // A rejected record stops the loop and makes the method return false.
                        // Records already added remain, and the book is still closed below.
                        if (!formulaBookDatabase.AddRecord(formulaBookColor))
                        {
                            success = false;
                            break;
                        }
                    }
                }

                // Reached after the loop ends normally or breaks on a rejected record; the return
                // for a failed open happens earlier.
                formulaBookDatabase.CloseDatabase();
                WombatConstants.IsRaimaBusy = false;
            }

            return success;
        }

        /// <summary>
        /// Returns the position of the first can whose name matches ignoring case, or the list
        /// count when none does. With QUART, GALLON, "gallon" gives 1 and "pint" gives 2.
        /// </summary>
        private static int GetCanSizeIndex(string canSize, IList<CanNameVolume> canSizeList)
        {
            return canSizeList.TakeWhile(can => !(StringUtils.EqualsIgnoreCase(can.Name, canSize))).Count();
        }

        #endregion

        /// <summary>
        /// Asks the installed-databases DAO on each read; nothing is cached.
        /// </summary>
        public IList<IDatabase> FandeckDatabases
        {
            get { return _installedDatabasesDao.GetFandeckDatabases(); }
        }

        public IList<IDatabase> FormulaBookDatabases
        {
            get { return _installedDatabasesDao.GetFormulaBookDatabases(); }
        }

        /// <summary>
        /// Reports every formula book as unlinked, without consulting the linker.
        /// </summary>
        public bool IsFormulaBookLinked(IDatabase formulaBookDatabase)
        {
            return false;
        }

        /// <summary>
        /// Returns a new empty list for any database.
        /// </summary>
        public List<IDatabase> GetLinkedDatabaseFor(IDatabase database)
        {
            return new List<IDatabase>();
        }

        /// <summary>
        /// Each read creates an MRConfig, reads the CBO value and disposes the config, so the value
        /// is never cached.
        /// </summary>
        public uint CboNumber
        {
            get
            {
                using (MRConfig mrConfig = new MRConfig())
                {
                    return mrConfig.GetCBO();
                }
            }
        }

        /// <summary>
        /// These three also query the installed-databases DAO on every read.
        /// </summary>
        public IList<IDatabase> PaintDatabases { get { return _installedDatabasesDao.GetColorMatchingDatabases(); } }
        public IList<IDatabase> ScreenSaverDatabases { get { return _installedDatabasesDao.GetScreenSaverDatabases(); } }
        public IList<IDatabase> LogoDatabases { get { return _installedDatabasesDao.GetLogoDatabases(); } }

        /// <summary>
        /// Reads every color of a fandeck database and builds FandeckColor objects through the
        /// factory. Progress goes from 0 to 50 percent. Throws ApplicationException for any
        /// database whose type is not FandeckDB.
        /// </summary>
        public List<FandeckColor> LoadFandeckColors(IFandeckColorFactory fandeckColorFactory, IDatabase database, GenericEventWithIntHandler onUpdatePercentComplete, 
            GenericEventWithStringHandler onUpdateBusyMessage, string analyzingDatabaseStatus, string preparingToConvertStatus, string readingRecordStatus)
        {
            if (database.Type != EDatabaseType.FandeckDB)
            {
                throw new ApplicationException("IDatabase type [" + database.Type + "] does not support loading of Fandeck");
            }

            List<FandeckColor> loadedFandeckColors = new List<FandeckColor>();

            // Three 16-band buffers are allocated once and overwritten for every record before the
            // factory call.
            float[] reflectances_0_45 = new float[16];
            float[] reflectances_x_rite_included = new float[16];
            float[] reflectances_color_gen_included = new float[16];

            // Both handlers must be set for any event to fire; if either is null the load runs
            // without progress or messages.
            bool raiseProgressEvents = onUpdateBusyMessage != null && onUpdatePercentComplete != null;

            using (CMRFandeck cmrFandeck = new CMRFandeck())
            {
                try
                {
                    WombatConstants.IsRaimaBusy = true;

                    cmrFandeck.OpenDatabase(database.Path);

                    if (raiseProgressEvents)
                    {
                        onUpdateBusyMessage.FireEvent(analyzingDatabaseStatus);
                    }

                    using (vectorfandeckdata fandeckColors = new vectorfandeckdata())
                    {
                        // All records are copied into the vector first, so the database is closed
                        // and the flag cleared before conversion starts. The finally block closes
                        // again for exceptions raised before this point.
                        cmrFandeck.GetFandeckColors(fandeckColors);
                        cmrFandeck.CloseDatabase();
                        WombatConstants.IsRaimaBusy = false;

                        int colorCount = fandeckColors.Count;
                        if (raiseProgressEvents)
                        {
                            // preparingToConvertStatus is a format string that receives the color
                            // count as its first argument.
                            onUpdateBusyMessage.FireEvent(string.Format(preparingToConvertStatus, colorCount));
                        }

                        int cntr = 0;
                        foreach (fandeck_color_wrap fandeckColor in fandeckColors)
                        {
                            for (int i = 0; i < reflectances_0_45.Length; ++i)
                            {
                                reflectances_0_45[i] = RaimaNet.floatArray_getitem(fandeckColor.refls_0_45, i);
                                reflectances_x_rite_included[i] = RaimaNet.floatArray_getitem(fandeckColor.refls_xriteIncluded, i);
                                reflectances_color_gen_included[i] = RaimaNet.floatArray_getitem(fandeckColor.refls_colorgenIncluded, i); 
                            }

                            int nativeGeometry = fandeckColor.getNativeReflsGeometry();
                            // The stored geometry integer is cast back to EGeometry, the reverse
                            // of the cast used when colors are written.
                            FandeckColor fandeckColorItem = fandeckColorFactory.CreateFandeckColor(fandeckColor.getName(), fandeckColor.getNumber(), fandeckColor.getIndex(), (ColorLibWrapper.ColorSpace.EGeometry)nativeGeometry, reflectances_0_45, reflectances_x_rite_included, reflectances_color_gen_included);
                            loadedFandeckColors.Add(fandeckColorItem);

                            cntr++;
                            if (raiseProgressEvents)
                            {
                                // With 1300 colors, record 650 gives (650 / 1300) * 50 = 25; since
                                // 650 is a multiple of 13, that percentage and the record count
                                // are reported. Records not divisible by 13 report nothing.
                                var percentComplete = (cntr / (float) colorCount)*50;
                                if (cntr%13 == 0)
                                {
                                    onUpdatePercentComplete.FireEvent((int) percentComplete);
                                    onUpdateBusyMessage.FireEvent(string.Format(readingRecordStatus, cntr, colorCount));
                                }
                            }
                        }
                    }
                }
                finally
                {
                    cmrFandeck.CloseDatabase();
                    WombatConstants.IsRaimaBusy = false;
                }
            }
            // Returned after the finally block has closed the database and cleared the flag.
            return loadedFandeckColors;
        }

        /// <summary>
        /// Builds a fresh NameDat from the database path on every call. Unlike
        /// GetFormulasForFormulaBookColorAndNumber, it does not use the _nameDats cache.
        /// </summary>
        public IDelimiters GetDelimiters(IDatabase database)
        {
            return new NameDat(database.Path);
        }

        /// <summary>
        /// Convenience overload: null handlers switch every progress event off, so the empty status
        /// strings are never formatted.
        /// </summary>
        public IList<IColorItem> GetColorsItemsFormulasForFormulaBook(IDatabase database, out IDictionary<IColorItem, IList<Formula>> formulas, out int totalFormulas)
        {
            return GetColorsItemsFormulasForFormulaBook(database, null, null, "", "", "", out formulas, out totalFormulas);
        }

        /// <summary>
        /// Loads every color of a formula book with all its formulas, decoded into pigment
        /// quantities and can sizes, and returns the colors in vector order. formulas maps each
        /// color to its list, and totalFormulas counts the formulas over all colors.
        /// </summary>
        public IList<IColorItem> GetColorsItemsFormulasForFormulaBook(IDatabase database, GenericEventWithIntHandler onUpdatePercentComplete,
            GenericEventWithStringHandler onUpdateBusyMessage, string analyzingDatabaseStatus, string preparingToConvertStatus, string readingRecordStatus,
            out IDictionary<IColorItem, IList<Formula>> formulas, out int totalFormulas)
        {
            List<IColorItem> colorItems = new List<IColorItem>();
            formulas = new Dictionary<IColorItem, IList<Formula>>();
            totalFormulas = 0;

            bool raiseProgressEvents = onUpdateBusyMessage != null && onUpdatePercentComplete != null;

            using (MRFormBook formulaBookDatabase = new MRFormBook())
            {
                try
                {
                    WombatConstants.IsRaimaBusy = true;
                    formulaBookDatabase.OpenDataBase(database.Path);
                    if (raiseProgressEvents)
                    {
                        onUpdateBusyMessage.FireEvent(analyzingDatabaseStatus);
                    }

                    // The slot values read below are positions in this colorant name array.
                    string[] colorants = LoadFormulaBookColorants(formulaBookDatabase);
                    // Null when FormulaDisplay.xml is missing or lacks an AvailablePigments
                    // element; pigments then carry no RGB value.
                    XElement formulaDisplayAvailableColorants = GetFormulaDisplayAvailablePigmentsElement(LoadFormulaDisplayFile(database.Path));
                    // Can sizes come from the predefined list for the database, else from the
                    // book's cans, else from its configured default names.
                    var canSizeList = GetCanSizesForFormulaBook(formulaBookDatabase, database);
                    IDelimiters delimiters = GetDelimiters(database);
                    var nameDat = new NameDat(database.Path);

                    using (vectorfbname formulaBookColors = new vectorfbname())
                    {
                        // Names and formula data for all colors are copied into the vector here,
                        // so the book is closed right after; the finally block calls CloseFB again
                        // on the error path.
                        formulaBookDatabase.GetColorsNames(formulaBookColors);
                        formulaBookDatabase.CloseFB();
                        int cntr = 0;
                        int colorCount = formulaBookColors.Count;
                        if (raiseProgressEvents)
                        {
                            onUpdateBusyMessage.FireEvent(string.Format(preparingToConvertStatus, colorCount));
                        }
                        WombatConstants.IsRaimaBusy = false;
                        foreach (formbook_color_wrap formulaBookColor in formulaBookColors)
                        {
                            string colorName = formulaBookColor.getName();
                            string colorNumber = formulaBookColor.getNumber();

                            ColorItem colorItem = new ColorItem(colorName, colorNumber, database.Name, database.Part, database.Type);
                            IList<Formula> formulaList = new List<Formula>();
                            colorItems.Add(colorItem);
                            cntr++;
                            if (raiseProgressEvents)
                            {
                                // Progress again runs to 50 percent but fires on every third
                                // color; for 300 colors, color 150 reports 25.
                                var percentComplete = (cntr/(float) colorCount)*50;
                                if (cntr%3 == 0)
                                {
                                    onUpdatePercentComplete.FireEvent((int) percentComplete);
                                    onUpdateBusyMessage.FireEvent(string.Format(readingRecordStatus, cntr, colorCount));
                                }
                            }
                            // A color can hold several formulas, one per stored product line
                            // entry, and all of them are decoded.
                            foreach (formula_data_wrap formulaData in formulaBookColor.getFormulaData())
                            {
                                string productLine = formulaData.getProductLine();
                                float[] cost = new float[3];
                                // Fresh arrays for each formula, because each Formula receives its
                                // own cost array and quantity list.
                                short[] majorShots = new short[MaxColorantsInFormula];
                                short[] minorShots = new short[MaxColorantsInFormula];
                                short[] subMinorShots = new short[MaxColorantsInFormula];
                                short[] subSubMinorShots = new short[MaxColorantsInFormula];
                                string[] colorantNames = new string[MaxColorantsInFormula];
                                string[] colorantRGBValues = new string[MaxColorantsInFormula];

                                for (int i = 0; i < MaxColorantsInFormula; ++i)
                                {
                                    majorShots[i] = RaimaNet.shortArray_getitem(formulaData.ishot1, i);
                                    minorShots[i] = RaimaNet.shortArray_getitem(formulaData.ishot2, i);
                                    subMinorShots[i] = RaimaNet.shortArray_getitem(formulaData.ihalf_shot_flag, i);
                                    subSubMinorShots[i] = RaimaNet.shortArray_getitem(formulaData.iquarter_shot_flag, i);
                                    short colorantIndex = RaimaNet.shortArray_getitem(formulaData.icolorant, i);
                                    // A negative colorant index marks an empty slot: its name and
                                    // RGB stay null, and ConvertToPigmentQuantityList leaves it
                                    // out.
                                    if (colorantIndex >= 0)
                                    {
                                        string colorant = colorants[colorantIndex];
                                        colorantNames[i] = colorant;
                                        colorantRGBValues[i] = GetRGBColorForPigment(formulaDisplayAvailableColorants, colorant);
                                    }
                                }

                                var quantity = formulaData.iquantity;
                                var miscFlags = formulaData.imisc_flags;
                                var messageID = formulaData.imessageID;
                                for (int i = 0; i < cost.Length; i++)
                                {
                                    cost[i] = RaimaNet.floatArray_getitem(formulaData.fcost, i);
                                }

                                // The stored quantity is matched against each can's Number; First
                                // throws InvalidOperationException when no can size has that
                                // number.
                                var canSize = canSizeList.First(can => can.Number == quantity);
                                var pigmentQuantityList = ConvertToPigmentQuantityList(colorantNames, colorantRGBValues, majorShots, minorShots,
                                                                 subMinorShots, subSubMinorShots, delimiters);
                                var productOptions = FormulaBookProductLineParser.GetProductOptions(productLine);

                                // The formula keeps the full product line string together with the
                                // options parsed from it.
                                formulaList.Add(new Formula(productLine, cost, miscFlags, pigmentQuantityList, canSize, formulaData.getBase(), nameDat, messageID, productOptions));

                                totalFormulas++;
                            }

                            // Keyed by the ColorItem object created above for this color, so each
                            // color gets its own list.
                            formulas[colorItem] = formulaList;
                        }
                    }
                }
                finally
                {
                    formulaBookDatabase.CloseFB();
                    WombatConstants.IsRaimaBusy = false;
                }
            }

            return colorItems;
        }

        /// <summary>
        /// Lists the colors of a formula book by name and number without decoding formulas; the
        /// book is closed right after the vector is filled.
        /// </summary>
        public IList<IColorItem> GetColorsItemsForFormulaBook(IDatabase database, string searchFilter)
        {
            List<IColorItem> colorItems = new List<IColorItem>();

            using (MRFormBook formulaBookDatabase = new MRFormBook())
            {
                try
                {
                    WombatConstants.IsRaimaBusy = true;
                    formulaBookDatabase.OpenDataBase(database.Path);
                    using (vectorfbname formulaBookColors = new vectorfbname())
                    {
                        formulaBookDatabase.GetColorsNames(formulaBookColors);
                        formulaBookDatabase.CloseFB();
                        WombatConstants.IsRaimaBusy = false;
                        // Each entry becomes a ColorItem tagged with the database's name, part and
                        // type.
                        colorItems.AddRange(formulaBookColors.Select(formulaBookColor => new {formulaBookColor, name = formulaBookColor.getName()}).Select(c => new {c, number = c.formulaBookColor.getNumber()}).Select(c => new ColorItem(c.c.name, c.number, database.Name, database.Part, database.Type)));
                    }
                }
                finally
                {
                    formulaBookDatabase.CloseFB();
                    WombatConstants.IsRaimaBusy = false;
                }
            }

            return colorItems;
        }

        /// <summary>
        /// Builds one designator per stored formula for every color whose name or number contains
        /// the filter, ignoring case, leaving out products named in disabledProducts. Items and can
        /// sizes come from the per-database caches, so only the first call per database opens it.
        /// </summary>
        public IList<FormulaDesignator> GetFormulaDesignatorsForAllProductsForFormulaBook(IDatabase database, string nameNumberSearchFilter, IProductNames productNames, IFandeckDao fandeckDao, IList<string> disabledProducts)
        {
            List<FormulaDesignator> formulaDesignators = new List<FormulaDesignator>();
            IEnumerable<FormulaBookItem> formulaBookColors = GetFormulaBookItems(database, fandeckDao);
            IEnumerable<ICanSize> canSizes = GetCanSizes(database);
            // nameNumberSearchFilter must not be null; an empty filter keeps every color.
            string searchFilter = nameNumberSearchFilter.ToLower();
            
            foreach (FormulaBookItem formulaBookColor in formulaBookColors)
            {
                string colorName = formulaBookColor.ColorName;
                string colorNumber = formulaBookColor.ColorNumber;
                Color colorSwatch = formulaBookColor.ColorSwatch;

                // With filter "blu", a color named "Sky Blue" is kept because both sides are
                // lower-cased; a color whose number contains "blu" is kept as well.
                if (!string.IsNullOrEmpty(searchFilter) && !colorName.ToLower().Contains(searchFilter) && !colorNumber.ToLower().Contains(searchFilter))
                {
                    continue;
                }

                // The swatch comes from the cached item, resolved once through the linked fandecks
                // when the cache was filled.
                var formulaDesignatorsForColorAndAllProducts = CreateFormulaDesignatorsForColorAndAllProducts(canSizes, formulaBookColor.FormulaDatas, productNames, colorName, colorNumber, colorSwatch, database, disabledProducts);
                formulaDesignators.AddRange(formulaDesignatorsForColorAndAllProducts);
            }

            return formulaDesignators;
        }

        /// <summary>
        /// Builds at most one designator per matching color: the first formula whose parsed options
        /// equal optionSelections, labelled with productLineName. Colors without such a formula
        /// yield null, and the final Where drops them.
        /// </summary>
        public IList<FormulaDesignator> GetFormulaDesignatorsForFormulaBook(IDatabase database, string nameNumberSearchFilter, IList<string> optionSelections, string productLineName, IFandeckDao fandeckDao)
        {
            List<FormulaDesignator> formulaDesignators = new List<FormulaDesignator>();
            IEnumerable<FormulaBookItem> formulaBookColors = GetFormulaBookItems(database, fandeckDao);
            IEnumerable<ICanSize> canSizes = GetCanSizes(database);
            string searchFilter = nameNumberSearchFilter.ToLower();
            // The chain carries name, number and swatch through anonymous types, applies the same
            // case-insensitive filter as the all-products method, and then builds designators.
            formulaDesignators.AddRange(formulaBookColors.Select(formulaBookColor => new { formulaBookColor, colorName = formulaBookColor.ColorName }).Select(c => new { c, colorNumber = c.formulaBookColor.ColorNumber }).Select(c => new { c, colorSwatch = c.c.formulaBookColor.ColorSwatch }).Where(c => string.IsNullOrEmpty(searchFilter) || c.c.c.colorName.ToLower().Contains(searchFilter) || c.c.colorNumber.ToLower().Contains(searchFilter)).Select(c => CreateFormulaDesignatorForColorAndProduct(canSizes, c.c.c.formulaBookColor.FormulaDatas, optionSelections, productLineName, c.c.c.colorName, c.c.colorNumber, c.colorSwatch, database)).Where(formulaDesignatorForColorAndProduct => formulaDesignatorForColorAndProduct != null));
            return formulaDesignators;
        }

        /// <summary>
        /// Fills the cache on the first request. A RaimaDbException while opening gives an empty
        /// list that is not cached, so the next call tries again.
        /// </summary>
        private IEnumerable<FormulaBookItem> GetFormulaBookItems(IDatabase database, IFandeckDao fandeckDao)
        {
            if (!_formulaBookDatabaseToFormulaBookItems.ContainsKey(database))
            {
                try
                {
                    LoadFormulaBookItems(database, fandeckDao);
                }
                catch (RaimaDbException)
                {
                    // Other exception types from LoadFormulaBookItems are not caught here and
                    // reach the caller.
                    return new List<FormulaBookItem>();
                }
            }

            return _formulaBookDatabaseToFormulaBookItems[database];
        }

        /// <summary>
        /// Loads can sizes into the cache on first use; LoadCanSizes adds no entry when the book
        /// cannot be opened.
        /// </summary>
        private IEnumerable<ICanSize> GetCanSizes(IDatabase database)
        {
            if (!_databasesToCanSizes.ContainsKey(database))
            {
                LoadCanSizes(database);
            }

            return _databasesToCanSizes[database];
        }

        /// <summary>
        /// Opens the book, derives its can sizes and caches them. An open failure is swallowed, and
        /// the finally block still closes the book and clears the busy flag.
        /// </summary>
        private void LoadCanSizes(IDatabase database)
        {
            using (MRFormBook formulaBookDatabase = new MRFormBook())
            {
                try
                {
                    TryOpenFormulaBook(database, formulaBookDatabase);

                    _databasesToCanSizes.Add(database, GetCanSizesForFormulaBook(formulaBookDatabase, database));
                }
                catch (RaimaDbException)
                {
                    return;
                }
                finally
                {
                    formulaBookDatabase.CloseFB();
                    WombatConstants.IsRaimaBusy = false;
                }
            }
        }

        /// <summary>
        /// Reads all colors of a book once. For each it keeps the name, number, swatch color, and
        /// each formula's product line, quantity and misc flags; the list is cached under the
        /// database.
        /// </summary>
        private void LoadFormulaBookItems(IDatabase database, IFandeckDao fandeckDao)
        {
            using (MRFormBook formulaBookDatabase = new MRFormBook())
            {
                try
                {
                    using (vectorfbname formulaBookColors = new vectorfbname())
                    {
                        TryOpenFormulaBook(database, formulaBookDatabase);
                        formulaBookDatabase.GetColorsNames(formulaBookColors);
                        formulaBookDatabase.CloseFB();
                        WombatConstants.IsRaimaBusy = false;

                        // Linked fandecks are looked up once per book and reused for every color's
                        // swatch.
                        var linkedFandecks = _linker.GetFandecksLinkedToFormulaBook(FandeckDatabaseList, database);
                        // Each color's swatch lookup may ask the linker and fandeckDao once per
                        // linked fandeck, so the work grows with colors times linked fandecks.
                        var fbItems = formulaBookColors.Select(formulaBookColor => new { formulaBookColor, name = formulaBookColor.getName() }).Select(c => new { c, number = c.formulaBookColor.getNumber() }).Select(c => new { c, swatch = GetFormulaBookColor(database, c.c.name, c.number, fandeckDao, linkedFandecks) }).Select(c => new { c, formulaDatas = c.c.c.formulaBookColor.getFormulaData().Select(formulaData => new FormulaBookFormulaData(formulaData.getProductLine(), formulaData.iquantity, formulaData.imisc_flags)).ToList() }).Select(c => new FormulaBookItem(c.c.c.c.name, c.c.c.number, c.c.swatch, c.formulaDatas)).ToList();
                        _formulaBookDatabaseToFormulaBookItems.Add(database, fbItems);
                    }
                }
                finally
                {
                    formulaBookDatabase.CloseFB();
                    WombatConstants.IsRaimaBusy = false;
                }
            }
        }

        /// <summary>
        /// Tries each linked fandeck in order and returns the RGB color of the first fandeck color
        /// the linker maps this name and number to. Returns Color.Empty when there are no linked
        /// fandecks, no mapping or no color.
        /// </summary>
        private Color GetFormulaBookColor(IDatabase formulaBookDatabase, string name, string number, IFandeckDao fandeckDao, IEnumerable<IDatabase> linkedFandecks)
        {
            if (linkedFandecks == null || !linkedFandecks.Any())
            {
                return Color.Empty;
            }

            string linkedColorNumber;
            string linkedFandeckName;
            foreach (var linkedFandeck in linkedFandecks)
            {
                _linker.GetFandeckLinkToNumberForFormulaBookNumber(linkedFandeck, formulaBookDatabase, name, number, out linkedFandeckName, out linkedColorNumber);

                // A null fandeck name means this fandeck has no link for the color, so the next
                // fandeck is tried.
                if (linkedFandeckName == null)
                {
                    continue;
                }

                FandeckColor fandeckColor = fandeckDao.GetColorItem(linkedFandeck, linkedColorNumber, linkedFandeckName);
                if (fandeckColor != null)
                {
                    return fandeckColor.RGBColor;
                }
            }

            return Color.Empty;
        }

        /// <summary>
        /// True only when both lists have the same length and equal strings at every index,
        /// compared exactly; [A, B] and [A, b] differ, and so do [A, B] and [B, A].
        /// </summary>
        private static bool AreProductOptionsEqual(IList<string> options, IList<string> otherOptions)
        {
            if (options.Count != otherOptions.Count)
            {
                return false;
            }

            return !options.Where((t, i) => !t.Equals(otherOptions[i])).Any();
        }

        /// <summary>
        /// Returns a designator for the first formula whose options match, or null. Its can size is
        /// the one whose Number equals GetDefaultCanSizeIndex, and First throws when none does.
        /// </summary>
        private static FormulaDesignator CreateFormulaDesignatorForColorAndProduct(IEnumerable<ICanSize> canSizes, IEnumerable<FormulaBookFormulaData> formulaDatas, IList<string> optionSelections, string productLineName, string colorName, string colorNumber, Color color, IDatabase paintLine)
        {
            foreach (FormulaBookFormulaData formulaData in formulaDatas)
            {
                if (AreProductOptionsEqual(FormulaBookProductLineParser.GetProductOptions(formulaData.ProductLine), optionSelections))
                {
                    ICanSize firstIcanSize = canSizes.First(can => (can.Number == GetDefaultCanSizeIndex(formulaData)));
                    return new FormulaDesignator(colorName, colorNumber, color, paintLine, productLineName, firstIcanSize, EDatabaseType.FormulaBookDB, paintLine, productLineName, new List<SoldaTix.Paint.IBase>(), paintLine.Name);
                }
            }

            return null;
        }

        /// <summary>
        /// Uses the stored quantity when the validator allows it under the misc flags; otherwise
        /// falls back to the lowest can index enabled in those flags.
        /// </summary>
        private static int GetDefaultCanSizeIndex(FormulaBookFormulaData formulaData)
        {
            short quantity = formulaData.Quantity;

            if (FormulaBookCanSizeValidator.IsCanSizeAllowed(quantity, formulaData.MiscFlags))
            {
                return quantity;
            }

            return GetSmallestSupportedCanSizeIndex(formulaData.MiscFlags);
        }

        /// <summary>
        /// Returns the position of the lowest set bit. For flags 12 (binary 1100) bits 0 and 1 are
        /// clear, so the result is 2; for 0 the loop never runs and 0 is returned.
        /// </summary>
        private static int GetSmallestSupportedCanSizeIndex(int miscFlags)
        {
            int canSizeIndex = 0;
            for (; miscFlags != 0; miscFlags >>= 1)
            {
                if ((miscFlags & 1) == 1)
                {
                    break;
                }

                canSizeIndex++;
            }

            return canSizeIndex;
        }

        /// <summary>
        /// Creates a designator for each formula of one color whose product name, looked up from
        /// the parsed options, is not in disabledProducts. The product name is used both as the
        /// product line name and for the disabled check.
        /// </summary>
        private static IEnumerable<FormulaDesignator> CreateFormulaDesignatorsForColorAndAllProducts(IEnumerable<ICanSize> canSizes, IEnumerable<FormulaBookFormulaData> formulaDatas, IProductNames productNames, string colorName, string colorNumber, Color color, IDatabase paintLine, IList<string> disabledProducts)
        {
            List<FormulaDesignator> formulaDesignators = new List<FormulaDesignator>();

            foreach (FormulaBookFormulaData formulaData in formulaDatas)
            {
                var optionSelections = FormulaBookProductLineParser.GetProductOptions(formulaData.ProductLine);
                // Resolved for every formula before the disabled check, through the same
                // default-can rule as the single-product method.
                var firstIcanSize = canSizes.First(can => (can.Number == GetDefaultCanSizeIndex(formulaData)));
                string productLineName = productNames.GetProductNameFor(optionSelections);
                if (!disabledProducts.Contains(productLineName))
                {
                    formulaDesignators.Add(new FormulaDesignator(colorName, colorNumber, color, paintLine, productLineName, firstIcanSize, EDatabaseType.FormulaBookDB, paintLine, productLineName, new List<SoldaTix.Paint.IBase>(), paintLine.Name));
                }
            }

            return formulaDesignators;
        }

        /// <summary>
        /// Returns every formula stored for one color, plus copies converted to other can sizes
        /// when addConvertedFormulas is true. The list is empty when the lookup returns a different
        /// color.
        /// </summary>
        public IList<Formula> GetFormulasForFormulaBookColorAndNumber(IDatabase database, string colorName, string colorNumber, bool addConvertedFormulas = true)
        {
            IDelimiters delimiters = GetDelimiters(database);
            List<Formula> formulasForFormulaBookColor = new List<Formula>();

            using (MRFormBook formulaBookDatabase = new MRFormBook())
            {
                // Opening happens before the try block, so an open failure throws RaimaDbException
                // with the flag already cleared by TryOpenFormulaBook.
                TryOpenFormulaBook(database, formulaBookDatabase);

                NameDat delimiterSources;
                // The first call for a path parses its NameDat and stores it, and later calls for
                // the same path reuse it.
                if (_nameDats.ContainsKey(database.Path))
                {
                    delimiterSources = _nameDats[database.Path];
                }
                else
                {
                    delimiterSources = new NameDat(database.Path);
                    _nameDats[database.Path] = delimiterSources;
                }

                string[] colorants = LoadFormulaBookColorants(formulaBookDatabase);
                var availableCanSizes = GetCanSizesForFormulaBook(formulaBookDatabase, database);
                XElement formulaDisplayAvailableColorants = GetFormulaDisplayAvailablePigmentsElement(LoadFormulaDisplayFile(database.Path));
                // One converter with the book's can sizes, the cached NameDat and FormulaRounding
                // is shared by all formulas of the color.
                FormulaAmountConverter amountConverter = new FormulaAmountConverter(availableCanSizes, delimiterSources, FormulaRounding);

                try
                {
                    using (formbook_color_wrap formulaBookColor = new formbook_color_wrap())
                    {
                        // The record found by this lookup is checked again below ignoring case;
                        // only a color whose name and number both match yields formulas.
                        formulaBookDatabase.GetColorsName(formulaBookColor, colorName, colorNumber);
                        formulaBookDatabase.CloseFB();
                        WombatConstants.IsRaimaBusy = false;
                        string name = formulaBookColor.getName();
                        string number = formulaBookColor.getNumber();
                        if (name.ToLower().Equals(colorName.ToLower()) && number.ToLower().Equals(colorNumber.ToLower()))
                        {
                            formulasForFormulaBookColor.AddRange(LoadFormulasForColor(availableCanSizes, formulaBookColor, colorants,
                                                                                      formulaDisplayAvailableColorants, amountConverter, delimiters, addConvertedFormulas));
                        }
                    }
                }
                finally
                {
                    formulaBookDatabase.CloseFB();
                    WombatConstants.IsRaimaBusy = false;
                }
            }

            return formulasForFormulaBookColor;
        }

        /// <summary>
        /// Returns one color's formula for the given menu options at the named can size, or null
        /// when the color or options are not found. A new NameDat is parsed on every call.
        /// </summary>
        public Formula GetFormulaBookFormulaFor(IDatabase database, string colorName, string colorNumber, IList<string> optionSelections, string canSize)
        {
            IDelimiters delimiters = GetDelimiters(database);

            using (MRFormBook formulaBookDatabase = new MRFormBook())
            {
                TryOpenFormulaBook(database, formulaBookDatabase);

                NameDat delimiterSources;
                delimiterSources = new NameDat(database.Path);

                string[] colorants = LoadFormulaBookColorants(formulaBookDatabase);
                var availableCanSizes = GetCanSizesForFormulaBook(formulaBookDatabase, database);
                XElement formulaDisplayAvailableColorants = GetFormulaDisplayAvailablePigmentsElement(LoadFormulaDisplayFile(database.Path));
                FormulaAmountConverter amountConverter = new FormulaAmountConverter(availableCanSizes, delimiterSources, FormulaRounding);

                try
                {
                    using (formbook_color_wrap formulaBookColor = new formbook_color_wrap())
                    {
                        formulaBookDatabase.GetColorsName(formulaBookColor, colorName, colorNumber);
                        formulaBookDatabase.CloseFB();
                        WombatConstants.IsRaimaBusy = false;
                        string name = formulaBookColor.getName();
                        string number = formulaBookColor.getNumber();
                        if (name.ToLower().Equals(colorName.ToLower()) && number.ToLower().Equals(colorNumber.ToLower()))
                        {
                            return LoadFormula(availableCanSizes, formulaBookColor, colorants, formulaDisplayAvailableColorants,
                                                                                      amountConverter, optionSelections, canSize, delimiters);
                        }
                    }
                }
                finally
                {
                    formulaBookDatabase.CloseFB();
                    WombatConstants.IsRaimaBusy = false;
                }
            }

            return null;
        }

        /// <summary>
        /// Opens the book and leaves the busy flag set on success, so the caller must close it and
        /// clear the flag. Any non-zero return clears the flag and throws RaimaDbException carrying
        /// the code.
        /// </summary>
        private static void TryOpenFormulaBook(IDatabase database, MRFormBook fb)
        {
            WombatConstants.IsRaimaBusy = true;
            int retVal = fb.OpenDataBase(database.Path);

            /* absolutely make sure that we have it open and the version is correct */
            if (retVal != 0)
            {
                WombatConstants.IsRaimaBusy = false;
                throw new RaimaDbException("Could not open " + database.Name, retVal);
            }
        }

        /// <summary>
        /// Only the first formula whose options match is used. It is returned as stored when its
        /// can size name equals requiredCanSize exactly, otherwise converted to that size. The
        /// formula is labelled with GetLastProductLine of the product line, unlike the full string
        /// used by LoadFormulasForColor.
        /// </summary>
        private static Formula LoadFormula(IEnumerable<ICanSize> availableCanSizes, formbook_color_wrap formulaBookColor, IList<string> colorants,
            XElement availableDisplayPigments, FormulaAmountConverter amountConverter, IList<string> optionSelections, string requiredCanSize, IDelimiters delimiters)
        {
            foreach (formula_data_wrap formulaData in formulaBookColor.getFormulaData())
            {
                string productLine = formulaData.getProductLine();
                IList<string> productOptions = FormulaBookProductLineParser.GetProductOptions(productLine);
                string lastProductLine = FormulaBookProductLineParser.GetLastProductLine(productLine);
                if (AreProductOptionsEqual(FormulaBookProductLineParser.GetProductOptions(productLine), optionSelections))
                {
                    float[] cost = new float[3];
                    short[] majorShots = new short[7];
                    short[] minorShots = new short[7];
                    short[] subMinorShots = new short[7];
                    short[] subSubMinorShots = new short[7];
                    string[] colorantNames = new string[7];
                    // Sized by the seven formula slots, like the other per-slot arrays.
                    string[] colorantRGBValues = new string[7];

                    for (int i = 0; i < 7; ++i)
                    {
                        majorShots[i] = RaimaNet.shortArray_getitem(formulaData.ishot1, i);
                        minorShots[i] = RaimaNet.shortArray_getitem(formulaData.ishot2, i);
                        subMinorShots[i] = RaimaNet.shortArray_getitem(formulaData.ihalf_shot_flag, i);
                        subSubMinorShots[i] = RaimaNet.shortArray_getitem(formulaData.iquarter_shot_flag, i);
                        short colorantIndex = RaimaNet.shortArray_getitem(formulaData.icolorant, i);
                        if (colorantIndex >= 0)
                        {
                            string colorant = colorants[colorantIndex];
                            colorantNames[i] = colorant;
                            colorantRGBValues[i] = GetRGBColorForPigment(availableDisplayPigments, colorant);
                        }
                    }

                    var quantity = formulaData.iquantity;
                    var miscFlags = formulaData.imisc_flags;
                    var messageID = formulaData.imessageID;
                    for (int i = 0; i < cost.Length; i++)
                    {
                        cost[i] = RaimaNet.floatArray_getitem(formulaData.fcost, i);
                    }

                    // Holds the ICanSize whose Number equals the stored quantity; First throws
                    // when none matches.
                    var requiredCanSizeIndex = availableCanSizes.First(can => (can.Number == quantity));
                    var pigmentQuantityList = ConvertToPigmentQuantityList(colorantNames, colorantRGBValues, majorShots, minorShots,
                                                                 subMinorShots, subSubMinorShots, delimiters);

                    var requestedFormula = new Formula(lastProductLine, cost, miscFlags, pigmentQuantityList, requiredCanSizeIndex, formulaData.getBase(), amountConverter.NameDat, messageID, productOptions);
                    // Exact, case-sensitive comparison of can names: "Gallon" requested against a
                    // stored "GALLON" goes through the converter.
                    if (requiredCanSizeIndex.Name.Equals(requiredCanSize))
                    {
                        return requestedFormula;
                    }

                    return amountConverter.Convert(requestedFormula, requiredCanSize);
                }
            }

            return null;
        }

        /// <summary>
        /// Each stored formula gives a canonical Formula at its stored can size, kept only when the
        /// validator allows that size under the misc flags. When addConvertedFormulas is true the
        /// converter's output is added even if the canonical formula was not kept.
        /// </summary>
        private static IEnumerable<Formula> LoadFormulasForColor(IEnumerable<ICanSize> canSizes, formbook_color_wrap formulaBookColor, IList<string> colorants, XElement availableDisplayPigments, FormulaAmountConverter amountConverter, IDelimiters delimiters, bool addConvertedFormulas)
        {
            List<Formula> convertedFormulas = new List<Formula>();
            foreach (formula_data_wrap formulaData in formulaBookColor.getFormulaData())
            {
                string productLine = formulaData.getProductLine();
                float[] cost = new float[3];
                short[] majorShots = new short[7];
                short[] minorShots = new short[7];
                short[] subMinorShots = new short[7];
                short[] subSubMinorShots = new short[7];
                string[] colorantNames = new string[7];
                string[] colorantRGBValues = new string[7];

                for (int i = 0; i < 7; ++i)
                {
                    majorShots[i] = RaimaNet.shortArray_getitem(formulaData.ishot1, i);
                    minorShots[i] = RaimaNet.shortArray_getitem(formulaData.ishot2, i);
                    subMinorShots[i] = RaimaNet.shortArray_getitem(formulaData.ihalf_shot_flag, i);
                    subSubMinorShots[i] = RaimaNet.shortArray_getitem(formulaData.iquarter_shot_flag, i);
                    short colorantIndex = RaimaNet.shortArray_getitem(formulaData.icolorant, i);
                    if (colorantIndex >= 0)
                    {
                        string colorant = colorants[colorantIndex];
                        colorantNames[i] = colorant;
                        colorantRGBValues[i] = GetRGBColorForPigment(availableDisplayPigments, colorant);
                    }
                }

                var quantity = formulaData.iquantity;
                var miscFlags = formulaData.imisc_flags;
                var messageID = formulaData.imessageID;
                for (int i = 0; i < cost.Length; i++)
                {
                    cost[i] = RaimaNet.floatArray_getitem(formulaData.fcost, i);
                }

                var canSize = canSizes.First(can => (can.Number == quantity));
                var pigmentQuantityList = ConvertToPigmentQuantityList(colorantNames, colorantRGBValues, majorShots, minorShots,
                                                                  subMinorShots, subSubMinorShots, delimiters);
                var productOptions = FormulaBookProductLineParser.GetProductOptions(productLine);
                var canonicalFormula = new Formula(productLine, cost, miscFlags, pigmentQuantityList, canSize, formulaData.getBase(), amountConverter.NameDat, messageID, productOptions);

                if (FormulaBookCanSizeValidator.IsCanSizeAllowed(quantity, miscFlags))
                {
                    convertedFormulas.Add(canonicalFormula);
                }

                if (addConvertedFormulas)
                {
                    convertedFormulas.AddRange(amountConverter.Convert(canonicalFormula));
                }
            }
            return convertedFormulas;
        }

        /// <summary>
        /// Turns the seven slots into pigment quantities, leaving out slots without a colorant
        /// name. Each keeps its four part amounts, the delimiters that combine them and an ARGB
        /// string when the display file has one.
        /// </summary>
        private static IList<IPigmentQuantity> ConvertToPigmentQuantityList(string[] colorantNames, IList<string> colorantRGBValues, IList<short> majorShots, IList<short> minorShots,
            IList<short> subMinorShots, short[] subSubMinorShots, IDelimiters delimiters)
        {
            List<IPigmentQuantity> list = new List<IPigmentQuantity>();
            for (int i = 0; i < colorantNames.Length; ++i)
            {
                if (!string.IsNullOrEmpty(colorantNames[i]))
                {
                    // The color square is shown only when an RGB value was found, and Amount is
                    // then recomputed from the four parts so every source yields a total.
                    var pigmentQuantity = new PigmentQuantity()
                    {
                        Delimiters = delimiters,
                        PigmentName = colorantNames[i] ?? "",
                        IsColorSquareVisible = (colorantRGBValues[i] != null),
                        MajorAmount = majorShots[i],
                        MinorAmount = minorShots[i],
                        SubMinorAmount = subMinorShots[i],
                        SubSubMinorAmount = subSubMinorShots[i],
                        ARGB = colorantRGBValues[i],
                    };

                    // we might need to parse the amount out for different databases (e.g. using $paint.m1$)
                    pigmentQuantity.Amount = pigmentQuantity.CalculateVolumeFromParts();

                    list.Add(pigmentQuantity);
                }
            }

            return list;
        }

        /// <summary>
        /// Returns null when the document or its root is missing; XElement.Element also returns
        /// null when there is no AvailablePigments child.
        /// </summary>
        private static XElement GetFormulaDisplayAvailablePigmentsElement(XDocument formulaDisplayDoc)
        {
            if (formulaDisplayDoc != null)
            {
                XElement rootElement = formulaDisplayDoc.Root;
                if (rootElement != null)
                {
                    return rootElement.Element("AvailablePigments");
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the first Pigment element whose ID attribute equals colorantId exactly and returns
        /// the text of its RGB child, or null when the container, pigment or RGB element is
        /// missing. A Pigment without an ID casts to null and never matches a non-null colorant.
        /// </summary>
        private static string GetRGBColorForPigment(XContainer availablePigments, string colorantId)
        {
            if (availablePigments != null)
            {
                IEnumerable<XElement> pigments = availablePigments.Elements("Pigment").Where(c => (string) c.Attribute("ID") == colorantId);
                if (pigments.FirstOrDefault() != null)
                {
                    XElement firstOrDefault = pigments.FirstOrDefault();
                    if (firstOrDefault != null)
                    {
                        XElement firstOrDefaultRGB = firstOrDefault.Element("RGB");
                        if (firstOrDefaultRGB != null)
                        {
                            return firstOrDefaultRGB.Value; // ARGB
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Copies the native colorant names into a managed array whose positions are the colorant
        /// indexes stored in formula slots; the native vector is disposed even if reading fails.
        /// </summary>
        private static string[] LoadFormulaBookColorants(MRFormBook fb)
        {
            vectorstr colorants = new vectorstr();
            try
            {
                fb.GetColorantNames(colorants);
                string[] names = new string[colorants.Count];
                for (int i = 0; i < names.Length; ++i)
                {
                    names[i] = colorants[i];
                }

                return names;
            }
            finally
            {
                colorants.Dispose();
            }
        }

        /// <summary>
        /// Reads FormulaDisplay.xml from the database folder. A missing file is logged as an error
        /// and gives null, while a malformed file makes XDocument.Parse throw.
        /// </summary>
        private static XDocument LoadFormulaDisplayFile(string databasePath)
        {
            var formulaDisplay = Path.Combine(databasePath, "FormulaDisplay.xml");
            if (File.Exists(formulaDisplay))
            {
                return XDocument.Parse(File.ReadAllText(formulaDisplay));
            }
            Log.Error("FormulaDisplay.xml wasn't found at " + databasePath);
            return null;
        }

        /// <summary>
        /// Predefined can sizes for the database win when there are any. Otherwise the book's own
        /// cans are read and numbered in the order they are added; if that still gives none,
        /// defaults are built from the configured can names.
        /// </summary>
        private static IList<ICanSize> GetCanSizesForFormulaBook(MRFormBook formBook, IDatabase database)
        {
            var canSizeList = FormulaBookCanSizes.GetCansizesForDatabase(database);
            if (canSizeList.Count > 0)
            {
                return canSizeList;
            }

            int index = 0;
            using (vectorformulabookcans cansVector = new vectorformulabookcans())
            {
                formBook.GetCans(cansVector);
                // index rises only when a can is added, so added cans are numbered 0, 1, 2 without
                // gaps, and a can the list already Contains uses no number. Select is lazy, so
                // each CanSize reads index when the loop pulls it.
                foreach (var canSize in cansVector.Select(vcan => new CanSize(vcan.getName(), vcan.getShortName(), vcan.getVolume(), index)).Where(canSize => !canSizeList.Contains(canSize)))
                {
                    canSizeList.Add(canSize);
                    index++;
                }
            }

            // An empty list after both sources falls back to the configuration's can names.
            if (canSizeList.Count == 0)
            {
                AddDefaultCans(formBook, canSizeList);
            }
            return canSizeList;
        }

        /// <summary>
        /// Replaces the collection's contents with can sizes built from up to ten configured can
        /// names. Only the five exact upper-case names below are recognized; any other name is
        /// ignored.
        /// </summary>
        private static void AddDefaultCans(MRFormBook formBook, ICollection<ICanSize> canSizes)
        {
            if (formBook == null)
            {
                throw new ArgumentNullException("formBook");
            }
            if (canSizes == null)
            {
                throw new ArgumentNullException("canSizes");
            }

            canSizes.Clear();

            for (int i = 0; i < MaxCanSize; ++i)
            {
                string name = formBook.GetFormulaBookConfig().getCanName(i);
                if (!string.IsNullOrEmpty(name))
                {
                    ICanSize canSize = null;
                    // Each recognized name gets a fixed volume and Number whatever its config
                    // slot. The volumes keep the ratios of the named sizes: a gallon is 128
                    // against a quart's 32, and a half pint is 8.
                    if (name.Equals("QUART"))
                    {
                        canSize = new CanSize(name, name, 32f, 0);
                    }
                    else if (name.Equals("GALLON"))
                    {
                        canSize = new CanSize(name, name, 128f, 1);
                    }
                    else if (name.Equals("5 GALLON"))
                    {
                        canSize = new CanSize(name, name, 640f, 2);
                    }
                    else if (name.Equals("PINT"))
                    {
                        canSize = new CanSize(name, name, 16f, 3);
                    }
                    else if (name.Equals("HALF PINT"))
                    {
                        canSize = new CanSize(name, name, 8f, 4);
                    }

                    if (canSize != null && !canSizes.Contains(canSize))
                    {
                        canSizes.Add(canSize);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the book by path, derives the can sizes as above and closes the book before
        /// returning them.
        /// </summary>
        public IEnumerable<ICanSize> GetCanSizesForFormulaBook(IDatabase database)
        {
            if (database == null)
            {
                throw new ArgumentNullException("database");
            }

            using (MRFormBook formulaBookDatabase = new MRFormBook())
            {
                WombatConstants.IsRaimaBusy = true;
                formulaBookDatabase.OpenDataBase(database.Path);
                var canSizeList = GetCanSizesForFormulaBook(formulaBookDatabase, database);
                formulaBookDatabase.CloseFB();
                WombatConstants.IsRaimaBusy = false;
                return canSizeList;
            }
        }

        /// <summary>
        /// Collects the distinct combinations of up to three menu options from the book's product
        /// lines. Empty options become null, and a combination already in the list by
        /// FormulaBookMenuSelections equality is skipped.
        /// </summary>
        public IList<FormulaBookMenuSelections> GetMenuSelectionsForDatabase(IDatabase database)
        {
            List<FormulaBookMenuSelections> menuSelections = new List<FormulaBookMenuSelections>();

            using (MRFormBook formulaBookDatabase = new MRFormBook())
            {
                WombatConstants.IsRaimaBusy = true;
                int retVal = formulaBookDatabase.OpenDataBase(database.Path);

                // Only a positive return code counts as an open failure here. The flag is cleared
                // before throwing because the finally below does not cover this point yet.
                if (retVal > 0)
                {
                    WombatConstants.IsRaimaBusy = false;
                    throw new RaimaDbException("Error opening " + database.Path, retVal);
                }

                try
                {
                    using (vectorformulabookproductline productLines = new vectorformulabookproductline())
                    {
                        formulaBookDatabase.GetProductLines(productLines);

                        foreach (formbook_prodline_wrap pLine in productLines)
                        {
                            string option1 = null;
                            string option2 = null;
                            string option3 = null;

                            // The first option is the product line text itself; the second and
                            // third come from the option fields.
                            if (!string.IsNullOrEmpty(pLine.getProductLine()))
                            {
                                option1 = pLine.getProductLine();
                            }

                            if (!string.IsNullOrEmpty(pLine.getOption2()))
                            {
                                option2 = pLine.getOption2();
                            }

                            if (!string.IsNullOrEmpty(pLine.getOption3()))
                            {
                                option3 = pLine.getOption3();
                            }

                            FormulaBookMenuSelections selection = new FormulaBookMenuSelections(option1, option2, option3);

                            if (!menuSelections.Contains(selection))
                            {
                                menuSelections.Add(selection);
                            }
                        }
                    }
                }
                finally
                {
                    // Runs even if reading the product lines throws, so the book is closed and the
                    // flag cleared on every path after a successful open.
                    formulaBookDatabase.CloseFB();
                    WombatConstants.IsRaimaBusy = false;
                }
            }

            return menuSelections;
        }
    }
}
