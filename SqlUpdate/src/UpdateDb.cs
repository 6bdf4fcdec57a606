/*
 * Static entry points that turn installed Raima formula book databases, zipped databases and JSON
 * exports into SQL Server databases, plus a helper that removes those databases. Most methods
 * build or receive an IDaoFactory and pass it to SqlCreate, Crawler or DatabaseSync, which do the
 * actual work. The create paths share one sequence: check that the root folder exists, call
 * SqlCreate.Create, then detach the new database. They return an empty string on success; on
 * failure they return a short message and set the process exit code to 1 instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using ColorLibWrapper;

using RaimaNet.Dao;

using SoldaTix;
using SoldaTix.DatabaseUtils;
using SoldaTix.Fandeck;
using SoldaTix.ProductNames;
using SoldaTix.Utility;

using GalsaRio;
using GalsaRio.MelbeZa;
using GalsaRio.ProductNames;

namespace SqlUpdate
{
	public class UpdateDb
	{
		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(UpdateDb));

		/// <summary>
		/// Uses the MRDC application type with formula rounding off, then delegates with null
		/// arguments so that dbPath is the root folder, detaching after creation and treating the
		/// data as MRDC.
		/// </summary>
		public static string ConvertFormulaBookFromRaimaToSql(string dbPath, bool useOption, EFormulaBookSchema formulaBookSchemaVersion)
		{
			ColorLibWrapper.ColorMath16.ColorMath colorMath = new ColorLibWrapper.ColorMath16.ColorMath();
			return SyncInstalledRaimaDatabasesToSQLServer(new DaoFactory(new FandeckColorFactory(new ColorLib(), colorMath, default(ColorLibWrapper.ColorMath16.EColorMath16Illuminant)), new DefaultFormulaRoundingSettings(), EApplicationType.MRDC, formulaBookSchemaVersion, new SoldaTix.Utility.Cancelable(), null), null, dbPath, true, useOption, true);
		}

		/// <summary>
		/// Differs from SyncInstalledRaimaDatabasesToSQLServer in passing the converter data to
		/// Create and in always detaching afterwards.
		/// </summary>
		public static string RunUpdate(string outputFolder, IMelbezaDatabaseConverterData melbezaDatabaseConverterData, bool useOption, EFormulaBookSchema formulaBookSchemaVersion)
		{
			string returnText = "";

			string rootPath = outputFolder;
			IDaoFactory daoFactory = new DaoFactory(new FandeckColorFactory(new ColorLib(), new ColorLibWrapper.ColorMath16.ColorMath(), default(ColorLibWrapper.ColorMath16.EColorMath16Illuminant)), new DefaultFormulaRoundingSettings(), EApplicationType.MRDC, formulaBookSchemaVersion, new SoldaTix.Utility.Cancelable(), null);

			if (!Directory.Exists(rootPath))
			{
				returnText = string.Format("Could not find database path {0}. Database update can not continue.", rootPath);
				Log.Warn(returnText);
			}
			else
			{
				try
				{
					SqlCreate dbCreate = new SqlCreate(rootPath, daoFactory, false);

					// Create the database
					dbCreate.Create(melbezaDatabaseConverterData, useOption, EApplicationType.MRDC);

					// Detach failures are caught on their own so that a database which was created
					// is not reported as a failed update; they are only logged as a warning.
					try
					{
						// Detach the new databases
						dbCreate.DetachCreatedDatabase(EApplicationType.MRDC);
					}
					catch (Exception ex)
					{
						Log.Warn("Had some issues detaching the database. See previous exception messages. Result should be ok.", ex);
					}
				}
				catch (Exception ex2)
				{
					returnText = "Unable to create database.";
					// Only the stack trace is logged, so the exception message does not appear in
					// this entry.
					Log.Error(string.Format("Unable to create database: {0}", ex2.StackTrace));
					// The method still returns normally, so callers see the failure only through
					// the returned text or the process exit code.
					Environment.ExitCode = 1; // failed
				}
			}

			return returnText;
		}

		public static void UpdateRaimaDatabasesInZipFilesToSQLServer(IDaoFactory daoFactory, Arguments arguments)
		{
			// "anyall" is the one required argument; "path", "startat" and "endat" may be null and
			// are passed to the Crawler unchanged.
			if (arguments["anyall"] == null)
			{
				Log.Error("AnyAll was not defined /anyall:'<path>'");
				return;
			}

			// Both flags depend only on whether the switch is present, not on its value, so
			// "/rebuild:false" still turns a refresh on.
			var refresh = arguments["rebuild"] != null;
			var startAt = arguments["startat"];
			var endAt = arguments["endat"];
			var barcodes = arguments["barcodes"] != null;

			var path = arguments["path"];
			var allPath = arguments["anyall"];

			var crawler = new Crawler(path, daoFactory, allPath, barcodes)
				{
					FileError = (errorPath, errorDesc) => Log.ErrorFormat("Error processing: {0} message: {1}", errorPath, errorDesc),
					FileProcessed = fileProcessed => Log.InfoFormat("File has been processed " + fileProcessed),
					Refresh = refresh,
					StartAt = startAt,
					EndAt   = endAt
				};

			crawler.Crawl();
		}

		public static string SyncInstalledRaimaDatabasesToSQLServer(IDaoFactory daoFactory, Arguments arguments, string dbPath, bool detachAfterCreate, bool useOption, bool isMRDC)
		{
			string returnText = "";

			string rootPath = dbPath;
			if (arguments != null)
			{
				// When arguments are supplied, their "path" value replaces dbPath even if it is
				// null; Directory.Exists then returns false and only the warning path runs.
				rootPath = arguments["path"];
			}

		    // The same type controls both the create step and the detach step, so the two always
		    // act on the same kind of database.
		    EApplicationType type = isMRDC ? EApplicationType.MRDC : EApplicationType.MRCE;

            if (!Directory.Exists(rootPath))
			{
				returnText = string.Format("Could not find database path {0}. Database update can not continue.", rootPath);
				Log.Warn(returnText);
			}
			else
			{
				try
				{
					SqlCreate dbCreate = new SqlCreate(rootPath, daoFactory, false);

					// Create the database
					dbCreate.Create(useOption, type);

					if (detachAfterCreate)
					{
						// Detach the new databases
						dbCreate.DetachCreatedDatabase(type);
					}
				}
				catch (Exception ex2)
				{
					returnText = "Unable to create database.";
					Log.Error(string.Format("Unable to create database: {0}", ex2.StackTrace));
					Environment.ExitCode = 1; // failed
				}
			}

			return returnText;
		}

		public static List<IDatabase> GetAllFormulaBookDatabases(IDaoFactory daoFactory)
		{
			return new List<IDatabase>(daoFactory.CreateInstalledDatabasesDao().GetFormulaBookDatabases());
		}

		public static void UpdateDatabase(List<IDatabase> formulabookdatabases, IDaoFactory daoFactory, bool forceUpdate)
		{
			if (Log.IsInfoEnabled)
			{
				formulabookdatabases.ForEach(db => Log.Info("Database to process " + db));
			}

			// The factory's formula book schema is read twice, once for product name generation
			// and once for the sync itself, so both use the same schema.
			var databaseSync = new DatabaseSync(formulabookdatabases.AsReadOnly(), daoFactory.CreateFormulaBookRaimaDao(), new ProductNameFactory(new ProductNameGenerator(daoFactory.GetFormulaBookSchema(), daoFactory.ApplicationType)), daoFactory.GetFormulaBookSchema(), daoFactory.ApplicationType, daoFactory);
			databaseSync.ForceOverwrite = forceUpdate;			
			Log.Info("Calling sync from UpdateDatabase: false");
			// The sync is always run as MRCE, whatever application type the factory was built
			// with.
			databaseSync.Sync(EApplicationType.MRCE);
		}

	    public static void DeleteAllDatabases(EApplicationType applicationType)
	    {
            Log.Info("Entering DeleteAllDatabases()");

	        try
	        {
                DatabaseUtility.RemoveAllSQLPartNumberDatabases(SqlConnectionProvider.GetConnectionString(applicationType));
	        }	
	        catch (Exception e)
	        {
                // Pass exception up
                throw new Exception(string.Format("There was an error removing formula book databases from SQL server {0}.", e.Message));
            }
	        finally
	        {
                Log.Info("Exiting DeleteAllDatabases()");
	        }
	    }

        public static void AttachJSONDatabases(IList<IDatabase> databases)
	    {
            foreach (var database in databases)
            {
                // Directory.GetFiles runs at this point, so the name list is a snapshot taken
                // before any of the deletes below, and each check compares names without regard to
                // case.
                var files = Directory.GetFiles(database.Path).Select(file => Path.GetFileName(file));

                if (files.Any(file => StringUtils.EqualsIgnoreCase(file, "fb.json.zip")))
                {
                    Log.Info("Converting json formulabook " + database.Name);
                    JsonDbImport.ConvertFormulabookJsonToSQL(database);

                    // remove from the folder since now it's in SQL
                    File.Delete(Path.Combine(database.Path, "fb.json.zip"));
                }

                if (files.Any(file => StringUtils.EqualsIgnoreCase(file, "fd.json.zip")))
                {
                    Log.Info("Converting json fandeck " + database.Name);
                    JsonDbImport.ConvertFandeckJsonToSQL(database);

                    // remove from the folder since now it's in SQL
                    File.Delete(Path.Combine(database.Path, "fd.json.zip"));
                }

                if (files.Any(file => StringUtils.EqualsIgnoreCase(file, "pl.json.zip")))
                {
                    Log.Info("Converting json paintline " + database.Name);
                    JsonDbImport.ConvertPaintlineJsonToSQL(database);

                    // remove from the folder since now it's in SQL
                    File.Delete(Path.Combine(database.Path, "pl.json.zip"));
                }
            }
	    }

        /// <summary>
        /// Formula rounding is always off, and any value given to the setter is ignored.
        /// </summary>
        internal class DefaultFormulaRoundingSettings : IFormulaRoundingSettings
        {
            public bool FormulaRounding
            {
                get { return false; }
                set { }
            }
        }
	}
}
