/*
 * Walks the subdirectories of a start folder in name order. For each one it expects a single zip,
 * extracts it into a scratch folder, checks the part number read from name.dat against the part
 * list in Any.All, and then either converts the extracted files into a SQL Server formulabook.mdf
 * through SqlCreate or, in barcode mode, regenerates barcodes. A produced formulabook.mdf is
 * written back into the same zip. Each outcome is appended as a comma-separated line to
 * crawler_log.csv in the working directory, while the FileError and FileProcessed callbacks report
 * to the caller. Crawl is the entry point, since it loads the part list that every zip check
 * reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ionic.Zip;
using log4net;
using SoldaTix.CanSizes;
using SoldaTix.Utility;
using GalsaRio;
using GalsaRio.MelbeZa;
using EvreRo.Dao;
using static SoldaTix.ThreadUtils;

namespace SqlUpdate
{
    class Crawler
    {
        private readonly string _startPath;
        private readonly IFileUtils _fileUtils;
        private readonly IDaoFactory _daofactory;
        private readonly string _anyAllFileNamePath;
        /// <summary>
        /// Filled by LoadValidPartNumbers at the start of each Crawl. It holds whole Any.All lines,
        /// not just prefixes, and each extracted part number must equal one of them exactly.
        /// </summary>
        private readonly List<string> _validPartNumbers = new List<string>(); 
        /// <summary>
        /// When true, each legal zip has its barcodes regenerated instead of being converted, and
        /// the already-processed check is skipped.
        /// </summary>
        private readonly bool _isBarcodeRegen;
        private readonly bool _isCansizeScanner;
        private readonly bool _isFormDisplayXMLScanner;
        private static readonly ILog Log = LogManager.GetLogger(typeof(Crawler));

        /// <summary>
        /// Static factory hook read by the constructor; replacing it before constructing a Crawler
        /// changes which IFileUtils every new instance uses.
        /// </summary>
        public static Func<IFileUtils> CreateFileUtils = () => new FileUtils();

        /// <summary>
        /// Fails before any crawling: throws DriveNotFoundException when anyAllPath is not a
        /// directory and FileNotFoundException when it holds no Any.All file. startPath is only
        /// checked later, when Crawl lists it.
        /// </summary>
        public Crawler(string startPath, IDaoFactory daoFactory, string anyAllPath, bool isBarcodeRegen)
        {
            this._startPath = startPath;
            _daofactory = daoFactory;
            _fileUtils = CreateFileUtils();
            _isBarcodeRegen = isBarcodeRegen;
            if (!_fileUtils.DirectoryExist(anyAllPath))
            {
                throw new System.IO.DriveNotFoundException("AnyAll path dosn't exist");
            }

            _anyAllFileNamePath = _fileUtils.PathCombine(anyAllPath, "Any.All");
            if (!_fileUtils.FileExist(_anyAllFileNamePath))
            {
                throw new System.IO.FileNotFoundException("AnyAll wasn't found at " + _anyAllFileNamePath);
            }
        }

        /// <summary>
        /// Optional callbacks that may stay null; every call site checks for null first.
        /// FileProcessed receives the zip path after its database is written back, and FileError
        /// receives a directory or zip path plus a reason.
        /// </summary>
        public Action<string> FileProcessed { get; set; }
        public Action<string, string> FileError { get; set; }
        /// <summary>
        /// When true, zips that already contain formulabook.mdf are converted again instead of
        /// being skipped.
        /// </summary>
        public bool Refresh { get; set; }
        /// <summary>
        /// Folder names bounding the run, both inclusive. Each is compared case-insensitively with
        /// the last '\\'-separated segment of each path; null means from the first folder or to the
        /// last.
        /// </summary>
        public string StartAt { get; set; }
        public string EndAt { get; set; }

        public void Crawl()
        {
            // Must run before any directory is processed, because ProcessZipFile rejects every
            // part missing from this list.
            LoadValidPartNumbers();

            Log.InfoFormat("Starting to crawl with {0} formulabooks ", _validPartNumbers.Count);
            List<string> directories = Directory.GetDirectories(_startPath).AsList();
            // Sorting makes StartAt and EndAt select a contiguous, name-ordered range, since
            // GetDirectories does not guarantee an order.
            directories.Sort();

            int startIx = 0;
            int endIx = directories.Count;

            // Old logs are removed so this run's appended lines start from empty files. If one
            // delete throws, the deletes after it are skipped and the failure is only logged.
            try
            {
                File.Delete("crawler_log.csv");
                File.Delete("cansizeIniLog.log");
                File.Delete("suspectCansizeIniLog.log");
            }
            catch (Exception) { Log.Info("Unable to delete crawler_log.csv."); }
            CrawlLog(_isBarcodeRegen ? "Barcode Crawler started. More detailed information can be found in ColorDesignerPlusSQLUpdate.log" :
                                      "Crawler started. More detailed information can be found in ColorDesignerPlusSQLUpdate.log");

            if (StartAt != null)
            {
                // FindIndex returns -1 when no folder matches, and the startIx check below turns
                // that into an early return.
                startIx = directories.FindIndex(0, d => StringUtils.LastStringAfterSepearator(d, '\\').EqualsIgnoreCase(StartAt));
            }

            if (EndAt != null)
            {
                // Adding 1 makes EndAt inclusive. With folders A, B, C and EndAt = "B", FindIndex
                // gives 1 and endIx becomes 2, so A and B are processed. An unmatched name gives
                // -1 + 1 = 0, which is caught below.
                endIx = directories.FindIndex(0, d => StringUtils.LastStringAfterSepearator(d, '\\').EqualsIgnoreCase(EndAt)) + 1;
            }

            if (startIx < 0)
            {
                Log.Warn("Nothing to process. Didn't find start index");
                return;
            }

            if (endIx == 0)
            {
                Log.Warn("Nothing to process. Ending index is 0. Check that part exists in Any.all.");
                return;
            }

            // If StartAt sorts after EndAt, startIx is not below endIx and nothing runs. An
            // exception from one directory is logged and the loop moves on, so one bad zip does
            // not stop the crawl.
            for (int ix = startIx; ix < endIx; ix++)
            {
                Log.InfoFormat("****** -- Processing directory {0}: {1} of {2}", directories[ix], ix + 1, directories.Count);
                try
                {
                    ProcessDirectory(directories[ix]);
                }
                catch (Exception e)
                {
                    Log.Error($"*** CRAWLER: Unable to convert database in directory {directories[ix]}.",  e );
                }
                Log.InfoFormat("****** -- Done processing directory {0}.", directories[ix]);
            }
        }

        /// <summary>
        /// Keeps every Any.All line whose start matches one of four prefixes, ignoring case, and
        /// stores that line unchanged and untrimmed. Parts on other lines are later logged as not
        /// in legality. Clearing first keeps a repeated Crawl from piling up duplicates.
        /// </summary>
        private void LoadValidPartNumbers()
        {
            _validPartNumbers.Clear();
            using (TextReader tr = new StreamReader(_anyAllFileNamePath))
            {
                string s = tr.ReadLine();
                while (s != null)
                {
                    if (s.StartsWithIgnoreCase("cf705")
                        || s.StartsWithIgnoreCase("cf703")
                        || s.StartsWithIgnoreCase("cfl703")
                        || s.StartsWithIgnoreCase("cfh703"))
                    {
                        _validPartNumbers.Add(s);
                    }
                    s = tr.ReadLine();
                }
            }
        }

        /// <summary>
        /// Accepts a directory only when exactly one zip sits at its top level. Zero or several
        /// zips are reported through FileError, and the directory is skipped without a crawl log
        /// line.
        /// </summary>
        private void ProcessDirectory(string directory)
        {
            Log.Info("Processing directory " + directory);
            string[] zipFiles = Directory.GetFiles(directory, "*.zip");
            if (zipFiles.Length != 1)
            { 
                if (FileError != null)  FileError(directory, "Doesn't contain 1 zip file, invalid");
                return;
            }

            ProcessZipFile(zipFiles[0]);
        }

        /// <summary>
        /// Steps run in a fixed order: reset the scratch folder, open the zip, skip it if already
        /// converted, extract everything, read name.dat, check the part number, scan or convert,
        /// then copy formulabook.mdf back into the zip. Every early return still passes through the
        /// finally block, which drops any database SqlCreate attached and clears the scratch
        /// folder.
        /// </summary>
        private void ProcessZipFile(string zipFile)
        {
            // The scratch folder is shared by every zip and cleared first, so files from the
            // previous zip cannot mix into this extraction. Read-only flags are removed first
            // because they would block deletion.
            string tempDirectory = _fileUtils.PathCombine(_fileUtils.ColorDesignerDatabaseDirectory, "temp");
            _fileUtils.RemoveReadOnlyOnAllFiles(tempDirectory);
            RunActionWaitIfException(() => _fileUtils.DeleteDirectory(tempDirectory), 5, 5000);
            _fileUtils.CreateDirectory(tempDirectory);

            Log.Info("tempDirectory = " + tempDirectory);
            SqlCreate sqlCreate = null;
            try
            {
                NameDat nameDat;
                using (ZipFile zip = ZipFile.Read(zipFile))
                {
                    // A zip already holding formulabook.mdf was converted on an earlier run. It is
                    // skipped unless Refresh is set or barcode mode is on.
                    if (!Refresh && !_isBarcodeRegen && zip["formulabook.mdf"] != null)
                    {
                        SendErrorMessage(zipFile, "Already proccessed");
                        CrawlLog($"{zipFile},FAIL,Already proccessed");
                        return;
                    }

                    foreach (ZipEntry e in zip)
                    {
                        Log.Info("Extracted from zip " + e.FileName);
                        // OverwriteSilently lets extraction succeed even if the scratch folder was
                        // not fully emptied.
                        e.Extract(tempDirectory, ExtractExistingFileAction.OverwriteSilently);
                    }

                    try
                    {
                        // A missing name.dat ends this zip with a warning and, outside the scan
                        // modes, a FAIL line; it is not rethrown to Crawl.
                        nameDat = new NameDat(tempDirectory);
                    }
                    catch (System.IO.FileNotFoundException)
                    {
                        SendErrorMessage(zipFile, "name.dat not found");
                        Log.Warn("name.dat file not found skipping");
                        if (!_isBarcodeRegen && !_isCansizeScanner && !_isFormDisplayXMLScanner)
                        {
                            CrawlLog($"{zipFile},FAIL,Name.dat not found");
                        }
                        return;
                    }

                    // Equals is case-sensitive even though the prefixes were matched ignoring
                    // case, so the name.dat part number must match the stored Any.All line
                    // character for character.
                    if (!_validPartNumbers.Exists(s => s.Equals(nameDat.PartNumber)))
                    {
                        Log.Warn($"{nameDat.PartNumber} not found in any.all. Skipping");
                        if (!_isBarcodeRegen && !_isFormDisplayXMLScanner)
                        {
                            CrawlLog($"{nameDat.PartNumber},NO,Not in Legality");
                        }
                        return;
                    }

                    try
                    {
                        // This scan mode never converts: it parses cansizes.ini so a malformed
                        // file throws, checks the ordering, writes the file to a cansize log and
                        // returns.
                        if (_isCansizeScanner)
                        {
                            string canFileName = Path.Combine(tempDirectory, "cansizes.ini");
                            if (File.Exists(canFileName))
                            {
                                CrawlLog($"{nameDat.PartNumber},CHECK,Cansizes Found");
                                //Load it anyway, to see if an exception will be thrown.
                                var canSize = new CanSizeINI(new SoldaTix.INIReader(canFileName));

                                bool suspect = false;
                                bool isVolSuspect = false;

                                using (TextReader tr = new StreamReader(canFileName))
                                {
                                    // Loop through the file and check the 
                                    // can_names and vols to see if their in asending order

                                    string s;

                                    bool isCans = false;
                                    bool isVolumes = false;

                                    int prevCansName = 0;
                                    float prevCansVol = 0;

                                    // Two checks share one pass. Under [Can Names] the integer
                                    // before '=' must never decrease, and under [Can Volumes] the
                                    // float after '=' must never decrease; for example, volumes
                                    // 0.5, 1.0, 0.9 set isVolSuspect at 0.9 and stop the scan.
                                    // Only the four listed headers change the mode, so lines under
                                    // any other header are checked as part of the previous
                                    // section.
                                    while ((s = tr.ReadLine()) != null)
                                    {
                                        s = s.Trim();
                                        // Lines shorter than two characters after trimming are
                                        // ignored.
                                        if (s.Length < 2)
                                        {
                                            continue;
                                        }

                                        if (s.Equals("[Can Names]"))
                                        {
                                            isCans = true;
                                            isVolumes = false;
                                            // Each section restarts its comparison from 0, so only
                                            // a negative first entry can be out of order.
                                            prevCansName = 0;
                                            continue;
                                        }

                                        if (s.Equals("[Can Volumes]"))
                                        {
                                            isCans = false;
                                            isVolumes = true;
                                            prevCansVol = 0;
                                            continue;
                                        }

                                        if (s.Equals("[Short Can Names]") ||
                                            s.Equals("[Settings]"))
                                        {
                                            isCans = false;
                                            isVolumes = false;
                                        }

                                        // Check volumes
                                        if (isVolumes)
                                        {
                                            string[] bvs = s.Split('=');
                                            if (bvs.Length > 1)
                                            {
                                                float volume = StringUtils.ToFloatEnglish(bvs[1]);
                                                if (volume < prevCansVol)
                                                {
                                                    isVolSuspect = true;
                                                    break;
                                                }
                                                prevCansVol = volume;
                                            }
                                        }

                                        if (!isCans)
                                        {
                                            continue;
                                        }

                                        // For cans look at the can name numbers.
                                        string[] bcs = s.Split('=');
                                        if (bcs.Length == 0)
                                        {
                                            continue;
                                        }

                                        // A key that is not an integer parses as 0, so it marks
                                        // the file suspect whenever an earlier key in the section
                                        // was positive.
                                        int.TryParse(bcs[0], out int cansName);

                                        if (cansName < prevCansName)
                                        {
                                            suspect = true;
                                            break;
                                        }
                                        prevCansName = cansName;
                                    }

                                    tr.Close();
                                }
                                // The file goes to cansizeIniLog.log, or to
                                // suspectCansizeIniLog.log when either check failed.
                                CansizesIniLog(nameDat.PartNumber, canFileName, suspect, isVolSuspect);
                            }
                            return;
                        }

                        if (_isFormDisplayXMLScanner)
                        {
                            // A failure is logged only when a non-water database lacks
                            // FormulaDisplay.XML; either way the zip is not converted.
                            if (nameDat.DatabaseType != SoldaTix.EDatabaseType.WaterDB && !File.Exists(Path.Combine(tempDirectory, "FormulaDisplay.XML")))
                            {
                                CrawlLog($"{zipFile},FAIL,FormulaDisplay.XML not found");
                                return;
                            }
                            return;
                        }

                        // isCrawler = true makes Create refuse a database whose SQL schema is
                        // already current, returning false with ErrorMsg set.
                        sqlCreate = new SqlCreate(tempDirectory, _daofactory, true);
                        if (_isBarcodeRegen)
                        {
                            BarcodeSyncResult barcodeSyncResult = sqlCreate.RegenBarcodes();
                            // Any result other than BarcodesAdded ends this zip without updating
                            // it, and results not named in the switch return without a log line.
                            // BarcodesAdded falls through to writing the mdf back.
                            if (barcodeSyncResult != BarcodeSyncResult.BarcodesAdded)
                            {
                                switch (barcodeSyncResult)
                                {
                                    case BarcodeSyncResult.AlreadyHasUpcSet:
                                        CrawlLog($"{nameDat.PartNumber},NO BARCODES ADDED, {"Already has UPC Set records"}");
                                        break;
                                    case BarcodeSyncResult.EmptyBaseBarcodesXml:
                                        CrawlLog($"{nameDat.PartNumber},NO BARCODES ADDED, {"BaseBarcodes.xml is empty"}");
                                        break;
                                    case BarcodeSyncResult.NoBaseBarcodesXml:
                                        CrawlLog($"{nameDat.PartNumber},NO BARCODES ADDED, {"BaseBarcodes.xml does not exist"}");
                                        break;
                                }
                                return;
                            }
                        }
                        else
                        {
                            if (!sqlCreate.Create(false))
                            {
                                CrawlLog($"{nameDat.PartNumber},FAIL,Unable to convert: {sqlCreate.ErrorMsg}");
                                return;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // The failure is recorded in the CSV log and then rethrown so Crawl logs
                        // the full exception. The finally block still runs.
                        CrawlLog($"{nameDat.PartNumber},FAIL,Unable to convert: {e.Message}");
                        throw;
                    }
                }
                // Both the convert path and the barcode path must leave formulabook.mdf in the
                // scratch folder; without it the zip stays unchanged.
                string fileName = _fileUtils.PathCombine(tempDirectory, "formulabook.mdf");
                if (!_fileUtils.FileExist(fileName))
                {
                    SendErrorMessage(zipFile, "FAIL SQL Server file wasn't found");
                    CrawlLog($"{fileName},FAIL,SQL Server file wasn't found");
                    return;
                }

                using (ZipFile zip = ZipFile.Read(zipFile))
                {
                    // An empty directory name stores formulabook.mdf at the root of the zip,
                    // replacing an earlier copy. This is the entry the already-processed check
                    // looks for on later runs.
                    zip.UpdateFile(fileName, "");
                    System.Threading.Thread.Sleep(4000);
                    RunActionWaitIfException(zip.Save, 5, 5000);
                }
                // Success lines read part,SUCCESS, or part,BARCODES ADDED, with an empty reason
                // field.
                CrawlLog($"{nameDat.PartNumber}" + (_isBarcodeRegen ? "," + "BARCODES ADDED" + "," : ",SUCCESS,"));
                SendFileProcessed(zipFile);
            }
            finally
            {
                // Outside the scan modes, the database SqlCreate attached is dropped and the
                // scratch folder deleted. sqlCreate is still null when the zip returned before
                // conversion, so the drop is skipped then.
                if (!_isCansizeScanner && !_isFormDisplayXMLScanner)
                {
                    sqlCreate?.DropCreatedDatabase(SoldaTix.EApplicationType.Server);
                    _fileUtils.RemoveReadOnlyOnAllFiles(tempDirectory);

                    // Temporary solution to getting access denied exception. Retry the delete a few times.
                    for (int i = 0; i < 5; ++i)
                    {
                        // Up to five attempts, with a five-second pause after each failure. If
                        // every attempt fails, the exception is swallowed and the reset at the
                        // start of the next ProcessZipFile tries again.
                        try
                        {
                            _fileUtils.DeleteDirectory(tempDirectory);
                            break;
                        }
                        catch (Exception)
                        {
                            System.Threading.Thread.Sleep(5000);
                        }
                    }
                }
                else
                {
                    // The scan modes never create a SqlCreate, so only read-only flags are
                    // cleared. The extracted files stay until the next zip resets the folder.
                    _fileUtils.RemoveReadOnlyOnAllFiles(tempDirectory);
                }
            }
        }

        /// <summary>
        /// Copies every trimmed cansizes.ini line longer than one character under a header naming
        /// the part and, when a check failed, which order broke; the number flag wins if both are
        /// set. The log is opened for append, so entries accumulate across zips until Crawl deletes
        /// the file.
        /// </summary>
        private void CansizesIniLog(string partNumber, string canSizeIniFile, bool suspect, bool isVolSuspect)
        {
            string file = suspect || isVolSuspect ? "suspectCansizeIniLog.log" : "cansizeIniLog.log";

            using (TextReader tr = new StreamReader(canSizeIniFile))
            {
                string date = "";
                if (suspect)
                {
                    date = " <<----- Number out of order";
                }
                else if (isVolSuspect)
                {
                    date = " <<----- Volumes out of order";
                }

                using (TextWriter tw = new StreamWriter(file, true))
                {
                    tw.WriteLine("------->> " + partNumber + date);
                    string s;
                    while ((s = tr.ReadLine()) != null)
                    {
                        s = s.Trim();
                        if (s.Length <= 1)
                        {
                            continue;
                        }
                        tw.WriteLine(s);
                    }
                    tw.Close();
                }

                tr.Close();
            }
        }

        /// <summary>
        /// Writes one "name - number - volume" line per can from an already parsed CanSizeINI,
        /// choosing the log file from suspect alone.
        /// </summary>
        private void CansizesIniLog(string partNumber, CanSizeINI cansizeIni, bool suspect)
        {
            using (TextWriter tw = new StreamWriter(suspect ? "suspectCansizeIniLog.log" : "cansizeIniLog.log", true))
            {
                tw.WriteLine("------->> " + partNumber);
                foreach (ICanSize cs in cansizeIni.Cans)
                {
                    tw.WriteLine($"{cs.Name} - {cs.Number} - {cs.Volume}");
                }
                tw.Close();
            }
        }

        /// <summary>
        /// Each call opens crawler_log.csv in the working directory for append and closes it again.
        /// The file is emptied only by the delete at the start of Crawl.
        /// </summary>
        private void CrawlLog(string msg)
        {
            using (TextWriter tw = new StreamWriter("crawler_log.csv", true))
            {
                tw.WriteLine(msg);
                tw.Close();
            }
        }

        private void SendErrorMessage(string fileName, string errorMessage)
        {
            if (FileError == null)
            {
                return;
            }
            FileError(fileName, errorMessage);
        }

        private void SendFileProcessed(string fileName)
        {
            if (FileProcessed != null)
            {
                FileProcessed(fileName);
            }
        }
    }


}
