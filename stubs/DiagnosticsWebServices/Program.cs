// Stand-in for the two vendor web services of the diagnostics tool (008):
//  - the report upload "diagtool.asmx" (SOAP 1.1, operation SendDiagToolData): every report received
//    is stored as a file in the reports folder, and the call answers true;
//  - the new-test service "Diagnostics.svc" (WCF basic profile, contract IDiagnostics, operations
//    GetListByModel and Download): lists and serves the test scripts found in <tests folder>/<model>/.
// Usage: DiagnosticsWebServices <reports folder> <tests folder> [upload prefix] [tests prefix]
//        prefixes default to http://127.0.0.1:18731/ and https://127.0.0.1:18732/ (HttpListener prefixes).
// For an https prefix it makes a self-signed certificate for 127.0.0.1, puts it where Mono's HttpListener
// reads it (~/.config/.mono/httplistener/<port>.cer and .pvk) and trusts it for the current user (Mono's
// new-certs Trust store, which its TLS reads) while it runs; on quit it removes both again. (Mono only.)
// Runs until standard input closes or a line "quit" is read.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace DiagnosticsWebServices
{
    internal static class Program
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace UploadNamespace = "http://www.vendor.example/webservices/";
        private static readonly XNamespace TestsNamespace = "http://tempuri.org/";
        private static readonly XNamespace ContractNamespace = "http://schemas.datacontract.org/2004/07/BELVINOR.Corporate.Diagnostics.WebServices";
        private static readonly XNamespace Instance = "http://www.w3.org/2001/XMLSchema-instance";
        private static string _reportsFolder;
        private static string _testsFolder;
        private static int _reportCount;

        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("Usage: DiagnosticsWebServices <reports folder> <tests folder> [upload prefix] [tests prefix]");
                return 2;
            }
            _reportsFolder = Directory.CreateDirectory(args[0]).FullName;
            _testsFolder = Directory.CreateDirectory(args[1]).FullName;
            var prefixes = new[] { args.Length > 2 ? args[2] : "http://127.0.0.1:18731/", args.Length > 3 ? args[3] : "https://127.0.0.1:18732/" };
            var certificates = prefixes.Where(p => p.StartsWith("https:")).Select(p => CreateCertificate(new Uri(p).Port)).ToList();
            try
            {
                var upload = Start(prefixes[0], Upload);
                var tests = Start(prefixes[1], Tests);
                Console.WriteLine("listening");
                string line;
                while ((line = Console.ReadLine()) != null && line.Trim() != "quit") { }
                upload.Stop();
                tests.Stop();
            }
            finally
            {
                certificates.ForEach(RemoveCertificate);
            }
            return 0;
        }

        private static string CertificatePath(int port, string extension) => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "httplistener", port + extension);

        private static Tuple<int, X509Certificate2> CreateCertificate(int port)
        {
            // Mono's TLS cannot take a key of which a private part starts with a zero byte (it passes the
            // zero on, an over-long DER integer that its parser refuses) and then resets every
            // connection: about one key in seventy. Such a key is not used.
            RSACryptoServiceProvider rsa;
            do
            {
                rsa = new RSACryptoServiceProvider(2048);
            }
            while (ParametersStartingWithZero(rsa.ExportParameters(true)));
            var builder = new Mono.Security.X509.X509CertificateBuilder(3)
            {
                SerialNumber = Guid.NewGuid().ToByteArray(),
                IssuerName = "CN=127.0.0.1",
                SubjectName = "CN=127.0.0.1",
                NotBefore = DateTime.UtcNow.AddDays(-1),
                NotAfter = DateTime.UtcNow.AddYears(1),
                SubjectPublicKey = rsa,
                Hash = "SHA256",
            };
            var certificate = new X509Certificate2(builder.Sign(rsa));
            Directory.CreateDirectory(Path.GetDirectoryName(CertificatePath(port, ".cer")));
            File.WriteAllBytes(CertificatePath(port, ".cer"), certificate.RawData);
            new Mono.Security.Authenticode.PrivateKey { RSA = rsa }.Save(CertificatePath(port, ".pvk"));
            Mono.Security.X509.X509StoreManager.NewCurrentUser.TrustedRoot.Import(new Mono.Security.X509.X509Certificate(certificate.RawData));
            return Tuple.Create(port, certificate);
        }

        private static bool ParametersStartingWithZero(RSAParameters key) =>
            new[] { key.D, key.P, key.Q, key.DP, key.DQ, key.InverseQ }.Any(part => part[0] == 0);

        private static void RemoveCertificate(Tuple<int, X509Certificate2> certificate)
        {
            Mono.Security.X509.X509StoreManager.NewCurrentUser.TrustedRoot.Remove(new Mono.Security.X509.X509Certificate(certificate.Item2.RawData));
            File.Delete(CertificatePath(certificate.Item1, ".cer"));
            File.Delete(CertificatePath(certificate.Item1, ".pvk"));
        }

        private static HttpListener Start(string prefix, Func<XElement, XElement> operation)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (Exception) { return; }
                    Answer(context, operation);
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static void Answer(HttpListenerContext context, Func<XElement, XElement> operation)
        {
            XElement result;
            try
            {
                var envelope = XDocument.Load(context.Request.InputStream);
                var request = envelope.Root.Element(Soap + "Body").Elements().First();
                result = operation(request);
                context.Response.StatusCode = 200;
            }
            catch (Exception ex)
            {
                result = new XElement(Soap + "Fault", new XElement("faultcode", "s:Client"), new XElement("faultstring", ex.Message));
                context.Response.StatusCode = 500;
            }
            var body = Encoding.UTF8.GetBytes(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", Soap),
                new XElement(Soap + "Body", result)).ToString(SaveOptions.DisableFormatting));
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        /// <summary>SendDiagToolData(userID, FileName, FileSize, FileContent): stores the report, answers true.</summary>
        private static XElement Upload(XElement request)
        {
            if (request.Name != UploadNamespace + "SendDiagToolData")
                throw new InvalidOperationException("Unknown operation " + request.Name);
            var fileName = Path.GetFileName((string)request.Element(UploadNamespace + "FileName") ?? "report.json");
            var content = (string)request.Element(UploadNamespace + "FileContent") ?? "";
            var number = Interlocked.Increment(ref _reportCount);
            var path = Path.Combine(_reportsFolder, $"{DateTime.Now:yyyyMMdd-HHmmss}-{number}-{(string)request.Element(UploadNamespace + "userID")}-{fileName}");
            File.WriteAllText(path, content);
            Console.WriteLine("stored " + path);
            return new XElement(UploadNamespace + "SendDiagToolDataResponse",
                new XElement(UploadNamespace + "SendDiagToolDataResult", true));
        }

        /// <summary>IDiagnostics.GetListByModel(userName, password, model) and Download(userName, password, scriptId).</summary>
        private static XElement Tests(XElement request)
        {
            // Every script of every model, in a fixed order: the script id is the place in this list.
            var scripts = Directory.GetDirectories(_testsFolder).OrderBy(d => d, StringComparer.Ordinal)
                .SelectMany(d => Directory.GetFiles(d).OrderBy(f => f, StringComparer.Ordinal)).ToList();
            var name = request.Name.LocalName;
            XElement[] members;
            if (name == "GetListByModel")
            {
                var model = (string)request.Element(TestsNamespace + "model");
                members = new[]
                {
                    new XElement(ContractNamespace + "ScriptListing", scripts
                        .Select((file, index) => new { file, id = index + 1 })
                        .Where(s => Path.GetFileName(Path.GetDirectoryName(s.file)) == model)
                        .Select(s => new XElement(ContractNamespace + "ScriptInfo",
                            new XElement(ContractNamespace + "DateCreated", File.GetLastWriteTimeUtc(s.file)),
                            new XElement(ContractNamespace + "FileName", Path.GetFileName(s.file)),
                            new XElement(ContractNamespace + "IsPublished", true),
                            new XElement(ContractNamespace + "IsSystemScript", false),
                            new XElement(ContractNamespace + "Model", model),
                            new XElement(ContractNamespace + "ScriptID", s.id),
                            new XElement(ContractNamespace + "ScriptName", Path.GetFileNameWithoutExtension(s.file)),
                            new XElement(ContractNamespace + "ScriptType", 0),
                            new XElement(ContractNamespace + "Version", "")))),
                };
            }
            else if (name == "Download")
            {
                var id = (int)request.Element(TestsNamespace + "scriptId");
                if (id < 1 || id > scripts.Count)
                    return Result(name, 2, "Unknown script " + id);
                members = new[] { new XElement(ContractNamespace + "ScriptData", Convert.ToBase64String(File.ReadAllBytes(scripts[id - 1]))) };
            }
            else
            {
                throw new InvalidOperationException("Unknown operation " + name);
            }
            return Result(name, 0, null, members);
        }

        /// <summary>A ResponseResult; its members in the data contract's (alphabetical) order.</summary>
        private static XElement Result(string operation, int errorNumber, string errorMessage, params XElement[] members)
        {
            var result = new XElement(TestsNamespace + (operation + "Result"),
                new XAttribute(XNamespace.Xmlns + "a", ContractNamespace), new XAttribute(XNamespace.Xmlns + "i", Instance));
            if (errorMessage != null)
                result.Add(new XElement(ContractNamespace + "ErrorMessage", errorMessage));
            result.Add(new XElement(ContractNamespace + "ErrorNumber", errorNumber));
            result.Add(members);
            return new XElement(TestsNamespace + (operation + "Response"), result);
        }
    }
}
