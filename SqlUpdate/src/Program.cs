using System;
using System.Collections.Generic;
using System.Linq;
using ColorLibWrapper;
using ColorLibWrapper.ColorMath16;
using log4net;
using log4net.Config;
using SoldaTix;
using SoldaTix.Fandeck;
using SoldaTix.Utility;
using GalsaRio;
using GalsaRio.MelbeZa;

namespace SqlUpdate
{
    /// <summary>
    /// Start of the converter. /anyall:&lt;folder of Any.All&gt; crawls the part folders under /path:
    /// (with /rebuild, /startat:, /endat:, /barcodes); /path: alone converts the formula book in that
    /// folder; /json imports the JSON databases of the installed databases; /deleteall drops every
    /// part-number database; without these it syncs the installed formula books (/rebuild forces it).
    /// </summary>
    public static class Program
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(Program));

        public static int Main(string[] args)
        {
            XmlConfigurator.Configure();
            var arguments = new Arguments(args);
            IDaoFactory daoFactory = new DaoFactory(new FandeckColorFactory(new ColorLib(), new ColorMath(), default(EColorMath16Illuminant)), new UpdateDb.DefaultFormulaRoundingSettings(), EApplicationType.MRDC, EFormulaBookSchema.Version2, new Cancelable(), null);
            try
            {
                if (arguments["deleteall"] != null)
                {
                    UpdateDb.DeleteAllDatabases(EApplicationType.MRDC);
                }
                else if (arguments["json"] != null)
                {
                    var installed = daoFactory.CreateInstalledDatabasesDao();
                    UpdateDb.AttachJSONDatabases(installed.GetFormulaBookDatabases().Concat(installed.GetFandeckDatabases()).Concat(installed.GetPaintLineDatabases()).ToList());
                }
                else if (arguments["anyall"] != null)
                {
                    UpdateDb.UpdateRaimaDatabasesInZipFilesToSQLServer(daoFactory, arguments);
                }
                else if (arguments["path"] != null)
                {
                    var message = UpdateDb.SyncInstalledRaimaDatabasesToSQLServer(daoFactory, arguments, null, true, false, true);
                    if (message.Length > 0)
                    {
                        Console.Error.WriteLine(message);
                        Environment.ExitCode = 1;
                    }
                }
                else
                {
                    UpdateDb.UpdateDatabase(UpdateDb.GetAllFormulaBookDatabases(daoFactory), daoFactory, arguments["rebuild"] != null);
                }
            }
            catch (Exception e)
            {
                Log.Error("SqlUpdate failed", e);
                Console.Error.WriteLine(e.Message);
                Environment.ExitCode = 1;
            }
            return Environment.ExitCode;
        }
    }
}
