/*
 * Appends one CSV record describing a formula color item to a formulation.log file under the
 * machine-wide application data folder, writing the header row first when the file is empty. The
 * constructor stores the item, and LogFormulation reads every field from it at call time: its
 * collection type, Lab values converted from its LCh, a Pass/Warning/Fail status from DeltaE, can
 * and base details, and a variable-length list of pigment amounts. Volumes are scaled by one
 * conversion constant before being written.
 */
using System;
using System.IO;

namespace EvreRo.Formulation
{
    public class FormulaBookFormulation : IFormulaBookFormulation
    {
        
        /// <summary>
        /// Read on each LogFormulation call, so a record reflects the item's state when logging
        /// runs, not when this object was built.
        /// </summary>
        private readonly SoldaTix.IFormulaColorItem _formulaColorItem;

        /// <summary>
        /// Public delegate field, so callers can replace the factory; by default it creates the COM
        /// class registered under this CLSID and casts it.
        /// </summary>
        public CreateFormulationDelegate CreateFormulation = () => (FORMULATIONLib.MR_Formulation)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("DD3C3A4D-ED52-11D4-8787-00C04F394BAD")));

        public FormulaBookFormulation(SoldaTix.IFormulaColorItem formulaColorItem)
        {
            _formulaColorItem = formulaColorItem;
        }

        /// <summary>
        /// Builds the whole record as one string and writes it with a single Write, so a record is
        /// never split across two writes.
        /// </summary>
        public void LogFormulation()
        {
            FileStream fileStream = null;
            try
            {
                byte[] data;
                string stringToWrite = "";
                string empty = "";
                // OpenWrite creates the file if needed and opens it at position 0 without
                // truncating, so the position must be set before writing.
                fileStream = File.OpenWrite(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\X-Rite\ColorDesigner\Persist\formulation.log");
                // An empty file gets the header first; the bracketed pair in it stands for the
                // repeating pigment columns.
                if (fileStream.Length == 0)
                {
                    stringToWrite = "\"Store\",\"TransactionID\",\"Date\",\"Time\",\"Type\",\"InstrumentSerialNo\",\"DBName\",\"FDName\",\"Option1\",\"Option2\",\"Option3\",\"ColorID\",\"JobID\",\"Notes\",\"ColorName\",\"ColorNumber\",\"Illuminant\",\"L\",\"a\",\"b\",\"DE\",\"MatchStatus\",\"CanSize\",\"VolumeInLiters\",\"Base\",\"AlternateBaseName\",\"Barcode\",\"FormulaCost\",\"FormulaVolumeInLiters\",[\"PigmentId\",\"AmountInLiters\"],\"EOR\"\n";
                    data = System.Text.Encoding.ASCII.GetBytes(stringToWrite);
                    fileStream.Write(data, 0, data.Length);
                }
                else
                {
                    // Seeks to the end so the new record is appended instead of overwriting
                    // existing bytes from the start.
                    fileStream.Position = fileStream.Length;
                }
                // The Store column is always written as an empty quoted field.
                stringToWrite = string.Format("\"{0}\",", "");
                // Seconds since 1970-01-01, taken from local time; the long cast truncates, so
                // 90.7 seconds becomes 90.
                TimeSpan ts = (DateTime.Now - new DateTime(1970, 1, 1));
                stringToWrite += string.Format("\"{0}\",", (long)ts.TotalSeconds);
                DateTime mydate = DateTime.Now;
                stringToWrite += string.Format("\"{0}\",", mydate.ToShortDateString());
                // Zero-padded 24-hour time, for example 9:05:03 becomes "09:05:03".
                stringToWrite += string.Format("\"{0:00}:{1:00}:{2:00}\",", mydate.Hour, mydate.Minute, mydate.Second);
                string type = "Unknown";                
                // Standard splits on the name "Correction", Formula splits on an empty Number, and
                // any other database type leaves "Unknown".
                switch (_formulaColorItem.ColorCollectionItem.ColorCollectionDatabaseType)
                {
                    case SoldaTix.EDatabaseType.Standard:
                        if (_formulaColorItem.ColorCollectionItem.Name == "Correction")
                        {
                            type = "Correction";                            
                        }
                        else
                        {
                            type = "ColorMatch";                            
                        }
                        break;
                    case SoldaTix.EDatabaseType.Fandeck:
                        type = "Fandeck";                        
                        break;
                    case SoldaTix.EDatabaseType.Formula:
                        if (_formulaColorItem.ColorCollectionItem.Number == "")
                        {
                            type = "ManualEntry";                            
                        }
                        else
                        {
                            type = "FormulaBook";                            
                        }
                        break;
                }
                // The suffix applies to any type, giving for example "FormulaBook-Adjusted".
                if (_formulaColorItem.GeneratedFormulaType == SoldaTix.EGeneratedFormulaType.Edited)
                {
                    type += "-Adjusted";
                }
                stringToWrite += string.Format("\"{0}\",", type);
                stringToWrite += string.Format("\"{0}\",", empty);
                stringToWrite += string.Format("\"{0}\",", _formulaColorItem.ColorCollectionItem.PaintDatabase);
                stringToWrite += string.Format("\"{0}\",", _formulaColorItem.ColorCollectionItem.ColorCollection);
                stringToWrite += string.Format("\"{0}\",", _formulaColorItem.Option2Value);
                stringToWrite += string.Format("\"{0}\",", _formulaColorItem.Option1Value);
                stringToWrite += string.Format("\"{0}\",", _formulaColorItem.Option3Value);
                stringToWrite += string.Format("\"{0}\",", empty);
                stringToWrite += string.Format("\"{0}\",", empty);
                stringToWrite += string.Format("\"{0}\",", empty);
                stringToWrite += string.Format("\"{0}\",", _formulaColorItem.ColorCollectionItem.Name);
                stringToWrite += string.Format("\"{0}\",", _formulaColorItem.ColorCollectionItem.Number);
                // With LCh present, six fields are written (Illuminant, L, a, b, DE, MatchStatus),
                // matching the six empty fields in the else branch.
                if (_formulaColorItem.ColorCollectionItem.LCh != null)
                {
                    ColorLibWrapper.ColorLib colorLib = new ColorLibWrapper.ColorLib();
                    ColorLibWrapper.ColorSpace.LCh lCh = _formulaColorItem.ColorCollectionItem.LCh;
                    ColorLibWrapper.ColorSpace.Lab lab = colorLib.CIELChtoCIELab(lCh);
                    stringToWrite += string.Format("\"{0}\",", _formulaColorItem.FormulaFormulationInfo.Illuminant);
                    stringToWrite += string.Format("\"{0}\",", lab.L);
                    stringToWrite += string.Format("\"{0}\",", lab.A);
                    stringToWrite += string.Format("\"{0}\",", lab.B);
                    stringToWrite += string.Format("\"{0}\",", _formulaColorItem.DeltaE);
                    // Both bounds are inclusive: 1.0 gives Pass, 3.2 gives Warning and 5.01 gives
                    // Fail.
                    if (_formulaColorItem.DeltaE <= 1)
                    {
                        stringToWrite += string.Format("\"{0}\",", "Pass");
                    }
                    else if (_formulaColorItem.DeltaE <= 5)
                    {
                        stringToWrite += string.Format("\"{0}\",", "Warning");
                    }
                    else
                    {
                        stringToWrite += string.Format("\"{0}\",", "Fail");
                    }


                }
                else
                {
                    // Six empty fields keep the later columns aligned with the header when there
                    // is no LCh.
                    stringToWrite += string.Format("\"{0}\",", empty);
                    stringToWrite += string.Format("\"{0}\",", empty);
                    stringToWrite += string.Format("\"{0}\",", empty);
                    stringToWrite += string.Format("\"{0}\",", empty);
                    stringToWrite += string.Format("\"{0}\",", empty);
                    stringToWrite += string.Format("\"{0}\",", empty);
                }
                // Multiplying by this constant turns fluid ounces into liters, so a CanVolume of
                // 128 is written as about 3.785.
                const double fluidOunceConversion = 0.0295735296;
                stringToWrite += string.Format("\"{0}\",", _formulaColorItem.CanSize);
                stringToWrite += string.Format("\"{0}\",", _formulaColorItem.CanVolume * fluidOunceConversion);
                stringToWrite += string.Format("\"{0}\",", _formulaColorItem.BaseDisplayName);
                stringToWrite += string.Format("\"{0}\",", _formulaColorItem.BaseDisplayName);
                stringToWrite += string.Format("\"{0}\",", _formulaColorItem.BaseBarcode);
                stringToWrite += string.Format("\"{0}\",", empty);
                stringToWrite += string.Format("\"{0}\",", _formulaColorItem.CanVolume * fluidOunceConversion);
                // Each pigment adds a name and amount pair, so records differ in column count and
                // only the trailing EOR marks their end.
                foreach (SoldaTix.IPigmentQuantity PigmentQuantityObject in _formulaColorItem.PigmentQuantityList)
                {
                    stringToWrite += string.Format("\"{0}\",", PigmentQuantityObject.PigmentName);
                    stringToWrite += string.Format("\"{0}\",", (PigmentQuantityObject.Amount * fluidOunceConversion));
                }
                stringToWrite += "\"EOR\"\n";
                // ASCII encoding turns any non-ASCII character in names or values into '?'.
                data = System.Text.Encoding.ASCII.GetBytes(stringToWrite);
                fileStream.Write(data, 0, data.Length);
                fileStream.Flush();
                fileStream.Close();
            }
            catch (Exception)
            {
                // Any exception ends here and is not rethrown, so a logging failure never reaches
                // the caller; the stream is closed only if it was opened.
                if (fileStream != null)
                {
                    fileStream.Flush();
                    fileStream.Close();
                }
            }
        }


    }
}
