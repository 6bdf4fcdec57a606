using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using ColorLibWrapper;
using ColorLibWrapper.ColorMath16;
using Dalmelor;
using Enterprise.Tests.Dalmelor.FormulaJobs;
using Enterprise.Tests.Formulation;
using Enterprise.Tests.GalsaRio;
using Enterprise.Tests.Shared;
using EvreRo.Formulation;
using GalsaRio;
using GalsaRio.MelbeZa;
using GalsaRio.ProductNames;
using InstrumentDrivers.Virtual;
using Microsoft.Win32;
using RaimaNet.Dao;
using SoldaTix;
using SoldaTix.CanSizes;
using SoldaTix.DatabaseUtils;
using SoldaTix.DynamicSplashScreen;
using SoldaTix.Fandeck;
using SoldaTix.Linking;
using SoldaTix.MVVM;
using SoldaTix.ProductNames;
using SoldaTix.Utility;
using VALNEVIKDatabasePackager;
using Xunit;
using DalmelorSettings = Dalmelor.Properties.Settings;
using EGeometry = ColorLibWrapper.ColorSpace.EGeometry;

namespace Enterprise.Tests.Dalmelor
{
    /// <summary>
    /// The main program's environment on this machine, and the program built in it as
    /// <c>ApplicationLoader.LoadWombatApplication</c> builds it, without its WPF part: the SQL Server
    /// stand-in with the CUSTOMER and MelbeZa databases; installed as the updater installs them, each
    /// in its folder under MTCHRITE and listed in CD.DAT, one fandeck (Raima, written by an earlier
    /// run; the start converts it to SQL), one formula book (SQL schema 2, written by the program's
    /// writer) linked to the fandeck, one 903 paint line and one 703 paint database; the Virtual
    /// instrument selected with its readings installed, the install folder and the settings the
    /// program reads.
    /// </summary>
    public sealed class DalmelorFixture : IDisposable
    {
        public const string FormulaBookName = "Dalmelor Book";
        public const string FandeckName = "Dalmelor Fandeck";
        public const string PaintName = "Test Paint";

        /// <summary>Name, number and 16-point reflectance (fraction, the same at every wavelength) of each colour of the fandeck and of the formula book.</summary>
        public static readonly (string Name, string Number, float Reflectance)[] Colors =
        {
            ("Ocean Blue", "OB-1", 0.2f), ("Sand", "SA-2", 0.6f), ("Snow", "SN-3", 0.9f)
        };

        private readonly SqlServerFixture _sqlServer = new SqlServerFixture();
        private readonly Dictionary<string, object> _savedSettings = new Dictionary<string, object>();
        private readonly string _virtualFile = new VirtualInstrumentUtility().VirtualMeasurementsFile(EGeometry.Geometry045);
        private readonly string _virtualBackup;
        private readonly object _savedInstallPath;
        private readonly byte[] _savedCdDat = File.Exists(CdDat) ? File.ReadAllBytes(CdDat) : null;
        private readonly List<AuDeployablePart> _installed;
        private readonly CorrectionPaintLine _paintLine;
        private readonly PaintDatabase703 _paint;
        private const string InstallKey = @"Software\AlraLio\MelbeZa ColorDesigner";
        private static string CdDat => Path.Combine(new FileUtils().ColorDesignerDatabaseDirectory, "CD.DAT");

