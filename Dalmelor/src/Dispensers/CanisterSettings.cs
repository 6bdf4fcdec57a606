/*
 * Maps the Colorant entries of the cached ItalTinto.xml file to CanisterSettingsItem objects, and
 * writes edited items back to that file. Reading creates the file from a template copy if it is
 * missing. It turns each Colorant element into an item and converts its four volume levels from
 * ounces into the dispenser's configured unit. The update methods parse the file and find the
 * Colorant elements whose TankID letter matches the item's canister number. They overwrite those
 * child values, with volumes converted back to ounces, and save the whole document. Every call
 * rereads the file, so no parsed XML is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Dalmelor.Properties;
using SoldaTix.Utility;
using EvreRo;

namespace Dalmelor.Dispensers
{
    public class CanisterSettings : ICanisterSettings
    {
        private static readonly log4net.ILog Log =
            log4net.LogManager.GetLogger(typeof (CanisterSettings));

        private readonly string _italTintoXmlFilename;
        private readonly ISettingsWrapper _settingsWrapper;

        public CanisterSettings(ISettingsWrapper settingsWrapper)
        {
            // The install directory is joined straight to "Cache\", with no separator added, so it
            // must already end with one.
            _italTintoXmlFilename = string.Format("{0}Cache\\ItalTinto.xml", WombatConfig.GetInstallDirectory());
            _settingsWrapper = settingsWrapper;
        }

        public List<CanisterSettingsItem> GetSettingsForDispenser(int currentDispenserIndex)
        {
            var canisterList = new List<CanisterSettingsItem>();

            // Only this method creates the file from the template; the update methods read the
            // path directly, so File.ReadAllText throws there if no read has happened first.
            if (!File.Exists(_italTintoXmlFilename))
            {
                File.Copy(string.Format("{0}Cache\\ItalTinto_template.xml", WombatConfig.GetInstallDirectory()), _italTintoXmlFilename);
            }

            var doc = XDocument.Parse(File.ReadAllText(_italTintoXmlFilename));
            var itaLtintoXml = doc.Root;
            IEnumerable<XElement> colorants = itaLtintoXml.Elements("Colorant");

            canisterList.AddRange(from colorantElement in colorants
                let colorantId = XElementUtils.GetChildValue(colorantElement, "ColorantID")
                let rgb = XElementUtils.GetChildValue(colorantElement, "RGB")
                let tankId = XElementUtils.GetChildValue(colorantElement, "TankID")
                let drop = StringUtils.ToInt(XElementUtils.GetChildValue(colorantElement, "DP"))
                let ounce = StringUtils.ToInt(XElementUtils.GetChildValue(colorantElement, "OZ"))
                let colorantLevel = StringUtils.ToFloat(XElementUtils.GetChildValue(colorantElement, "ColorantLevel"))
                let canisterVolume = StringUtils.ToFloat(XElementUtils.GetChildValue(colorantElement, "CanisterVolume"))
                let warningLevel = StringUtils.ToFloat(XElementUtils.GetChildValue(colorantElement, "WarningLevel"))
                let emptyLevel = StringUtils.ToFloat(XElementUtils.GetChildValue(colorantElement, "EmptyLevel"))
                let colorantSetName = XElementUtils.GetChildValue(colorantElement, "ColorantSetName")
                let databasePartNumber = XElementUtils.GetChildValue(colorantElement, "DatabasePartNumber")
                let databseVersionNumber = XElementUtils.GetChildValue(colorantElement, "DatabaseVersionNumber")
                select new CanisterSettingsItem
                {
                    // CanisterNum comes from the first character of TankID minus 64: "A" (65)
                    // gives 1 and "C" gives 3. An empty TankID throws here.
                    PigmentID = colorantId,
                    ARGB = rgb,
                    CanisterNum = (short)(tankId[0] - 64),
                    DropSize = (short)drop,
                    Ounce = (short)ounce,
                    CurrentVolume = ConvertOuncesToQ(colorantLevel, currentDispenserIndex),
                    CanVolume = ConvertOuncesToQ(canisterVolume, currentDispenserIndex),
                    WarningLevel = ConvertOuncesToQ(warningLevel, currentDispenserIndex),
                    EmptyLevel = ConvertOuncesToQ(emptyLevel, currentDispenserIndex),
                    ColorantSetName = colorantSetName,
                    DatabasePartNumber = databasePartNumber,
                    DatabaseVersionNumber = databseVersionNumber,
                });
            return canisterList;
        }

        /// <summary>
        /// The per-dispenser unit setting picks the branch. For Strings.Quart, ounces are divided
        /// by 32, so 64 gives 2.00. Otherwise they are scaled by the factor, so 64 gives 1.8927,
        /// rounded to 1.89. Both results are rounded to two decimals.
        /// </summary>
        private float ConvertOuncesToQ(float colorantLevel, int dispenserNum)
        {
            if (_settingsWrapper.IsCanisterUnitLiters[dispenserNum].Equals(Strings.Quart))
                return (float)Math.Round(colorantLevel / 32, 2);
            else
                return (float)Math.Round(colorantLevel * .02957353f, 2);
        }

        /// <summary>
        /// Inverse of ConvertOuncesToQ, using the same branch test but without rounding. In the
        /// non-quart branch, 1.89 becomes about 63.91, so the written value keeps float precision.
        /// </summary>
        private float ConvertQToOunces(float colorantLevel, int dispenserNum)
        {
            if (_settingsWrapper.IsCanisterUnitLiters[dispenserNum].Equals(Strings.Quart))
                return (colorantLevel * 32);
            else
                return colorantLevel / .02957353f;
        }

        public CanisterSettingsItem UpdateCanisterVolume(short dispenserNum, string colorantId, double volumeDispensed)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Parses once, applies every item to the same document and saves once, so the file is
        /// written a single time per batch.
        /// </summary>
        public void UpdateCanisterItems(List<CanisterSettingsItem> canisterList, int dispenserNum)
        {
            var document = XDocument.Parse(File.ReadAllText(_italTintoXmlFilename));

            foreach (var canisterSettingsItem in canisterList)
            {
                SetElementValues(document, canisterSettingsItem, dispenserNum);
            }

            document.Save(_italTintoXmlFilename);  
        }

        /// <summary>
        /// Same read, modify and save cycle as UpdateCanisterItems for one item; each call rewrites
        /// the whole file.
        /// </summary>
        public void UpdateCanisterItem(CanisterSettingsItem canisterSettingsItem, int dispenserNum)
        { 
            var document = XDocument.Parse(File.ReadAllText(_italTintoXmlFilename));

            SetElementValues(document, canisterSettingsItem, dispenserNum);
            
            document.Save(_italTintoXmlFilename);  
        }

        private void SetElementValues(XDocument doc, CanisterSettingsItem canisterSettingsItem, int dispenserNum)
        {
            var tankId = new StringBuilder();
            // Reverses the mapping used when reading: canister number 1 becomes "A" and 3 becomes
            // "C". This letter is the only key used to find the matching elements.
            tankId.Append((char)(canisterSettingsItem.CanisterNum + 64));
            try
            {
                // Every Colorant with that TankID is updated, not just the first. If there are
                // none, nothing changes and no error is raised.
                IEnumerable<XElement> colorants = doc.Root.Elements("Colorant")
                    .Where(c => ((string) c.Element("TankID")).Equals(tankId.ToString()));

                foreach (var colorant in colorants)
                {
                    colorant.Element("ColorantID").Value = canisterSettingsItem.PigmentID;
                    colorant.Element("CanisterVolume").Value = ConvertQToOunces(canisterSettingsItem.CanVolume, dispenserNum).ToString();
                    colorant.Element("WarningLevel").Value = ConvertQToOunces(canisterSettingsItem.WarningLevel, dispenserNum).ToString();
                    colorant.Element("EmptyLevel").Value = ConvertQToOunces(canisterSettingsItem.EmptyLevel, dispenserNum).ToString();
                    // CurrentVolume is stored under ColorantLevel, the same element that
                    // GetSettingsForDispenser reads it from.
                    colorant.Element("ColorantLevel").Value = ConvertQToOunces(canisterSettingsItem.CurrentVolume, dispenserNum).ToString(); 
                    colorant.Element("RGB").Value = canisterSettingsItem.ARGB;
                    colorant.Element("DP").Value = canisterSettingsItem.DropSize.ToString();
                    colorant.Element("OZ").Value = canisterSettingsItem.Ounce.ToString();
                    colorant.Element("ColorantSetName").Value = canisterSettingsItem.ColorantSetName;
                    colorant.Element("DatabasePartNumber").Value = canisterSettingsItem.DatabasePartNumber;
                    colorant.Element("DatabaseVersionNumber").Value = canisterSettingsItem.DatabaseVersionNumber;
                }
            }
            catch(Exception e)
            {
                Log.Info("Unable to update italtinto.xml: ", e);
            }
        }

        /// <summary>
        /// Writes only ColorantSetName and DatabaseVersionNumber for each item and leaves volumes
        /// and other fields as they are in the file.
        /// </summary>
        public void UpdateColorantSetNames(List<CanisterSettingsItem> canisterList)
        {
            var document = XDocument.Parse(File.ReadAllText(_italTintoXmlFilename));
            foreach (var canisterSettingsItem in canisterList)
            {
                var tankId = new StringBuilder();
                tankId.Append((char)(canisterSettingsItem.CanisterNum + 64));
                // The try block wraps each item separately, so one failing item is logged and the
                // rest are still applied before the single save.
                try { 
                    IEnumerable<XElement> colorants = document.Root.Elements("Colorant")
                        .Where(c => ((string) c.Element("TankID")).Equals(tankId.ToString()));

                    foreach (var colorant in colorants)
                    { 
                        colorant.Element("ColorantSetName").Value = canisterSettingsItem.ColorantSetName;
                        colorant.Element("DatabaseVersionNumber").Value = canisterSettingsItem.DatabaseVersionNumber;
                    }
                }
                catch(Exception e)
                {
                    Log.Info("Unable to update italtinto.xml: ", e);
                }
            }
            document.Save(_italTintoXmlFilename);  
        }
    }
}
