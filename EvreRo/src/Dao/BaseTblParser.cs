/*
 * Reads a Windows-1252 text table of bracketed headers, each naming a colorant file, followed by
 * BASE= lines. On each BASE= line the first comma token is a base name and later tokens are
 * per-can-size alternate names. The constructor parses the whole file once into
 * AlternateBaseNames, keyed by colorant file, can size and base name. The static LoadNA methods
 * rescan the table in a folder for one colorant file and read a single can-size column.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using log4net;
using SoldaTix.CanSizes;
using SoldaTix.Utility;

namespace EvreRo.Dao
{
    public class BaseTblParser
    {
        /// <summary>
        /// Compared after ToLower, so "N/A" also counts as not applicable.
        /// </summary>
        private const string NotApplicable = "n/a";
        private static readonly ILog Log = LogManager.GetLogger(typeof (BaseTblParser));
        public Dictionary<BaseAltNameKey, string> AlternateBaseNames { get; private set; }

        public BaseTblParser(string filePath, IList<ICanSize> canSizes)
        {
            AlternateBaseNames = LoadBaseNames(filePath, canSizes);
        }

        private static Dictionary<BaseAltNameKey, string> LoadBaseNames(string filePath, IList<ICanSize> canSizes)
        {
            var loadedBases = new Dictionary<BaseAltNameKey, string>();

            // A missing file yields an empty dictionary rather than an error.
            if (File.Exists(filePath))
            {
                // The true argument lets a byte order mark in the file override the Windows-1252
                // encoding.
                using (var sr = new StreamReader(filePath, Encoding.GetEncoding("Windows-1252"), true))
                {
                    // BASE lines that appear before any header are filed under an empty colorant
                    // file name.
                    var colorantFile = "";
                    var line = sr.ReadLine();
                    while (line != null)
                    {
                        if (line.StartsWith("[") && line.EndsWith("]"))
                        {
                            colorantFile = line.Substring(1, line.Length - 2);
                        }
                        else if (line.StartsWith("BASE="))
                        {
                            // Example: "BASE=A,B1,n/a,B3" gives tokens A, B1, n/a, B3, so base A
                            // maps to B1 for canSizes[0] and B3 for canSizes[2]; n/a is skipped.
                            var tokens = line.Substring(5, line.Length - 5).Split(',');
                            var baseName = tokens[0];
                            for (var canSelectionIndex = 1; canSelectionIndex < tokens.Length; canSelectionIndex++)
                            {
                                var altBaseName = tokens[canSelectionIndex];
                                if (IsValidBaseName(altBaseName))
                                {
                                    try
                                    {
                                        // Token i uses canSizes[i - 1]. A line with more tokens
                                        // than there are can sizes throws, depending on the list
                                        // type, one of the two exceptions caught below; each such
                                        // token is logged and skipped.
                                        var key = new BaseAltNameKey(colorantFile, canSizes[canSelectionIndex - 1],
                                            baseName);
                                        // If a key repeats, the first definition in the file is
                                        // kept.
                                        if (!loadedBases.ContainsKey(key))
                                        {
                                            loadedBases.Add(key, altBaseName);
                                        }
                                    }
                                    catch (System.IndexOutOfRangeException exc)
                                    {
                                        Log.Warn("Expected can size not found, not adding definition ", exc);
                                    }
                                    catch (System.ArgumentOutOfRangeException exc)
                                    {
                                        Log.Warn("Expected can size not found, not adding definition ", exc);
                                    }
                                }
                            }
                        }
                        line = sr.ReadLine();
                    }
                }
            }

            return loadedBases;
        }

        /// <summary>
        /// Returns 1-based positions of BASE lines in the section whose column reads n/a. Example:
        /// column values B, n/a, N/A give [2, 3].
        /// </summary>
        public static List<int> LoadNABaseNumbers(string filePath, string colorantFile, int canSelectionIndex)
        {
            var bases = LoadNABaseNames(filePath, colorantFile, canSelectionIndex);
            var result = new List<int>();
            for (var i = 0; i < bases.Count; i++)
            {
                if (bases[i].ToLower() == NotApplicable) result.Add(i + 1);
            }
            return result;
        }

        /// <summary>
        /// Gives the token at canSelectionIndex + 1 from each BASE line of the colorant file's
        /// section, stopping at the next header.
        /// </summary>
        public static List<string> LoadNABaseNames(string filePath, string colorantFile, int canSelectionIndex)
        {
            var result = new List<string>();
            // Here filePath is a folder, unlike the constructor, which takes the full file path.
            var fileDat = Path.Combine(filePath, BaseTblFactory.BaseTblFileName);
            if (File.Exists(fileDat))
            {
                using (var sr = new StreamReader(fileDat, Encoding.GetEncoding("Windows-1252"), true))
                {
                    // Skips lines up to and including the matching header; if no header matches,
                    // the reader ends at end of file and the next ReadLine returns null, so the
                    // result is empty.
                    var line = sr.ReadLine();
                    while (line != null)
                    {
                        if (line.StartsWith("[") && line.EndsWith("]"))
                        {
                            var colorantFileLine = line.Substring(1, line.Length - 2);
                            if (colorantFileLine == colorantFile) break;
                        }
                        line = sr.ReadLine();
                    }

                    line = sr.ReadLine();
                    while (line != null)
                    {
                        if (!string.IsNullOrEmpty(line))
                        {
                            if (line.StartsWith("[") && line.EndsWith("]")) break;
                            // Only "BASE=" lines are entries; other lines, such as a comment
                            // after the header, are passed over. A BASE line with too few tokens
                            // throws.
                            if (line.StartsWith("BASE="))
                            {
                                var tokens = line.Substring(5, line.Length - 5).Split(',');
                                // canSelectionIndex is the 0-based column among the alternate
                                // names; +1 skips the base name token.
                                var baseName = tokens[canSelectionIndex + 1];
                                result.Add(baseName);
                            }
                        }
                        line = sr.ReadLine();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Rejects null, empty and any casing of "n/a".
        /// </summary>
        private static bool IsValidBaseName(string altBaseName)
        {
            return (!string.IsNullOrEmpty(altBaseName) && !altBaseName.ToLower().Equals(NotApplicable));
        }
    }
}
