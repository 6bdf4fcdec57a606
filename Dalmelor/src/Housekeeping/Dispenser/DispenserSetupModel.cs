/*
 * Backs the dispenser setup screens. It builds the brand, protocol, port and canister-unit choice
 * lists from the tinter and the machine's serial ports, and it picks the output file name and the
 * info panels that fit a brand and protocol pair. It also reads and writes the canister settings
 * for each dispenser. Installed databases are matched by part number to canister settings or to
 * colorant cost rows, to fill in colorant set names and versions. CurrentDispenserIndex and
 * CurrentDispenserBrand are shared state that callers must set first, because the canister methods
 * and GetDispenserProtocolList read them on every call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Windows;
using RaimaNet.Dao;
using Dalmelor.Dispensers;
using SoldaTix;
using SoldaTix.MVVM;
using SoldaTix.Utility;
using GalsaRio;
using GalsaRio.CustomerFiles;
using GalsaRio.MelbeZa;
using EvreRo.Tinters;
using Strings = Dalmelor.Properties.Strings;

namespace Dalmelor.Housekeeping.Dispenser
{
    // Model for IDetectOnSetup view
    public class DispenserSetupModel : IDispenserSetupModel
    {
        private List<string> _dispenserBrandList;
        private List<string> _dispenserProtocolList;
        private ObservableCollection<string> _dispenserCanisterUnitList;
        private ObservableCollection<string> _dispenserPortList;
        private readonly IGalsaRio _galsaRio;
        private readonly ITinter _tinter;
        private readonly PaintLineFactory _paintLineFactory;
        private readonly IInstalledDatabasesDao _installedDatabasesDao;
        private const string NoneBrand = "None";
        private readonly Dalmelor.Dispensers.ICanisterSettings _canisterSettings;

        public DispenserSetupModel(ITinter tinter, IDaoFactory daoFactory, PaintLineFactory paintLineFactory, Dalmelor.Dispensers.ICanisterSettings canisterSettings)
        {
            CurrentDispenserIndex = 0;
            _tinter = tinter;
            _galsaRio = daoFactory.CreateGalsaRio(true);
            _paintLineFactory = paintLineFactory;
            _installedDatabasesDao = daoFactory.CreateInstalledDatabasesDao();
            _canisterSettings = canisterSettings;

            // InitCollections reads _tinter, and CheckForItalColorantSetUpdates reads the database
            // DAO and the canister settings, so both must run after the fields above are assigned.
            InitCollections();
            CheckForItalColorantSetUpdates();
        }

        /// <summary>
        /// Copies a colorant set name onto each colorant cost row that lacks one. The name comes
        /// from the first color matching or formula book database whose Part equals the row's
        /// DatabasePart. Rows with no matching database, or whose database has an empty set name,
        /// are skipped. Returns true if any UpdateColorantSetName call failed, and false if all
        /// succeeded or the DAO returned null.
        /// </summary>
        public bool CheckForColorantSetNameDBUpdate(IMelbeZaDao melbeZaDao)
        {
            var melbeZaColorantList = melbeZaDao.GetColorantCostsWithoutColorantSetName();

            if (melbeZaColorantList == null)
                return false;

            var databases = new List<IDatabase>();
            databases.AddRange(_installedDatabasesDao.GetColorMatchingDatabases());
            databases.AddRange(_installedDatabasesDao.GetFormulaBookDatabases());
            bool keepRunning = false;

            foreach (var melbeZaColorant in melbeZaColorantList)
            {
                // Count() and First() below each run this deferred query; when several databases
                // share a part, only the first is used.
                var correspondingDatabase = from db in databases
                                            select new { db, dbPart = db.Part }
                                                into a
                                                where a.dbPart.Equals(melbeZaColorant.DatabasePart)
                                                select a.db;

                if (correspondingDatabase.Count() > 0)
                {
                    var secondDB = correspondingDatabase.First();
                    if (!string.IsNullOrEmpty(secondDB.ColorantSetName))
                    {
                        if (!melbeZaDao.UpdateColorantSetName(melbeZaColorant, secondDB.ColorantSetName))
                        {
                            keepRunning = true;
                        }
                    }
                } 
            }
            return keepRunning;
        }

        /// <summary>
        /// Refreshes the stored canister settings of dispenser 0 only. For each setting whose
        /// DatabasePartNumber matches a database Part, the version is always overwritten, but the
        /// set name is overwritten only when the database's name is not null. The whole list is
        /// then saved in one call.
        /// </summary>
        private void CheckForItalColorantSetUpdates()
        {
            var databases = new List<IDatabase>();
            databases.AddRange(_installedDatabasesDao.GetColorMatchingDatabases());
            databases.AddRange(_installedDatabasesDao.GetFormulaBookDatabases());

            List<Dalmelor.Dispensers.CanisterSettingsItem> settings = _canisterSettings.GetSettingsForDispenser(0);
            
            foreach (var setting in settings)
            {
                IDatabase item = (from set in databases where set.Part.Equals(setting.DatabasePartNumber) select set).FirstOrDefault();
                if (item != null)
                {
                    if (item.ColorantSetName != null)
                        setting.ColorantSetName = item.ColorantSetName;

                    setting.DatabaseVersionNumber = item.Version;
                }
            }

            _canisterSettings.UpdateColorantSetNames(settings);
        }

        /// Returns a DisplayPigment for each colorant in the given database installation
        public List<DisplayPigment> GetColorantsForSelectedDatabase(string dbName)
        {
            var database = _paintLineFactory.FindDatabaseForID(dbName);
            var colorants = new List<DisplayPigment>();

            if (database != null)
            {
                var colorantsList = _galsaRio.GetColorantsForDatabase(database);
                if (colorantsList != null)
                {
                    // Each pigment carries its database's part, version and colorant set name,
                    // which later go into the saved canister settings; cost starts at 0.
                    colorants.AddRange(from p in colorantsList
                                       select new DisplayPigment(p.ID, p.Color, p.ARGB, true)
                                       {
                                           DatabasePart = database.Part,
                                           DatabaseVersion = database.Version,
                                           ColorantSetName = database.ColorantSetName,
                                           PigmentCost = 0.0,
                                           IsAvailableForFormulation = true
                                       });
                }
            }
            return colorants;
        }

        /// Returns the databases installed, to be used to populate the ColorantSetName fields
        public List<IDatabase> PaintDatabases
        {
            get
            {
                // Built fresh on each read, and unlike the two update methods it also includes
                // paint line databases; the result is sorted by Name.
                var databases = new List<IDatabase>();
                databases.AddRange(_installedDatabasesDao.GetColorMatchingDatabases());
                databases.AddRange(_installedDatabasesDao.GetFormulaBookDatabases());
                databases.AddRange(_installedDatabasesDao.GetPaintLineDatabases());
                return (from database in databases orderby database.Name select database).ToList();
            }
        }

        public List<CanisterSettingsItem> GetCurrentCanisterSettings()
        {
            return _canisterSettings.GetSettingsForDispenser(CurrentDispenserIndex);
        }

        /// <summary>
        /// The file check and the dialog both come from the factory delegates below, so a missing
        /// file throws FileNotFoundException before any dialog is created.
        /// </summary>
        public void ShowIDDConfigDialog(string fileNamePath)
        {
            if (!CreateFileUtils().FileExist(fileNamePath))
            {
                throw new FileNotFoundException(string.Format(Strings.IDDConfigFIleMissing, fileNamePath));
            }
            CreateIDDConfigShower().Show(fileNamePath);
        }

        /// <summary>
        /// Public delegates called on each ShowIDDConfigDialog call, so assigning a new one changes
        /// the behavior from the next call on.
        /// </summary>
        public CreateIDDConfigShowerHandler CreateIDDConfigShower = () => new IDDConfigShower();
        public CreateFileUtilsHandler CreateFileUtils = () => new FileUtils();

        public int CurrentDispenserIndex { get; set; }

        public string CurrentDispenserBrand { get; set; }

        private void InitCollections()
        {
            _dispenserBrandList = new List<string>();
            _dispenserBrandList.AddRange(_tinter.Brands);
            RemoveSantintDispenser(_dispenserBrandList);
            // The comparer returns -1 when the first brand is None and the second is not; every
            // other pair is compared ordinally.
            _dispenserBrandList.Sort((b1, b2) => (!b1.Equals(NoneBrand) || b2.Equals(NoneBrand)) ? string.CompareOrdinal(b1, b2) : -1);

            _dispenserProtocolList = new List<string>();
            // Holds every protocol for now; GetDispenserProtocolList later clears this same list
            // and refills it for one brand.
            _dispenserProtocolList.AddRange(_tinter.Protocols);
            
            _dispenserCanisterUnitList = new ObservableCollection<string>
            {
                Dalmelor.Properties.Strings.Quart,
                Dalmelor.Properties.Strings.Liter
            };

            // The localized None entry is always at index 0. The port names are read once here and
            // never refreshed.
            _dispenserPortList = new ObservableCollection<string> { Dalmelor.Properties.Strings.None };
            //Get serial ports that exist on this machine and add them to the list.
            foreach (var port in SerialPort.GetPortNames())
            {
                _dispenserPortList.Add(port);
            }
        }

        private void RemoveSantintDispenser(IList<string> dispenserBrandList)
        {
            if (dispenserBrandList.Contains("Santint"))
            {
                dispenserBrandList.Remove("Santint");
            }
        }

        public IList<string> GetDispenserBrandList()
        {
            // Returns the internal list itself rather than a copy.
            return _dispenserBrandList;
        }

        public IList<string> GetDispenserProtocolList()
        {
            // Refills the same list instance, so any reference returned earlier sees the new
            // contents. CurrentDispenserBrand must be set first, because it selects the protocols.
            _dispenserProtocolList.Clear();
            foreach (var protocol in _tinter.GetProtocolsForBrand(CurrentDispenserBrand))
            {
                _dispenserProtocolList.Add(protocol);
            }

            return _dispenserProtocolList;
        }

        public ObservableCollection<string> GetDispenserPortList()
        {
            return _dispenserPortList;
        }

        public ObservableCollection<string> GetDispenserCanisterUnitList()
        {
            return _dispenserCanisterUnitList;
        }

        public int PurgeReminderInterval { get; set; }

        public string DefaultPath
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory); }
        }

        /// <summary>
        /// The first matching check wins. Santint (exact match) gives RemoteFormulaOutput.txt. A
        /// brand containing Fluid Management gives formula.xml with FM - XML, formula.ini with
        /// ColorPro, and otherwise formula.dat. Other brands containing TecMec give formula.txt,
        /// and Ultra with an XML protocol gives formula.xml. Anything else, null included, gives
        /// formula.dat.
        /// </summary>
        public string GetDefaultFile(string selectedBrand, string selectedDispenserProtocol)
        {
            //Modify the formula file name based on what brand and protocol are selected.
            if (selectedDispenserProtocol == null)
                selectedDispenserProtocol = "";
            if (selectedBrand == null)
                selectedBrand = "";

            if (selectedBrand.Equals("Santint"))
            {
                return "RemoteFormulaOutput.txt";
            }
            if (selectedBrand.Contains("Fluid Management"))
            {
                if (selectedDispenserProtocol.Contains("FM - XML"))
                {
                    return "formula.xml";
                }
                if (selectedDispenserProtocol.Contains("ColorPro"))
                {
                    return "formula.ini";
                }
            }
            else
            {
                if (selectedBrand.Contains("TecMec"))
                {
                    return "formula.txt";
                }

                if (selectedBrand.Contains("Ultra") && selectedDispenserProtocol.Contains("XML"))
                {
                    return "formula.xml";
                }
            }
            return "formula.dat";
        }

        public bool CanisterSetupVisible(string brand, string selectedDispenserProtocol)
        {
            //Italtinto has another dialog that needs to be shown.
            if (string.IsNullOrEmpty(brand) || string.IsNullOrEmpty(selectedDispenserProtocol))
            {
                return false;
            }
            // Here the brand only has to contain Ital, and the protocol text has to contain the
            // enum name Direct.
            return brand.Contains("Ital") && selectedDispenserProtocol.Contains(ProtocolType.Direct.ToString());
        }
        /// <summary>
        /// Returns false for a null protocol and for the FAST&amp;Fluid PrismaPro (Integrated)
        /// pair. Italtinto with Remote returns true before any text check. Otherwise each type
        /// matches on substrings: Integrated with FM - XML is true for brand Fluid Management but
        /// false for Chameleon or a null brand. Any other type returns false.
        /// </summary>
        public bool InfoVisible(ProtocolType protocolType, string brand, string selectedDispenserProtocol)
        {
            if (selectedDispenserProtocol != null)
            {
                if (IsFastAndFluidPrismaPro(brand, selectedDispenserProtocol))
                {
                    //No more info about Prisma Pro integrated protocol.  But I left this here for debugging
                    return false;
                }
                // Italtinto shows the remote info whatever protocol text is selected.
                if (protocolType == ProtocolType.Remote && IsItalTinto(brand))
                {
                    return true;
                }
                switch (protocolType)
                {
                    case ProtocolType.Integrated:
                        return (selectedDispenserProtocol.Contains("Integrated") ||
                                selectedDispenserProtocol.Contains("FM - XML") ||
                                selectedDispenserProtocol.Contains("CPS Driver"))
                               && (brand != null && !brand.Equals("Chameleon"));
                    case ProtocolType.Remote:
                        return selectedDispenserProtocol.Contains("Harbil") ||
                               selectedDispenserProtocol.Contains("Miller") ||
                               selectedDispenserProtocol.Contains("Remote");
                    case ProtocolType.Direct:
                        return selectedDispenserProtocol.Contains(ProtocolType.Direct.ToString());
                }
            }
            return false;
        }

        private static bool IsItalTinto(string brand)
        {
            return brand.Equals("Italtinto");
        }

        /// <summary>
        /// Exact, case-sensitive matches, unlike the substring checks used elsewhere.
        /// </summary>
        private static bool IsFastAndFluidPrismaPro(string brand, string protocol)
        {
            return brand.Equals("FAST&Fluid") && protocol.Equals("PrismaPro (Integrated)");
        }

        /// <summary>
        /// TryParse leaves result at 0 on failure, so null, empty or non-numeric text gives 0.
        /// </summary>
        private static int IntVal(string val)
        {
            int result;
            int.TryParse(val, out result);
            return result;
        }

        /// <summary>
        /// Pairs row n with saved setting n by position, so the saved list needs an entry for every
        /// row reached. A row with volume 0 or less gets the PigmentDeselect marker and keeps its
        /// other saved fields. The first row that has a volume above 0 but no pigment stops the
        /// loop, and it and every later row are left out of UpdateCanisterItems.
        /// </summary>
        public void ValidateCanisters(SmartObservableCollection<CanisterValue> canisterValues)
        {
            var canSettings = _canisterSettings.GetSettingsForDispenser(CurrentDispenserIndex);
            var newItems = new List<CanisterSettingsItem>();

            int index = 0;
            foreach (var canister in canisterValues)
            {
                var newItem = canSettings[index++];
                if (StringUtils.ToFloat(canister.CanisterVol) <= 0)
                {
                    newItem.PigmentID = Strings.PigmentDeselect;
                    newItems.Add(newItem);
                    continue;
                }
                if (canister.PigmentItem == null)
                {
                    //nothing to validate?
                    break;
                }

                newItem.PigmentID = canister.PigmentItem.PigmentName;

                // Bad text becomes 0 through IntVal before it is narrowed to short.
                newItem.DropSize = (short)IntVal(canister.Drop);
                newItem.Ounce = (short)IntVal(canister.Ounce);
                newItem.CanVolume = StringUtils.ToFloat(canister.CanisterVol);
                newItem.WarningLevel = StringUtils.ToFloat(canister.WarningLevel);
                newItem.EmptyLevel = StringUtils.ToFloat(canister.EmptyLevel);
                newItem.CurrentVolume = canister.CurrentVolume;
                newItem.DatabasePartNumber = canister.PigmentItem.DatabasePart ?? "";
                newItem.DatabaseVersionNumber = canister.PigmentItem.DatabaseVersion ?? "";
                newItem.ColorantSetName = canister.PigmentItem.ColorantSetName ?? "";
                newItem.ARGB = canister.PigmentItem.ARGB;
                
                newItems.Add(newItem);
            }

            _canisterSettings.UpdateCanisterItems(newItems, CurrentDispenserIndex);
        }

    }
}
