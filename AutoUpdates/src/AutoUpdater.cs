using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using AutoUpdates.Properties;
using NLog;
using RaimaNet.Dao;
using SoldaTix;
using VALNEVIKDatabasePackager;

namespace AutoUpdates
{
    /// <summary>
    /// The update engine. It asks the auto-update web service which databases the customer should
    /// have (the master list), compares that with the installed databases, requests a package, waits
    /// until the service has prepared it, gets the package password from the key web service
    /// (encrypted for the customer's RSA key), downloads the package and installs it.
    /// The services speak plain XML over HTTP; paths are relative to the web-service URL:
    ///   POST updates     UpdateQuery(CBO, Database*)  -> AutoUpdate(CustomerCBO, CustomerCBOIncrement,
    ///                    CustomerName, CustomerEmail, InstalledVersion, InstalledPatch, Database*)
    ///   POST request     UpdateRequest(CBO, IncludeSoftware, Database*) -> UpdateRequestResult(PackageId)
    ///   GET  status?id=  PackageStatus(Ready, PackageUrl) or PackageStatus(Error)
    ///   POST (key URL)   KeyRequest(CBO, PackageId) -> KeyResponse(Password, RSA-OAEP encrypted, base64)
    /// A Database element holds DatabaseType, PartNumber, Version, PartDescription and, from the
    /// service, InstalledState ("false": the database is to be removed).
    /// </summary>
    public class AutoUpdater : IAutoUpdater
    {
        private const string LastUpdateFileName = "LastUpdate.xml";
        private const string ExtractDirectoryName = "VALNEVIKAutoUpdates";

        /// <summary>
        /// The DatabaseType names in the service's XML and in the last-update list.
        /// </summary>
        private static readonly Dictionary<string, EDatabaseType> DatabaseTypes = new Dictionary<string, EDatabaseType>(StringComparer.OrdinalIgnoreCase)
        {
            { "Paint", EDatabaseType.Paint },
            { "FormulaBook", EDatabaseType.FormulaBook },
            { "FanDeck", EDatabaseType.FanDeck },
            { "PaintLine", EDatabaseType.PaintLine },
            { "ScreenSaver", EDatabaseType.ScreenSaver },
            { "Logo", EDatabaseType.Logo },
            { "Config", EDatabaseType.Config }
        };

        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        private readonly IInstalledDatabasesDao _installedDatabasesDao;
        private readonly Uri _webServiceUri;
        private readonly string _rsaPpk;
        private readonly string _keyWebServiceUrl;
        private readonly bool _useDefaultCredentials;
        private readonly List<PackageUpdateEventArgs> _installedParts = new List<PackageUpdateEventArgs>();

        private IList<IDatabase> _installedDatabases;
        private XElement _masterList;
        private AutoUpdateInfo _autoUpdateInfo;
        private bool _forceUpdate;
        private string _packageId;
        private string _packageUrl;
        private string _downloadFile;
        private PackageInstaller _packageInstaller;

        public event DownloadProgressChangedEventHandler DownloadProgressChanged;
        public event EventHandler<EventArgs> ExceptionOccurred;
        public event EventHandler<PackageUpdateEventArgs> PackageUpdate;

        /// <param name="installedDatabasesDao">Lists the databases installed here and the CBO number</param>
        /// <param name="webServiceUrl">URL of the auto-update web service</param>
        /// <param name="rsaPpk">The customer's RSA key (XML), which decrypts the package password</param>
        /// <param name="keyWebServiceUrl">URL of the key web service that hands out package passwords</param>
        /// <param name="useDefaultCredentials">Send the Windows user's credentials with each request</param>
        public AutoUpdater(IInstalledDatabasesDao installedDatabasesDao, string webServiceUrl, string rsaPpk, string keyWebServiceUrl, bool useDefaultCredentials)
        {
            _installedDatabasesDao = installedDatabasesDao;
            _webServiceUri = new Uri(webServiceUrl.TrimEnd('/') + "/");
            _rsaPpk = rsaPpk;
            _keyWebServiceUrl = keyWebServiceUrl;
            _useDefaultCredentials = useDefaultCredentials;
        }

        /// <summary>
        /// Include software (patch) updates in the package.
        /// </summary>
        public bool IncludeVALNEVIKUpdates { get; set; }