        public DalmelorFixture()
        {
            Folder = Path.Combine(Path.GetTempPath(), "dalmelor-" + Guid.NewGuid().ToString("N"));
            var suffix = Guid.NewGuid().ToString("N").Substring(0, 6);

            Set(nameof(DalmelorSettings.ConnectionString), @"Data Source=localhost\MELBEZA;Initial Catalog=CUSTOMER;Persist Security Info=True;");
            Set(nameof(DalmelorSettings.ConnectionCredentials), new SimpleAES().EncryptToString("User ID=sa;Password=stand-in"));
            Set(nameof(DalmelorSettings.SqlConnectionTimeout), "30");
            Set(nameof(DalmelorSettings.CURRENTLY_SELECTED_INSTRUMENT), global::InstrumentDrivers.InstrumentType.Virtual.ToString());
            TestDatabases.UseServer();
            TestDatabases.Recreate("CUSTOMER", TestDatabases.CustomerTables);
            TestDatabases.Recreate("MelbeZa", TestDatabases.MelbeZaTables);

            var formulaBook = new AuDeployablePart("705-" + suffix, EDatabaseType.FormulaBook, "1.0", FormulaBookName);
            var fandeck = new AuDeployablePart("706-" + suffix, EDatabaseType.Fandeck, "1.0", FandeckName);
            var paintLine = new AuDeployablePart("CF903-" + suffix, EDatabaseType.PaintLine, "1.0", CorrectionPaintLine.Name);
            var paint = new AuDeployablePart("CF703-0001", EDatabaseType.Paint, "1.0", PaintName);
            _installed = new List<AuDeployablePart> { formulaBook, fandeck, paintLine, paint };
            // The fandeck is written by a run of its own before the program starts.
            FreshDomain.Run<object>(typeof(DalmelorFixture), nameof(WriteRaimaFandeck), fandeck.GetInstallationPath(), fandeck.PartNumber, formulaBook.PartNumber);
            WriteFormulaBook(formulaBook.GetInstallationPath(), formulaBook.PartNumber);
            _paintLine = new CorrectionPaintLine(paintLine.GetInstallationPath(), paintLine.PartNumber);
            _paint = new PaintDatabase703(path: paint.GetInstallationPath());
            _paint.Write("ProductNames.xml", "<ProductNames><ProductName Name=\"Interior\"><Option ID=\"1\">INT</Option></ProductName></ProductNames>");
            new MrUpdate().BuildNewCdDatFile(_installed, 0);

            InstallFolder = Path.Combine(Folder, "install") + Path.DirectorySeparatorChar;
            // The files the program ships in its install folder.
            Directory.CreateDirectory(Path.Combine(InstallFolder, "Cache"));
            File.Copy(Path.Combine(Path.GetDirectoryName(typeof(ApplicationLoader).Assembly.Location), "Cache", "ItalTinto_template.xml"),
                Path.Combine(InstallFolder, "Cache", "ItalTinto_template.xml"));
            // Mono shares one handle per key path and the program closes it, so each use opens its own.
            using (var key = Registry.LocalMachine.CreateSubKey(InstallKey))
            {
                _savedInstallPath = key.GetValue("InstallPath");
                key.SetValue("InstallPath", InstallFolder);
            }

            Directory.CreateDirectory(Path.GetDirectoryName(_virtualFile));
            if (File.Exists(_virtualFile))
            {
                _virtualBackup = _virtualFile + ".dalmelor-backup";
                File.Copy(_virtualFile, _virtualBackup, true);
            }
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Virtual", "Measurement045.txt"), _virtualFile, true);

            // As LoadWombatApplication builds the program, with no main window (null owner).
            Loader = new ApplicationLoader();
            Wombat = Loader.LoadDatabases(Progress);
            FormulaBook = Wombat.InstalledDatabasesDao.GetFormulaBookDatabaseForPartNumber(formulaBook.PartNumber);
            Fandeck = Wombat.InstalledDatabasesDao.GetFandeckDatabaseForPartNumber(fandeck.PartNumber);
            PaintLine = Wombat.InstalledDatabasesDao.GetPaintLineDatabasesForPartNumber(paintLine.PartNumber);
            Paint = Wombat.InstalledDatabasesDao.GetPaintDatabaseForPartNumber(paint.PartNumber);
            Loader.BuildServices(Wombat, null);
            StartMode = Wombat.NavigationModel.CurrentMode;
            if (!IsMono)
            {
                Loader.BuildScreens(Wombat, null, ExpertViewFocus, ShutdownCodes.Add, WindowShown);
            }
        }

        /// <summary>
        /// Under Mono, whose WindowsBase lacks Dispatcher.Invoke(Action), no view model can handle a
        /// model's event (SoldaTix ViewModelBase.RunOnDispatcherThread), and BuildScreens meets the
        /// first such event while it builds the screens (MeasureMistintLauncher sets its measurement
        /// model's mode): there the fixture stops after BuildServices.
        /// </summary>
        public static bool IsMono { get; } = Type.GetType("Mono.Runtime") != null;

        /// <summary>The folder holding the formula book, the fandeck and the install folder.</summary>
        public string Folder { get; }

        /// <summary>The program's install folder (InstallPath of the program's registry key), ending with a separator.</summary>
        public string InstallFolder { get; }

        public IDatabase FormulaBook { get; }

        public IDatabase Fandeck { get; }

        /// <summary>The installed 903 paint line (<see cref="CorrectionPaintLine"/>).</summary>
        public IDatabase PaintLine { get; }

        /// <summary>The installed 703 paint database (<see cref="PaintDatabase703"/>).</summary>
        public IDatabase Paint { get; }

        public ApplicationLoader Loader { get; }

        /// <summary>What LoadWombatApplication builds apart from the window (under Mono, up to BuildServices).</summary>
        public WombatApplicationGraph Wombat { get; }

