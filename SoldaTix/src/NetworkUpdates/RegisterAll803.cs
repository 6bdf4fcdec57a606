/*
 * Registers each 803 database found on disk with the xadmin tool. Register first runs xadmin
 * StartServer and waits for it, then lists the database directory for entries containing 803 and
 * treats every folder one level below them as a candidate. A candidate is registered only if it
 * has an options.xml with a PaintDatabase node, exactly one .dbd file and a part number containing
 * CFH or CF; otherwise a warning is logged and the folder skipped. File access goes through
 * IFileUtils, built by the replaceable static CreateFileUtils factory.
 */
using log4net;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using SoldaTix.Utility;

namespace SoldaTix.NetworkUpdates
{
    public class RegisterAll803
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(RegisterAll803));
        private readonly IFileUtils _fileUtils;
        /// <summary>
        /// Assign before constructing to supply another IFileUtils; each instance calls it once, in
        /// its constructor.
        /// </summary>
        public static Func<IFileUtils> CreateFileUtils = () => new FileUtils();

        public RegisterAll803()
        {
            _fileUtils = CreateFileUtils();
        }

        public void Register()
        {
            Log.Info("Register 803 databases");
            StartServer();

            var directories803 = _fileUtils.GetDirectoriesInDirectory(_fileUtils.ColorDesignerDatabaseDirectory)
                .Where(d => d.Contains("803"));

            if (directories803.Count() < 1)
            {
                Log.Info("No 803 databases found. Exiting register");
                return;
            }

            directories803.AsList().ForEach(d => _fileUtils.GetDirectoriesInDirectory(d).AsList().ForEach(RegisterDatabaseFoundIn));
        }

        private void StartServer()
        {
            // Started by bare name, while the register call below uses the full path in the data
            // directory; an exception here is not caught and leaves Register before any scan.
            var si = new ProcessStartInfo("xadmin")
            {
                WorkingDirectory = _fileUtils.ColorDesignerDataDirectory,
                Arguments = "StartServer"
            };
            using (var p = Process.Start(si))
            {
                p.WaitForExit();
            }
        }

        private void RegisterDatabaseFoundIn(string directoryName)
        {
            Log.Info("Attempt to register 803 database found in " + directoryName);
            var optionsFile = _fileUtils.PathCombine(directoryName, "options.xml");
            if (!_fileUtils.FileExist(optionsFile))
            {
                Log.Warn("Didn't find an options.xml file in " + directoryName + " can't register, not valid");
                return;
            }

            // Suffix test ignores case, so a name ending in DBD counts too.
            var databaseFiles = _fileUtils.FilesInDirectory(directoryName).Where(f => f.EndsWith("dbd", true, CultureInfo.GetCultureInfo("en")));
            if (databaseFiles.Count() != 1)
            {
                Log.Warn("Should have exactly 1 database file. We have " + databaseFiles.Count());
                return;
            }

            var databaseSettings = _fileUtils.PathCombine(directoryName, databaseFiles.ElementAt(0));
            // Malformed XML throws here and is not caught, which ends the whole Register run.
            var optionsDocument = XDocument.Load(optionsFile);
            var paintDatabaseNode = optionsDocument.Root.Element("PaintDatabase");
            if (paintDatabaseNode == null)
            {
                Log.Warn("Could not register 803 database. Options XML doesn't cotain a PaintDatabase node");
                return;
            }

            var colorDatabaseName = paintDatabaseNode.GetChildValue("VelocisName");
            var partNumber = paintDatabaseNode.GetChildValue("PartNumber");

            int driverType;
            // CFH is tested first since a CFH part number would also pass the CF test; CFH gives
            // driver type 2, other CF numbers such as CFL123-4 give 1.
            if (partNumber.ContainsIqnoreCase("CFH"))
            {
                driverType = 2;
            }
            else if (partNumber.ContainsIqnoreCase("CF"))
            {
                driverType = 1;
            }
            else
            {
                Log.Warn("Expect a part number with either CFH or CF. Don't know about the part number " + partNumber);
                return;
            }

            // xadmin gets one comma-separated argument: Register, the database name, the .dbd path
            // and the driver type, e.g. "Register,Name,folder\\x.dbd,1".
            var args = $"Register,{colorDatabaseName},{databaseSettings},{driverType}";
            Log.Debug("Calling xadmin with the arguments " + args);
            var si = new ProcessStartInfo
            {
                CreateNoWindow = true,
                FileName = _fileUtils.PathCombine(_fileUtils.ColorDesignerDataDirectory, "xadmin"),
                WindowStyle = ProcessWindowStyle.Hidden,
                Arguments = args,
                WorkingDirectory = _fileUtils.ColorDesignerDataDirectory
            };

            // Errors starting or running xadmin are logged here, so one failing folder does not
            // stop the rest.
            try
            {
                using (var pp = Process.Start(si))
                {
                    pp.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error calling xadmin to register 803 " + ex.Message, ex);
            }
        }
    }
}