        public IList<AutoUpdateDBEntry> AvailableUpdates =>
            _autoUpdateInfo?.DatabaseList.Where(db => db.InstalledState).ToList() ?? new List<AutoUpdateDBEntry>();

        public string DatabasesToAddString => ToHtml(AvailableUpdates);

        public string DatabasesToDeleteString => ToHtml(_autoUpdateInfo?.RemoveDatabaseList ?? new List<AutoUpdateDBEntry>());

        public string LastErrorMessage { get; private set; }

        public bool RequiresSoftwareUpdate => IncludeVALNEVIKUpdates && HasPatchUpdate;

        public bool HasPatchUpdate => _autoUpdateInfo != null && _autoUpdateInfo.HasPatchUpdate;

        public bool IsMasterListNull => _masterList == null;

        public int TotalUpdates => AvailableUpdates.Count;

        /// <summary>
        /// With ForceUpdate, databases whose installed version is already current stay in the list
        /// and are installed again.
        /// </summary>
        public bool ForceUpdate
        {
            get { return _forceUpdate; }
            set
            {
                _forceUpdate = value;
                if (_masterList != null)
                {
                    BuildUpdateInfo();
                }
            }
        }

        /// <summary>
        /// Reads the installed databases and asks the web service for the customer's master list.
        /// </summary>
        public void DetermineDatabaseChanges()
        {
            _installedDatabases = _installedDatabasesDao.GetColorMatchingDatabases()
                .Concat(_installedDatabasesDao.GetFormulaBookDatabases())
                .Concat(_installedDatabasesDao.GetFandeckDatabases())
                .Concat(_installedDatabasesDao.GetPaintLineDatabases())
                .Concat(_installedDatabasesDao.GetScreenSaverDatabases())
                .Concat(_installedDatabasesDao.GetLogoDatabases())
                .ToList();
            var query = new XElement("UpdateQuery", new XElement("CBO", _installedDatabasesDao.CboNumber),
                _installedDatabases.Select(db => ToXml(db.Type, db.Part, db.Version, db.Name)));
            try
            {
                _masterList = XElement.Parse(Post(new Uri(_webServiceUri, "updates"), query));
            }
            catch (WebException ex)
            {
                LastErrorMessage = Strings.UnableToConnectToServer;
                throw new AutoDBUpdateWebServiceException(Strings.UnableToConnectToServer, ex);
            }
            BuildUpdateInfo();
        }

        private void BuildUpdateInfo()
        {
            var info = new AutoUpdateInfo
            {
                CustomerCBO = (string)_masterList.Element("CustomerCBO"),
                CustomerCBOIncrement = (string)_masterList.Element("CustomerCBOIncrement"),
                CustomerName = (string)_masterList.Element("CustomerName"),
                CustomerEmail = (string)_masterList.Element("CustomerEmail"),
                InstalledVersion = (string)_masterList.Element("InstalledVersion"),
                InstalledPatch = (string)_masterList.Element("InstalledPatch")
            };
            foreach (var database in _masterList.Elements("Database"))
            {
                EDatabaseType type;
                info.AddDbEntry(new AutoUpdateDBEntry
                {
                    PartNumber = (string)database.Element("PartNumber"),
                    Version = (string)database.Element("Version"),
                    PartDescription = (string)database.Element("PartDescription"),
                    DBType = DatabaseTypes.TryGetValue((string)database.Element("DatabaseType") ?? string.Empty, out type) ? type : EDatabaseType.Unknown,
                    InstalledStateStr = (string)database.Element("InstalledState")
                });
            }
            info.AddExistingDatabases(_installedDatabases);
            // A database marked for removal keeps its entry whatever its version.
            foreach (var database in _installedDatabases.Where(db => info.RemoveDatabaseList.All(remove => remove.PartNumber != db.Part)))
            {
                info.SetAlreadyInstalled(database.Type, database, ForceUpdate);
            }
            _autoUpdateInfo = info;
        }

        public bool IsUpdateAvailable()
        {
            return AvailableUpdates.Count > 0 || (_autoUpdateInfo?.AreThereDatabasesToRemove ?? false) || RequiresSoftwareUpdate;
        }