        /// <summary>The navigation mode right after the start (the job tests switch modes afterwards).</summary>
        public global::Dalmelor.Navigation.ENavigationMode StartMode { get; }

        /// <summary>The splash-screen progress the start reported.</summary>
        public ProgressRecorder Progress { get; } = new ProgressRecorder();

        /// <summary>Stands in for the main window's expert view.</summary>
        public FocusRecorder ExpertViewFocus { get; } = new FocusRecorder();

        /// <summary>The exit codes handed to the program's shutdown action.</summary>
        public List<int> ShutdownCodes { get; } = new List<int>();

        /// <summary>Set it to let the start's post-show thread run (App sets it once the window shows).</summary>
        public ManualResetEvent WindowShown { get; } = new ManualResetEvent(false);

        public void Dispose()
        {
            try
            {
                foreach (var setting in _savedSettings)
                {
                    DalmelorSettings.Default[setting.Key] = setting.Value;
                }
                using (var key = Registry.LocalMachine.CreateSubKey(InstallKey))
                {
                    if (_savedInstallPath != null)
                    {
                        key.SetValue("InstallPath", _savedInstallPath);
                    }
                    else
                    {
                        key.DeleteValue("InstallPath", false);
                    }
                }
                File.Delete(_virtualFile);
                if (_virtualBackup != null)
                {
                    File.Move(_virtualBackup, _virtualFile);
                }
                foreach (var database in _installed.Take(2))
                {
                    TestDatabases.Execute(SqlConnectionProvider.GetConnectionString(TestDatabases.Application),
                        $"DROP DATABASE IF EXISTS [{DatabaseUtility.GetDatabaseNameFromPartNumber(database.PartNumber)}]");
                    Directory.Delete(database.GetInstallationPath(), true);
                }
                _paintLine.Dispose();
                _paint.Dispose();
                if (_savedCdDat == null) File.Delete(CdDat);
                else File.WriteAllBytes(CdDat, _savedCdDat);
                if (Directory.Exists(Folder))
                {
                    Directory.Delete(Folder, true);
                }
            }
            finally
            {
                _sqlServer.Dispose();
            }
        }

        /// <summary>
        /// Installs one more formula book beside the fixture's databases (in CD.DAT): a Raima book
        /// made by an earlier run with the program's creator (TestDatabases.CreateRaimaFormulaBook),
        /// with no SQL database yet. <see cref="Uninstall"/> takes it away again.
        /// </summary>
        public AuDeployablePart InstallRaimaFormulaBook(string name)
        {
            var book = new AuDeployablePart("705-" + Guid.NewGuid().ToString("N").Substring(0, 6), EDatabaseType.FormulaBook, "1.0", name);
            FreshDomain.Run<object>(typeof(TestDatabases), nameof(TestDatabases.CreateRaimaFormulaBook), book.GetInstallationPath(), book.PartNumber, name);
            new MrUpdate().BuildNewCdDatFile(_installed.Concat(new[] { book }).ToList(), 0);
            return book;
        }

        /// <summary>CD.DAT lists the fixture's databases only; the book's SQL database and folder go.</summary>
        public void Uninstall(AuDeployablePart book)
        {
            new MrUpdate().BuildNewCdDatFile(_installed, 0);
            TestDatabases.Execute(SqlConnectionProvider.GetConnectionString(TestDatabases.Application),
                $"DROP DATABASE IF EXISTS [{DatabaseUtility.GetDatabaseNameFromPartNumber(book.PartNumber)}]");
            Directory.Delete(book.GetInstallationPath(), true);
        }

        /// <summary>
        /// Sets a setting in memory only (Mono's Save would write every unset setting as blank); the
        /// old value comes back on Dispose.
        /// </summary>
        private void Set(string name, object value)
        {
            if (!_savedSettings.ContainsKey(name))
            {
                _savedSettings[name] = DalmelorSettings.Default[name];
            }
            DalmelorSettings.Default[name] = value;
        }

