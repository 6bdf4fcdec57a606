// Stand-in for the auto-update web service and its key web service: an HttpListener on 127.0.0.1 that
// answers the requests of AutoUpdates.AutoUpdater from a data folder:
//   catalog.xml            <Catalog><InstalledVersion/><InstalledPatch/><Database>(DatabaseType, PartNumber,
//                          Version, PartDescription)</Database>...</Catalog>: the databases on offer and the
//                          current software version and patch
//   customers/<CBO>.xml    <Customer><CustomerName/><CustomerEmail/><CustomerCBOIncrement/><PartNumber/>...</Customer>:
//                          the databases the customer is entitled to
//   customers/<CBO>.key    the customer's RSA public key (RSAKeyValue XML); package passwords are encrypted for it
//   MTCHRITE/<PartNumber>/ the files of each database
//   patch/                 the software patch: patchfiles.txt and the files it names
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Ionic.Zip;

namespace AutoUpdateService
{
    public class AutoUpdateServer : IDisposable
    {
        private class Package
        {
            public string Cbo;
            public string Password;
            public string File;
            public bool Ready;
            public string Error;
        }

        private readonly string _dataFolder;
        private readonly string _packageFolder;
        private readonly HttpListener _listener = new HttpListener();
        private readonly ConcurrentDictionary<string, Package> _packages = new ConcurrentDictionary<string, Package>();

        public AutoUpdateServer(string dataFolder, int port)
        {
            _dataFolder = dataFolder;
            _packageFolder = Path.Combine(Path.GetTempPath(), "AutoUpdateService_" + port);
            WebServiceUrl = "http://127.0.0.1:" + port + "/AutoUpdate/";
            KeyWebServiceUrl = "http://127.0.0.1:" + port + "/AutoUpdateKey/";
            _listener.Prefixes.Add(WebServiceUrl);
            _listener.Prefixes.Add(KeyWebServiceUrl);
        }

        public string WebServiceUrl { get; }

        public string KeyWebServiceUrl { get; }