        /// <summary>
        /// Asks the service to prepare a package of the available updates.
        /// </summary>
        /// <returns>true when the service prepares a package, false when there is nothing to update,
        /// null when the service cannot be reached</returns>
        public bool? SendUpdateRequest()
        {
            if (!IsUpdateAvailable())
            {
                return false;
            }
            var request = new XElement("UpdateRequest",
                new XElement("CBO", _installedDatabasesDao.CboNumber),
                new XElement("IncludeSoftware", RequiresSoftwareUpdate),
                AvailableUpdates.Select(db => ToXml(db.DBType, db.PartNumber, db.Version, db.PartDescription)));
            try
            {
                _packageId = (string)XElement.Parse(Post(new Uri(_webServiceUri, "request"), request)).Element("PackageId");
                _packageUrl = null;
                return true;
            }
            catch (WebException ex)
            {
                Log.Error(ex, "The update request could not be sent.");
                LastErrorMessage = Strings.UnableToConnectToServer;
                return null;
            }
        }

        /// <summary>
        /// Asks the service whether the requested package is ready; once it is, fetches its password.
        /// Throws PackagePreparationException when the service could not prepare it.
        /// </summary>
        public bool IsUpdatePackageReady()
        {
            var status = XElement.Parse(Get(new Uri(_webServiceUri, "status?id=" + Uri.EscapeDataString(_packageId))));
            var error = (string)status.Element("Error");
            if (error != null)
            {
                LastErrorMessage = error;
                throw new PackagePreparationException(error);
            }
            if (!(bool)status.Element("Ready"))
            {
                return false;
            }
            _packageUrl = (string)status.Element("PackageUrl");
            _autoUpdateInfo.Password = RequestPackagePassword();
            return true;
        }

        private string RequestPackagePassword()
        {
            var request = new XElement("KeyRequest", new XElement("CBO", _installedDatabasesDao.CboNumber), new XElement("PackageId", _packageId));
            var encrypted = Convert.FromBase64String((string)XElement.Parse(Post(new Uri(_keyWebServiceUrl), request)).Element("Password"));
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(_rsaPpk);
                return Encoding.UTF8.GetString(rsa.Decrypt(encrypted, true));
            }
        }

        /// <summary>
        /// Downloads the prepared package into the temp folder. A cancelled download deletes what
        /// was received and ends the task as cancelled.
        /// </summary>
        /// <returns>The download task, or null when no package is ready</returns>
        public Task Download(CancellationTokenSource cancellationTokenSource, CultureInfo cultureInfo)
        {
            if (_packageUrl == null)
            {
                return null;
            }
            var token = cancellationTokenSource.Token;
            _packageInstaller?.Dispose();
            _packageInstaller = new PackageInstaller();
            _packageInstaller.DownloadProgressChanged += (sender, e) => DownloadProgressChanged?.Invoke(this, e);
            _packageInstaller.PackageUpdate += OnPackageUpdate;
            _downloadFile = Path.Combine(Path.GetTempPath(), "VALNEVIKAutoUpdate_" + _packageId + ".zip");
            return Task.Run(() =>
            {
                if (cultureInfo != null)
                {
                    Thread.CurrentThread.CurrentCulture = cultureInfo;
                    Thread.CurrentThread.CurrentUICulture = cultureInfo;
                }
                _packageInstaller.DownloadPackage(_packageUrl, _downloadFile);
                while (!_packageInstaller.IsDownloadComplete && !token.IsCancellationRequested)
                {
                    Thread.Sleep(100);
                }
                if (token.IsCancellationRequested)
                {
                    _packageInstaller.CancelDownload();
                    while (!_packageInstaller.IsDownloadComplete)
                    {
                        Thread.Sleep(50);
                    }
                    File.Delete(_downloadFile);
                    token.ThrowIfCancellationRequested();
                }
                if (!File.Exists(_downloadFile) || new FileInfo(_downloadFile).Length == 0)
                {
                    LastErrorMessage = Strings.UnableToConnectToServer;
                    ExceptionOccurred?.Invoke(this, EventArgs.Empty);
                    throw new WebException(Strings.UnableToConnectToServer);
                }
            }, token);
        }

