/*
 * Reads formdata.dat from a database directory as fixed-size binary records. From them it builds
 * the distinct list of menu and base selections, one for each product line and base pair. The
 * product line in each record is split into up to three options by FormulaBookProductLineParser.
 * Each base name is given an index in the order it is first seen.
 */
namespace RaimaNet.Dao
{
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using SoldaTix;
    using SoldaTix.Paint;

    public class MenuBaseSelectionsFactory
    {
        private const string FormNameDatFile = "formdata.dat";
        /// <summary>
        /// The whole file header is skipped unread.
        /// </summary>
        private const int HeaderSize = 8192;
        /// <summary>
        /// A page holds a 22-byte header, 27 records of 296 bytes and a 178-byte footer: 22 + 7992
        /// + 178 = 8192, the same size as the file header.
        /// </summary>
        private const int RecordsPerPage = 27;
        private const int PageHeader = 22;
        private const int PageFooter = 178;
        private const int RecordSize = 296;
        /// <summary>
        /// Byte offset within a record where the NUL-terminated base name starts; the product line
        /// starts at offset 0.
        /// </summary>
        private const int BaseOffset = 125;

        /// <summary>
        /// A missing file makes the FileStream constructor throw, and the exception reaches the
        /// caller. The method is virtual so that it can be overridden.
        /// </summary>
        public virtual List<MenuBaseSelections> LoadFormulaBookMenuSelections(IDatabase database)
        {
            List<MenuBaseSelections> menuBaseSelections = new List<MenuBaseSelections>();

            List<string> baseNames = new List<string>();

            using (FileStream fs = new FileStream(database.Path + "\\" + FormNameDatFile, FileMode.Open, FileAccess.Read))
            using (BinaryReader br = new BinaryReader(fs))
            {
                // Get file size in bytes
                int fileSize = (int)fs.Length;

                // Read file format header, page header; record counter      
                int bytesRead = ReadFileHeader(br);
                bytesRead += ReadPageHeader(br);
                int rcdCounter = 0;

                // bytesRead totals the bytes skipped and read rather than using fs.Position. The
                // loop stops once fewer bytes than a page header remain.
                while (bytesRead < (fileSize - PageHeader))
                {
                    // After 27 records, the current page's footer and the next page's header are
                    // skipped before the next record is read.
                    if (rcdCounter >= RecordsPerPage)
                    {
                        bytesRead += ReadPageFooter(br);
                        bytesRead += ReadPageHeader(br);
                        rcdCounter = 0;

                        if (bytesRead >= fileSize)
                        {
                            break;
                        }
                    }

                    byte[] byteArray = br.ReadBytes(RecordSize);
                    // Bytes are decoded with Encoding.Default, whose code page depends on the
                    // platform.
                    string productLineWithBase = Encoding.Default.GetString(byteArray);
                    // Takes the text up to the first NUL. If the record has no NUL, IndexOf
                    // returns -1 and Substring throws ArgumentOutOfRangeException.
                    string productLine = productLineWithBase.Substring(0, productLineWithBase.IndexOf('\0'));

                    if (productLine.Length == 0)
                    {
                        // Abort - Data from here to end of file is not parseable
                        break;
                    }

                    string bytesOfBaseName = productLineWithBase.Substring(BaseOffset);
                    string baseName = bytesOfBaseName.Substring(0, bytesOfBaseName.IndexOf('\0'));

                    if (!baseNames.Contains(baseName))
                    {
                        baseNames.Add(baseName);
                    }

                    // The index is the base name's first-seen position: for bases White, Deep,
                    // White it is 0, 1, 0.
                    Base baseOption = new Base(baseName, baseName, baseNames.IndexOf(baseName));

                    MenuBaseSelections menuBaseSelection = CreateSelection(productLine, baseOption);

                    // Duplicate pairs are dropped using MenuBaseSelections' own equality, so the
                    // list keeps the first-seen order.
                    if (!menuBaseSelections.Contains(menuBaseSelection))
                    {
                        menuBaseSelections.Add(menuBaseSelection);
                    }

                    rcdCounter++;
                    bytesRead += RecordSize;
                }
            }

            return menuBaseSelections;
        }

        private static MenuBaseSelections CreateSelection(string productLine, Base baseOption)
        {
            return new MenuBaseSelections(FormulaBookProductLineParser.GetOption1(productLine), FormulaBookProductLineParser.GetOption2(productLine), FormulaBookProductLineParser.GetOption3(productLine), baseOption);
        }

        /// <summary>
        /// These skip helpers read and discard a fixed number of bytes and return that count, so
        /// the caller can add it to bytesRead.
        /// </summary>
        private static int ReadFileHeader(BinaryReader br)
        {
            br.ReadBytes(HeaderSize);
            return HeaderSize;
        }

        private static int ReadPageHeader(BinaryReader br)
        {
            br.ReadBytes(PageHeader);
            return PageHeader;
        }

        private static int ReadPageFooter(BinaryReader br)
        {
            br.ReadBytes(PageFooter);
            return PageFooter;
        }
    }
}