        public void Start()
        {
            Directory.CreateDirectory(_packageFolder);
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
            if (Directory.Exists(_packageFolder))
            {
                Directory.Delete(_packageFolder, true);
            }
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                var path = context.Request.Url.AbsolutePath;
                if (path.StartsWith("/AutoUpdateKey/", StringComparison.OrdinalIgnoreCase))
                {
                    Reply(response, Key(ReadBody(context.Request)));
                }
                else if (path.EndsWith("/updates", StringComparison.OrdinalIgnoreCase))
                {
                    Reply(response, Updates(ReadBody(context.Request)));
                }
                else if (path.EndsWith("/request", StringComparison.OrdinalIgnoreCase))
                {
                    Reply(response, Request(ReadBody(context.Request)));
                }
                else if (path.EndsWith("/status", StringComparison.OrdinalIgnoreCase))
                {
                    Reply(response, Status(context.Request.QueryString["id"]));
                }
                else if (path.Contains("/package/"))
                {
                    Package package;
                    if (!_packages.TryGetValue(Path.GetFileNameWithoutExtension(path), out package) || !package.Ready)
                    {
                        throw new FileNotFoundException("No such package.");
                    }
                    response.ContentType = "application/zip";
                    var bytes = File.ReadAllBytes(package.File);
                    response.ContentLength64 = bytes.Length;
                    response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                else
                {
                    Reply(response, new XElement("AutoUpdateService", "ready"));
                }
            }
            catch (Exception ex)
            {
                response.StatusCode = ex is FileNotFoundException ? 404 : 400;
                var bytes = Encoding.UTF8.GetBytes(ex.Message);
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            finally
            {
                response.Close();
            }
        }

        /// <summary>
        /// The customer's master list: every entitled database in its current version, and each
        /// installed database that the customer is no longer entitled to, marked for removal.
        /// </summary>
        private XElement Updates(XElement query)
        {
            var cbo = (string)query.Element("CBO");
            var customer = LoadCustomer(cbo);
            var catalog = XElement.Load(Path.Combine(_dataFolder, "catalog.xml"));
            var entitled = customer.Elements("PartNumber").Select(part => part.Value).ToList();
            return new XElement("AutoUpdate",
                new XElement("CustomerCBO", cbo),
                customer.Element("CustomerCBOIncrement"),
                customer.Element("CustomerName"),
                customer.Element("CustomerEmail"),
                catalog.Element("InstalledVersion"),
                catalog.Element("InstalledPatch"),
                catalog.Elements("Database")
                    .Where(db => entitled.Contains((string)db.Element("PartNumber")))
                    .Select(db => new XElement("Database", db.Elements(), new XElement("InstalledState", true))),
                query.Elements("Database")
                    .Where(db => !entitled.Contains((string)db.Element("PartNumber")))
                    .Select(db => new XElement("Database", db.Elements(), new XElement("InstalledState", false))));
        }

        /// <summary>
        /// Starts building a password-protected package of the requested databases (and the patch).
        /// </summary>
        private XElement Request(XElement request)
        {
            var cbo = (string)request.Element("CBO");
            var entitled = LoadCustomer(cbo).Elements("PartNumber").Select(part => part.Value).ToList();
            var parts = request.Elements("Database").Select(db => (string)db.Element("PartNumber")).ToList();
            var includeSoftware = (bool?)request.Element("IncludeSoftware") ?? false;
            var id = Guid.NewGuid().ToString("N");
            var package = new Package { Cbo = cbo, Password = Guid.NewGuid().ToString("N"), File = Path.Combine(_packageFolder, id + ".zip") };
            _packages[id] = package;
            Task.Run(() =>
            {
                try
                {
                    using (var zip = new ZipFile())
                    {
                        zip.Password = package.Password;
                        zip.Encryption = EncryptionAlgorithm.WinZipAes256;
                        foreach (var part in parts)
                        {
                            var folder = Path.Combine(_dataFolder, "MTCHRITE", part);
                            if (!entitled.Contains(part) || !Directory.Exists(folder))
                            {
                                throw new InvalidOperationException("Database " + part + " is not available.");
                            }
                            zip.AddDirectory(folder, "MTCHRITE/" + part);
                        }
                        if (includeSoftware)
                        {
                            zip.AddDirectory(Path.Combine(_dataFolder, "patch"), "");
                        }
                        zip.Save(package.File);
                    }
                    package.Ready = true;
                }
                catch (Exception ex)
                {
                    package.Error = ex.Message;
                }
            });
            return new XElement("UpdateRequestResult", new XElement("PackageId", id));
        }

        private XElement Status(string id)
        {
            Package package;
            if (id == null || !_packages.TryGetValue(id, out package))
            {
                return new XElement("PackageStatus", new XElement("Error", "Unknown package."));
            }
            if (package.Error != null)
            {
                return new XElement("PackageStatus", new XElement("Error", package.Error));
            }
            return new XElement("PackageStatus",
                new XElement("Ready", package.Ready),
                package.Ready ? new XElement("PackageUrl", WebServiceUrl + "package/" + id + ".zip") : null);
        }

        /// <summary>
        /// The package password, encrypted for the customer's public key.
        /// </summary>
        private XElement Key(XElement request)
        {
            var cbo = (string)request.Element("CBO");
            Package package;
            if (!_packages.TryGetValue((string)request.Element("PackageId") ?? string.Empty, out package) || package.Cbo != cbo)
            {
                throw new FileNotFoundException("No such package for this customer.");
            }
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(File.ReadAllText(Path.Combine(_dataFolder, "customers", cbo + ".key")));
                return new XElement("KeyResponse", new XElement("Password",
                    Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(package.Password), true))));
            }
        }

        private XElement LoadCustomer(string cbo)
        {
            var file = Path.Combine(_dataFolder, "customers", cbo + ".xml");
            if (!File.Exists(file))
            {
                throw new FileNotFoundException("Unknown customer " + cbo + ".");
            }
            return XElement.Load(file);
        }

        private static XElement ReadBody(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                return XElement.Parse(reader.ReadToEnd());
            }
        }

        private static void Reply(HttpListenerResponse response, XElement body)
        {
            var bytes = Encoding.UTF8.GetBytes(body.ToString());
            response.ContentType = "text/xml; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