        /// <summary>
        /// Installs the downloaded package, removes the databases marked for removal and writes the
        /// new list of installed databases. The extracted files stay only for the file copier of a
        /// software update.
        /// </summary>
        /// <returns>An empty string, or the error message when not every database was installed</returns>
        public string Install(out UpdateDetails updateDetails)
        {
            var parts = AvailableUpdates.Select(ToDeployablePart).ToList();
            var extractDirectory = Path.Combine(Path.GetTempPath(), ExtractDirectoryName);
            if (Directory.Exists(extractDirectory))
            {
                Directory.Delete(extractDirectory, true);
            }
            _installedParts.Clear();
            updateDetails = _packageInstaller.InstallPackage(_packageUrl, _downloadFile, parts, _autoUpdateInfo.Password, RequiresSoftwareUpdate, RequiresSoftwareUpdate);
            File.Delete(_downloadFile);
            if (updateDetails == null && Directory.Exists(extractDirectory))
            {
                Directory.Delete(extractDirectory, true);
            }
            if (_installedParts.Count < parts.Count || (RequiresSoftwareUpdate && updateDetails == null))
            {
                LastErrorMessage = Strings.PackagePreparationError;
                ExceptionOccurred?.Invoke(this, EventArgs.Empty);
                return LastErrorMessage;
            }

            var removeList = _autoUpdateInfo.RemoveDatabaseList.Select(ToDeployablePart).ToList();
            _packageInstaller.RemoveDatabases(removeList);
            var installedList = _autoUpdateInfo.ExistingDatabaseList
                .Where(existing => removeList.Concat(parts).All(part => part.PartNumber != existing.PartNumber))
                .Concat(parts)
                .ToList();
            _packageInstaller.BuildNewCdDat(installedList, (int)_installedDatabasesDao.CboNumber);
            return string.Empty;
        }

        private void OnPackageUpdate(object sender, PackageUpdateEventArgs e)
        {
            _installedParts.Add(e);
            PackageUpdate?.Invoke(this, e);
        }

        /// <summary>
        /// Writes the databases of the last install to LastUpdate.xml in the persist directory, in the
        /// form the last-update list reads.
        /// </summary>
        public void StoreUpdatedDatabases()
        {
            Directory.CreateDirectory(WombatConstants.ValnevikPersistDirectory);
            new XElement("LastUpdate", _installedParts.Select(part => ToXml(part.DatabaseType, part.PartNumber, part.Version, part.DatabaseName)))
                .Save(Path.Combine(WombatConstants.ValnevikPersistDirectory, LastUpdateFileName));
        }

        /// <summary>
        /// True when the web service answers, even with an HTTP error.
        /// </summary>
        public bool IsInternetReachable()
        {
            try
            {
                using (var client = CreateWebClient())
                using (client.OpenRead(_webServiceUri))
                {
                    return true;
                }
            }
            catch (WebException ex)
            {
                return ex.Status == WebExceptionStatus.ProtocolError;
            }
        }

        private WebClient CreateWebClient()
        {
            return new WebClient { UseDefaultCredentials = _useDefaultCredentials, Encoding = Encoding.UTF8 };
        }

        private string Post(Uri uri, XElement body)
        {
            using (var client = CreateWebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "text/xml; charset=utf-8";
                return client.UploadString(uri, body.ToString());
            }
        }

        private string Get(Uri uri)
        {
            using (var client = CreateWebClient())
            {
                return client.DownloadString(uri);
            }
        }

        private static XElement ToXml(EDatabaseType type, string partNumber, string version, string name)
        {
            return new XElement("Database",
                new XElement("DatabaseType", DatabaseTypes.FirstOrDefault(entry => entry.Value == type).Key ?? type.ToString()),
                new XElement("PartNumber", partNumber),
                new XElement("Version", version),
                new XElement("PartDescription", name));
        }

        private static AuDeployablePart ToDeployablePart(AutoUpdateDBEntry db)
        {
            return new AuDeployablePart(db.PartNumber, db.DBType, db.Version, db.PartDescription);
        }

        private static string ToHtml(IEnumerable<AutoUpdateDBEntry> databases)
        {
            return string.Join("<br/>", databases.Select(db => $"{db.DBTypeName}: {db.PartDescription} ({db.PartNumber} {db.Version})"));
        }
    }
}