        /// <summary>
        /// A schema 2 formula book: its folder with name.dat and its SQL database, filled by the
        /// program's writer (FormulaSqlAdderVersion2) with each colour in Flat and Gloss, for quarts
        /// and gallons.
        /// </summary>
        private static void WriteFormulaBook(string folder, string part)
        {
            var database = TestDatabases.CreateFormulaBook(folder, FormulaBookName, part, EFormulaBookSchema.Version2);
            var quart = new CanSize("Quart", "QT", 32, 0);
            var gallon = new CanSize("Gallon", "GAL", 128, 1);
            var delimiters = new Delimiters(new DelimiterUnit("oz", 1, "", "Y"), new DelimiterUnit("shot", 48, "", ""), null, null, "", "", "", "");
            Formula NewFormula(string sheen, string baseName, params (string Colorant, int Major)[] colorants) =>
                new Formula(sheen, new float[0], 3,
                    colorants.Select(c => (IPigmentQuantity)new PigmentQuantity { PigmentName = c.Colorant, MajorAmount = c.Major, MinorAmount = 12, RGB = Color.FromArgb(10, 20, 30), IsColorSquareVisible = true, Delimiters = delimiters }).ToList(),
                    gallon, baseName, delimiters, 0, "Interior", sheen, null);
            var colors = Colors.Select(c => (IColorItem)new ColorItem(c.Name, c.Number, database.Name, database.Part, EDatabaseType.FormulaBook)).ToList();
            var formulas = colors.Select((color, index) => (color, index)).ToDictionary(c => c.color,
                c => (IList<Formula>)new List<Formula> { NewFormula("Flat", "Base A", ("KX", c.index + 1), ("YE", 1)), NewFormula("Gloss", "Base B", ("KX", c.index + 2)) });

            var writer = new MelbezaDatabaseWriterFactory().CreateVersion2DatabaseWriter(database.GetSqlServerConnectionString(TestDatabases.Application));
            writer.AddDatabase(database);
            writer.AddCansizes(new List<ICanSize> { quart, gallon }, 1);
            writer.ResetDatabaseIDs();
            writer.AddFormulas(colors, formulas, new List<global::SoldaTix.ProductOptions.ProductOptions>(), new ProductNameFactory(null).CreateEmptyProductNames(), database, formulas.Values.Sum(f => f.Count));
        }

        /// <summary>
        /// A Raima fandeck written by the program's fandeck DAO, with a colour link file that links each
        /// of its colours to the colour of the same name in the formula book.
        /// </summary>
        private static object WriteRaimaFandeck(string folder, string part, string formulaBookPart)
        {
            var fandeckColorFactory = new FandeckColorFactory(new ColorLib(), new ColorMath(), EColorMath16Illuminant.Daylight);
            var colors = Colors.Select((c, index) => fandeckColorFactory.CreateFandeckColor(c.Name, c.Number, index,
                EGeometry.Geometry045, Flat(c.Reflectance), Flat(c.Reflectance), Flat(c.Reflectance))).ToList();
            var fandeckDao = new FandeckDao(new RaimaDao(new Linker(), new MRConfigDao()), fandeckColorFactory);
            fandeckDao.CreateFandeck(folder, FandeckName, part, "1.0");
            // Written as NAME.DAT and read as name.dat, which differ here (Windows ignores the case).
            File.Copy(Path.Combine(folder, "NAME.DAT"), Path.Combine(folder, "name.dat"), true);
            fandeckDao.AddFandeckColors(folder, colors, new NoProgress());
            File.WriteAllText(Path.Combine(folder, Linker.ColorLinkFileName),
                $"<ColorDesignerIndex><Fandecks><Fandeck part_number=\"{part}\"><FormulaBookIndex><FormulaBook part_number=\"{formulaBookPart}\" /></FormulaBookIndex><ColorsIndex>" +
                string.Concat(Colors.Select(c => $"<Color name=\"{c.Name}\" number=\"{c.Number}\"><Link ID=\"{formulaBookPart}\" LinkToName=\"{c.Name}\" LinkToNumber=\"{c.Number}\" /></Color>")) +
                "</ColorsIndex></Fandeck></Fandecks></ColorDesignerIndex>");
            return null;
        }

        private static float[] Flat(float reflectance) => Enumerable.Repeat(reflectance, 16).ToArray();

        private class NoProgress : IProgressReporter
        {
            public void IncrementProgress()
            {
            }
        }

        public class ProgressRecorder : IProgress
        {
            public List<string> Statuses { get; } = new List<string>();

            public void SetIndeterminant(string status, bool toggleIndeterminant) => Statuses.Add(status);

            public void UpdateProgress(string status, int percentComplete) => Statuses.Add(status);
        }

        public class FocusRecorder : ISetFocus
        {
            public int Count { get; private set; }

            public void SetFocusToDefaultControl() => Count++;
        }
    }

    /// <summary>
    /// Tests of the main program on <see cref="DalmelorFixture"/>. They touch the machine's
    /// ColorDesigner data folder and the program's settings, so they run on their own.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class DalmelorCollection : ICollectionFixture<DalmelorFixture>
    {
        public const string Name = "Dalmelor";
    }
}
