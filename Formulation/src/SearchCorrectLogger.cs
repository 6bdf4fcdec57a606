/*
 * A static, process-wide logger that records one search-and-correct run in memory and writes it as
 * tab-separated sections to a timestamped file. The record holds the search settings, the sample,
 * the search candidates and each candidate's correction results. TurnOnLogger opens a new file and
 * starts a fresh record. The Add and Set methods fill that record and do nothing until one exists.
 * WriteSearchCorrectResults writes all sections in a fixed order and flushes. Warnings and
 * exceptions go to the same writer as free-form lines while the logger is on, and every method
 * that touches the file swallows its own exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ColorLibWrapper.ColorSpace;
using SoldaTix.Utility;

namespace Formulation
{
    public class SearchCorrectLogger
    {
        /// <summary>
        /// The first placeholder is the color description and the second is a timestamp. The name
        /// ends in .csv, but cells are separated by tabs.
        /// </summary>
        private const string LoggerName = "SearchCorrectLog_{0}_{1}.csv";
        private const string Delimiter = "\t";

        /// <summary>
        /// Gates both file creation in InitStreamWriter and every file write. The in-memory record
        /// is gated separately, by _currentSearchCorrect being non-null.
        /// </summary>
        private static bool _isLoggerOn;
        /// <summary>
        /// A single shared writer; InitStreamWriter closes the previous one before opening another.
        /// </summary>
        private static StreamWriter _streamWriter;
        private static string _loggerDirectory;
        private static string _loggerFileName;

        /// <summary>
        /// The run currently being recorded. It stays null until the first TurnOnLogger call, which
        /// is why the Add and Set methods do nothing before then.
        /// </summary>
        private static SearchCorrectInstance _currentSearchCorrect;

        static SearchCorrectLogger()
        {
            // Starts switched off with an empty directory, so InitStreamWriter opens no file here,
            // though the file name is still computed for later use.
            try
            {
                _isLoggerOn = false;
                _loggerDirectory = string.Empty;
                _loggerFileName = FormatName("");
                InitStreamWriter();

            }
            catch (Exception)
            {
                // do not let the logger throw exceptions
            }
        }

        private static string FormatName(string colorDescription)
        {
            // The day comes before the unpadded month in the timestamp. Because the stamp has
            // one-second resolution, runs that start in different seconds get distinct names.
            return string.Format(LoggerName, colorDescription, DateTime.Now.ToString("yyyy-dd-M--HH-mm-ss"));
        }

        public static void TurnOnLogger(string directory, string colorDescription)
        {
            try
            {
                // The flag is set before InitStreamWriter runs so that the call actually opens a
                // file.
                _isLoggerOn = true;

                _loggerDirectory = directory;
                // CreateDirectory also builds any missing parent folders; the existence check only
                // skips the call when the folder is already there.
                if (!Directory.Exists(_loggerDirectory))
                {
                    Directory.CreateDirectory(_loggerDirectory);
                }

                _loggerFileName = FormatName(colorDescription);

                // A fresh record replaces any previous run, discarding its candidates and results.
                _currentSearchCorrect = new SearchCorrectInstance()
                {
                    ColorDescription = colorDescription,
                    SearchCandidates = new List<SearchCandidate>()
                };

                // Closes the writer from an earlier run and opens the new file under the freshly
                // formatted name.
                InitStreamWriter();

            }
            catch (Exception)
            {
                // do not let the logger throw exceptions
            }
        }

        /// <summary>
        /// Only references are stored, and the writer methods read them later. Changes the caller
        /// makes to these arrays before WriteSearchCorrectResults therefore appear in the file.
        /// </summary>
        public static void AddSampleInfo(double[] inputRefls, Lab inputLab)
        {
            if (_currentSearchCorrect == null) return;
            _currentSearchCorrect.InputRefls = inputRefls;
            _currentSearchCorrect.InputLab = inputLab;
        }

        public static void AddSampleProductInformation(string productLine, string selectedBase, double canSize)
        {
            if (_currentSearchCorrect == null) return;
            _currentSearchCorrect.ProductLine = productLine;
            _currentSearchCorrect.Base = selectedBase;
            _currentSearchCorrect.CanSize = canSize;
        }

        public static void SetPaletteSearchDELimit(double deLimit)
        {
            if (_currentSearchCorrect == null) return;
            _currentSearchCorrect.SearchDeltaECutOff = deLimit;
        }

        public static void SetPaletteSearchDeltaESettings(EDeltaEType paletteSearchDEType, double lRatio, int cRatio)
        {
            if (_currentSearchCorrect == null) return;
            _currentSearchCorrect.SearchDeltaEType = paletteSearchDEType;
            _currentSearchCorrect.SearchDeltaElRatio = lRatio;
            _currentSearchCorrect.SearchDeltaEcRatio = cRatio;
        }

        public static void SetPaletteSearchIlluminant(EIllumObs illumObs)
        {
            if (_currentSearchCorrect == null) return;
            _currentSearchCorrect.SearchIlluminant = illumObs;
        }

        public static void SetPaletteSearchGeometry(EGeometry searchGeometry)
        {
            if (_currentSearchCorrect == null) return;
            _currentSearchCorrect.SearchGeometry = searchGeometry;
        }

        /// <summary>
        /// Pigments and Amounts are paired by index. The writer prints at most the first four pairs
        /// and reads Amounts[i] for each pigment index it prints.
        /// </summary>
        public static void AddSearchCandidate(string colorCollection, string colorCollectionPartNumber, string colorName, string colorNumber, double dE, IList<string> pigs, IList<double> amts)
        {
            if (_currentSearchCorrect == null) return;

            var searchCandidate = new SearchCandidate()
            {
                ColorCollectionName = colorCollection,
                ColorName = colorName,
                ColorNumber = colorNumber,
                DeltaE = dE,
                Pigments = pigs,
                Amounts = amts
            };
            _currentSearchCorrect.SearchCandidates.Add(searchCandidate);
        }

        public static void AddNoFormulaSearchCandidate(string colorCollection, string colorCollectionPartNumber, string colorName, string colorNumber, double dE)
        {
            if (_currentSearchCorrect == null) return;

            // Empty lists rather than null, so the candidate writer pads all four pigment slots
            // with blank names and 0.0 amounts.
            var searchCandidate = new SearchCandidate()
            {
                ColorCollectionName = colorCollection,
                ColorName = colorName,
                ColorNumber = colorNumber,
                DeltaE = dE,
                Pigments = new List<string>(),
                Amounts = new List<double>()
            };
            _currentSearchCorrect.SearchCandidates.Add(searchCandidate);
        }

        public static void AddCorrectionResult(string origFormulaColorName, double matchRating, double de1, double de2, double de3, IList<string> pigments, IList<double> amounts, IList<double> cfAmounts)
        {
            if (_currentSearchCorrect == null) return;

            // A successful correction is recorded with error code 0. Its values are written later,
            // one column each, beneath the correction results header.
            var correctionResult = new CorrectionResult()
            {
                MatchRating = matchRating,
                DeltaE1 = de1,
                DeltaE2 = de2,
                DeltaE3 = de3,
                CorrectionFactors = cfAmounts,
                Pigments = pigments,
                Amounts = amounts,
                ErrorCode = 0
            };

            //find matching search candidate
            var searchCandidate = GetSearchCandidateForName(origFormulaColorName);
            // When several candidates share the color name, the result goes to the first of them.
            // When none match, the result is dropped and only a warning line is written, and only
            // if the logger is on.
            if (searchCandidate != null)
            {
                searchCandidate.CorrectionResults.Add(correctionResult);
            }
            else
            {
                LogWarning(string.Format("There was not a matching Search Candidate for the Correction that has {0} as the original color name.", origFormulaColorName));
            }
        }

        private static SearchCandidate GetSearchCandidateForName(string searchCandidateName)
        {
            // Uses an ordinal, case-sensitive string comparison. The callers have already checked
            // that _currentSearchCorrect is not null.
            return _currentSearchCorrect.SearchCandidates.FirstOrDefault(searchCandidate => searchCandidate.ColorName.Equals(searchCandidateName));
        }

        public static void AddCorrectionError(string origFormulaColorName, int errorCode)
        {
            if (_currentSearchCorrect == null) return;

            // Only ErrorCode is set, so the numbers stay 0 and the lists stay null. That makes
            // this result's row end after the DeltaE 3 column.
            var correctionResult = new CorrectionResult()
            {
                ErrorCode = errorCode
            };
            //find matching search candidate
            var searchCandidate = GetSearchCandidateForName(origFormulaColorName);
            if (searchCandidate != null)
            {
                searchCandidate.CorrectionResults.Add(correctionResult);
            }
            else
            {
                LogWarning(string.Format("There was not a matching Search Candidate for the Correction that has {0} as the original color name.", origFormulaColorName));
            }
        }

        public static void WriteSearchCorrectResults()
        {
            try
            {
                // While the logger is off nothing is written, even if a record was collected, and
                // the record stays in memory.
                if (_isLoggerOn == false) return;

                if (_streamWriter != null)
                {
                    // write the search correct settings header and settings values
                    WriteSearchCorrectSettingsHeader();
                    WriteSearchCorrectSettingsValues();

                    // write the sample information header and values
                    WriteSampleInformationHeader();
                    WriteSampleInformationValues();

                    // write the search candidates header
                    WriteSearchCandidatesHeader();
                    // write the search candidates values
                    WriteSearchCandidatesValues();

                    // write the correction results header
                    WriteCorrectionResultsHeader();
                    // write the correction results values
                    WriteCorrectionResultsValues();

                    // Pushes buffered text to the file; the writer stays open for later warnings
                    // or another write.
                    _streamWriter.Flush();
                }
            }
            catch (Exception)
            {
                // do not let the logger throw exceptions
            }
        }

        private static void WriteSearchCorrectSettingsHeader()
        {
            // The first header cell names the section. Each value row starts with a Delimiter,
            // leaving that cell empty, so the values line up under their column headers.
            _streamWriter.Write("SearchCorrect Settings"); _streamWriter.Write(Delimiter);
            _streamWriter.Write("Search dE Cutoff"); _streamWriter.Write(Delimiter);
            _streamWriter.Write("Search Illuminant"); _streamWriter.Write(Delimiter);
            _streamWriter.Write("Search dE Type"); _streamWriter.Write(Delimiter);
            _streamWriter.Write("Search dE L Ratio"); _streamWriter.Write(Delimiter);
            _streamWriter.Write("Search dE C Ratio"); _streamWriter.Write(Delimiter);
            _streamWriter.Write("Search Geometry");
            _streamWriter.WriteLine();
        }

        private static void WriteSearchCorrectSettingsValues()
        {
            _streamWriter.Write(Delimiter);
            // Doubles are formatted with the writer's format provider, which by default follows
            // the current culture.
            _streamWriter.Write(_currentSearchCorrect.SearchDeltaECutOff); _streamWriter.Write(Delimiter);
            _streamWriter.Write(_currentSearchCorrect.SearchIlluminant); _streamWriter.Write(Delimiter);
            _streamWriter.Write(_currentSearchCorrect.SearchDeltaEType); _streamWriter.Write(Delimiter);
            _streamWriter.Write(_currentSearchCorrect.SearchDeltaElRatio); _streamWriter.Write(Delimiter);
            _streamWriter.Write(_currentSearchCorrect.SearchDeltaEcRatio); _streamWriter.Write(Delimiter);
            _streamWriter.Write(_currentSearchCorrect.SearchGeometry);
            _streamWriter.WriteLine();
        }

        private static void WriteSampleInformationHeader()
        {
            _streamWriter.Write("Sample Information"); _streamWriter.Write(Delimiter);
            _streamWriter.Write("Description"); _streamWriter.Write(Delimiter);
            _streamWriter.Write("Product Line"); _streamWriter.Write(Delimiter);
            _streamWriter.Write("Base"); _streamWriter.Write(Delimiter);
            _streamWriter.Write("Can Size"); _streamWriter.Write(Delimiter);
            _streamWriter.Write("Lab L"); _streamWriter.Write(Delimiter);
            _streamWriter.Write("Lab a"); _streamWriter.Write(Delimiter);
            _streamWriter.Write("Lab b");
            // Thirty-one wavelength columns starting at 400 nm in 10 nm steps: 400, 410 and so on
            // up to 700 nm (400 + 30 × 10).
            var wl = 400;
            for (int i = 0; i < 31; i++)
            {
                _streamWriter.Write(Delimiter);
                _streamWriter.Write($"{wl}nm");
                wl += 10;
            }
            _streamWriter.WriteLine();
        }

        private static void WriteSampleInformationValues()
        {
            _streamWriter.Write(Delimiter);
            _streamWriter.Write(_currentSearchCorrect.ColorDescription); _streamWriter.Write(Delimiter);
            _streamWriter.Write(_currentSearchCorrect.ProductLine); _streamWriter.Write(Delimiter);
            _streamWriter.Write(_currentSearchCorrect.Base); _streamWriter.Write(Delimiter);
            _streamWriter.Write(_currentSearchCorrect.CanSize); _streamWriter.Write(Delimiter);
            // These helpers supply the Lab L/a/b cells and the reflectance cells, which the header
            // expects as three and thirty-one columns respectively.
            _streamWriter.Write(_currentSearchCorrect.InputLab.ToTabDelimitedLab()); _streamWriter.Write(Delimiter);
            _streamWriter.Write(_currentSearchCorrect.InputRefls.ToTabDelimitedReflectances());
            _streamWriter.WriteLine();
        }

        private static void WriteSearchCandidatesHeader()
        {
            _streamWriter.Write("Search Candidates"); _streamWriter.Write(Delimiter);
            _streamWriter.Write("Collection Name"); _streamWriter.Write(Delimiter);
            _streamWriter.Write("Color Name"); _streamWriter.Write(Delimiter);
            _streamWriter.Write("Color Number"); _streamWriter.Write(Delimiter);
            // This column receives each candidate's DeltaE value.
            _streamWriter.Write("Curve Fit Index"); _streamWriter.Write(Delimiter);
            _streamWriter.Write("Pigment 1"); _streamWriter.Write(Delimiter);
            _streamWriter.Write("Amount 1"); _streamWriter.Write(Delimiter);
            _streamWriter.Write("Pigment 2"); _streamWriter.Write(Delimiter);
            _streamWriter.Write("Amount 2"); _streamWriter.Write(Delimiter);
            _streamWriter.Write("Pigment 3"); _streamWriter.Write(Delimiter);
            _streamWriter.Write("Amount 3"); _streamWriter.Write(Delimiter);
            _streamWriter.Write("Pigment 4"); _streamWriter.Write(Delimiter);
            _streamWriter.Write("Amount 4");
            _streamWriter.WriteLine();
        }

        private static void WriteSearchCandidatesValues()
        {
            foreach (var sc in _currentSearchCorrect.SearchCandidates)
            {
                _streamWriter.Write(Delimiter);
                _streamWriter.Write(sc.ColorCollectionName); _streamWriter.Write(Delimiter);
                _streamWriter.Write(sc.ColorName); _streamWriter.Write(Delimiter);
                _streamWriter.Write(sc.ColorNumber); _streamWriter.Write(Delimiter);
                _streamWriter.Write(sc.DeltaE);
                // Every row has exactly four pigment/amount pairs. For example, two pigments give
                // two real pairs followed by two blank pairs with 0.0 amounts. Pigments beyond the
                // fourth are not written.
                for (int i = 0; i < 4; i++)
                {
                    if (sc.Pigments.Count > i)
                    {
                        _streamWriter.Write(Delimiter); _streamWriter.Write(sc.Pigments[i]);
                        _streamWriter.Write(Delimiter); _streamWriter.Write(sc.Amounts[i]);
                    }
                    else
                    {
                        _streamWriter.Write(Delimiter); _streamWriter.Write("");
                        _streamWriter.Write(Delimiter); _streamWriter.Write(0.0);
                    }
                }
                _streamWriter.WriteLine();

            }
        }

        private static void WriteCorrectionResultsHeader()
        {
            _streamWriter.Write("Correction Result"); _streamWriter.Write(Delimiter);
            _streamWriter.Write("Search Candidate Name"); _streamWriter.Write(Delimiter);
            _streamWriter.Write("Error Code"); _streamWriter.Write(Delimiter);
            _streamWriter.Write("MatchRating"); _streamWriter.Write(Delimiter);
            _streamWriter.Write("DeltaE 1"); _streamWriter.Write(Delimiter);
            _streamWriter.Write("DeltaE 2"); _streamWriter.Write(Delimiter);
            _streamWriter.Write("DeltaE 3"); _streamWriter.Write(Delimiter);
            _streamWriter.Write("Pigment 1"); _streamWriter.Write(Delimiter);
            _streamWriter.Write("Amount 1"); _streamWriter.Write(Delimiter);
            _streamWriter.Write("Corr Factor 1"); _streamWriter.Write(Delimiter);
            _streamWriter.Write("Pigment 2"); _streamWriter.Write(Delimiter);
            _streamWriter.Write("Amount 2"); _streamWriter.Write(Delimiter);
            _streamWriter.Write("Corr Factor 2"); _streamWriter.Write(Delimiter);
            _streamWriter.Write("Pigment 3"); _streamWriter.Write(Delimiter);
            _streamWriter.Write("Amount 3"); _streamWriter.Write(Delimiter);
            _streamWriter.Write("Corr Factor 3"); _streamWriter.Write(Delimiter);
            _streamWriter.Write("Pigment 4"); _streamWriter.Write(Delimiter);
            _streamWriter.Write("Amount 4"); _streamWriter.Write(Delimiter);
            _streamWriter.Write("Corr Factor 4");
            _streamWriter.WriteLine();
        }

        private static void WriteCorrectionResultsValues()
        {
            // Rows are grouped by candidate in the order candidates were added, then by result in
            // the order results were attached.
            foreach (var sc in _currentSearchCorrect.SearchCandidates)
            {
                foreach (var cr in sc.CorrectionResults)
                {
                    // The leading empty cell sits under the Correction Result section label.
                    _streamWriter.Write("");
                    _streamWriter.Write(Delimiter);
                    _streamWriter.Write(sc.ColorName);
                    _streamWriter.Write(Delimiter);
                    _streamWriter.Write(cr.ErrorCode);
                    _streamWriter.Write(Delimiter);
                    _streamWriter.Write(cr.MatchRating);
                    _streamWriter.Write(Delimiter);
                    _streamWriter.Write(cr.DeltaE1);
                    _streamWriter.Write(Delimiter);
                    _streamWriter.Write(cr.DeltaE2);
                    _streamWriter.Write(Delimiter);
                    _streamWriter.Write(cr.DeltaE3);
                    // Error-only results have null Pigments, so their rows stop after DeltaE 3
                    // with no padding. Other results get four pigment/amount/factor triples,
                    // reading Amounts and CorrectionFactors at the same index as Pigments.
                    if (cr.Pigments != null)
                    {
                        for (int i = 0; i < 4; i++)
                        {
                            if (cr.Pigments.Count > i)
                            {
                                _streamWriter.Write(Delimiter);
                                _streamWriter.Write(cr.Pigments[i]);
                                _streamWriter.Write(Delimiter);
                                _streamWriter.Write(cr.Amounts[i]);
                                _streamWriter.Write(Delimiter);
                                _streamWriter.Write(cr.CorrectionFactors[i]);
                            }
                            else
                            {
                                _streamWriter.Write(Delimiter);
                                _streamWriter.Write("");
                                _streamWriter.Write(Delimiter);
                                _streamWriter.Write(0.0);
                                _streamWriter.Write(Delimiter);
                                _streamWriter.Write(0.0);
                            }
                        }
                    }
                    _streamWriter.WriteLine();
                }
            }

        }

        public static void TurnOffLogger()
        {
            try
            {
                // Closes the file but keeps the in-memory record, so later Add calls still update
                // it. LogWarning, LogException and WriteSearchCorrectResults do nothing until the
                // logger is turned on again.
                _isLoggerOn = false;
                CloseStreamWriter();
            }
            catch (Exception)
            {
                // do not let the logger throw exceptions
            }
        }

        public static void ResetLogger()
        {
            try
            {
                // Reopens the current file name, and the StreamWriter(path) constructor overwrites
                // an existing file, so earlier content in that file is lost. While the logger is
                // off this only closes the writer.
                InitStreamWriter();
            }
            catch (Exception)
            {
                // do not let the logger throw exceptions
            }
        }

        public static void LogEvent(string strMessage)
        {
        }

        public static void LogWarning(string strMessage)
        {
            try
            {
                if (_isLoggerOn == false) return;

                // Warnings are written at the moment they occur. Those raised from
                // AddCorrectionResult therefore appear above the sections that
                // WriteSearchCorrectResults writes later. Warnings are not flushed on their own.
                string warningMessage = GetDateTimeStamp() + "~~WARNING~~:  " + strMessage;

                if (_streamWriter != null)
                {
                    _streamWriter.WriteLine(warningMessage);
                }
            }
            catch (Exception)
            {
                // do not let the logger throw exceptions
            }
        }

        public static void LogException(string strMessage, Exception e)
        {
            try
            {
                if (_isLoggerOn == false) return;

                // Here the stamp follows the EXCEPTION marker, whereas a warning line starts with
                // its stamp. The added newline plus WriteLine leaves a blank line before the
                // exception text.
                string exceptionMessage = "~~EXCEPTION~~:  " + GetDateTimeStamp() + strMessage + "\n";

                if (_streamWriter != null)
                {
                    _streamWriter.WriteLine(exceptionMessage);
                    // WriteLine(object) writes e.ToString(), which includes the exception type,
                    // message and stack trace.
                    _streamWriter.WriteLine(e);

                    // make sure the logger flushes the message immediately
                    FlushLogger();
                }
            }
            catch (Exception)
            {
                // do not let the logger throw exceptions
            }
        }

        public static void LogException(string errorMessage)
        {
            try
            {
                if (_isLoggerOn == false) return;

                string exceptionMessage = "~~EXCEPTION~~:  " + GetDateTimeStamp() + errorMessage + "\n";

                if (_streamWriter != null)
                {
                    // Unlike warnings, exception lines are flushed at once, so they reach the file
                    // without waiting for WriteSearchCorrectResults.
                    _streamWriter.WriteLine(exceptionMessage);

                    // make sure the logger flushes the message immediately
                    FlushLogger();
                }
            }
            catch (Exception)
            {
                // do not let the logger throw exceptions
            }
        }

        public static void LogException(Exception e)
        {
            try
            {
                // The message is passed as the text, so it appears twice: once on the marker line
                // and again inside e.ToString().
                LogException(e.Message, e);
            }
            catch (Exception)
            {
                // do not let the logger throw exceptions
            }
        }

        public static void FlushLogger()
        {
            try
            {
                if (_streamWriter != null)
                {
                    _streamWriter.Flush();
                }
            }
            catch (Exception)
            {
                // do not let the logger throw exceptions
            }
        }

        private static void InitStreamWriter()
        {
            // Any existing writer is closed first, releasing its file before another file is
            // opened.
            CloseStreamWriter();

            // A new file opens only while logging is on; when it is off this call just closes the
            // current file.
            if (_isLoggerOn == true)
            {
                _streamWriter = new StreamWriter(GetCurrentFileName());
            }
        }

        private static void CloseStreamWriter()
        {
            if (_streamWriter != null)
            {
                // Close leaves the field pointing at the closed writer; only InitStreamWriter
                // assigns a new one.
                _streamWriter.Close();
            }
        }

        private static string GetDateTimeStamp()
        {
            // DateTime.Now in the current culture's default format, followed by a colon and two
            // spaces.
            return DateTime.Now + ":  ";
        }

        private static string GetCurrentFileName()
        {
            // With the empty directory set by the static constructor, Path.Combine returns just
            // the bare file name, which resolves against the working directory.
            return Path.Combine(_loggerDirectory, _loggerFileName);
        }

        /// <summary>
        /// The in-memory record of one run, filled by the Add and Set methods and read only by the
        /// writer methods.
        /// </summary>
        private class SearchCorrectInstance
        {
            public double SearchDeltaECutOff { get; set; }
            public EIllumObs SearchIlluminant { get; set; }
            public EDeltaEType SearchDeltaEType { get; set; }
            public EGeometry SearchGeometry { get; set; }
            public double SearchDeltaElRatio { get; set; }
            public double SearchDeltaEcRatio { get; set; }
            public string ColorDescription { get; set; }
            public double[] InputRefls { get; set; }
            public string ProductLine { get; set; }
            public string Base { get; set; }
            public double CanSize { get; set; }
            public IList<SearchCandidate> SearchCandidates { get; set; }
            public Lab InputLab { get; set; }
        }

        private class SearchCandidate
        {

            public string ColorCollectionName { get; set; }
            public string ColorName { get; set; }
            public string ColorNumber { get; set; }
            public double DeltaE { get; set; }
            public IList<string> Pigments { get; set; }
            public IList<double> Amounts { get; set; }
            /// <summary>
            /// Created together with each candidate and given a private setter, so results can be
            /// added to the list but the list itself cannot be replaced.
            /// </summary>
            public IList<CorrectionResult> CorrectionResults { get; private set; } = new List<CorrectionResult>();
        }

        /// <summary>
        /// Results built by AddCorrectionResult fill every field; those built by AddCorrectionError
        /// set only ErrorCode.
        /// </summary>
        private class CorrectionResult
        {
            public double MatchRating { get; set; }
            public double DeltaE1 { get; set; }
            public double DeltaE2 { get; set; }
            public double DeltaE3 { get; set; }
            public IList<string> Pigments { get; set; }
            public IList<double> Amounts { get; set; }
            public IList<double> CorrectionFactors { get; set; }
            public int ErrorCode { get; set; }
        }
    }
}
