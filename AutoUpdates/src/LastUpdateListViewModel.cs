/*
 * Parses an XML text describing installed database updates into entries for display. Each Database
 * element is matched on the value of its DatabaseType child, turned into an entry, logged and
 * added to an AutoUpdateInfo. The collected entries then get alternating row colours and fill the
 * bound collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using VALNEVIKDatabasePackager;
using SoldaTix;
using SoldaTix.MVVM;
using NLog;
using System.Globalization;

namespace AutoUpdates
{
    public class LastUpdateListViewModel : ViewModelBase
    {
        public SmartObservableCollection<AutoUpdateDBEntry> UpdatesList { get; set; }

        private readonly AutoUpdateInfo _updatesList;

        private ILogger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// LoadXml throws on text that is not well-formed XML, so bad input makes the constructor
        /// fail. Both the 'Fandeck' and 'FanDeck' spellings map to the FanDeck type, and Database
        /// elements with any other DatabaseType value are skipped.
        /// </summary>
        public LastUpdateListViewModel(string updateXml)
        {
            UpdatesList = new SmartObservableCollection<AutoUpdateDBEntry>();
            var doc = new XmlDocument();
            doc.LoadXml(updateXml);
            _updatesList = new AutoUpdateInfo();

            AddDatabasesToList(EDatabaseType.Paint, doc.SelectNodes("descendant::Database[DatabaseType='Paint']"));
            AddDatabasesToList(EDatabaseType.FormulaBook, doc.SelectNodes("descendant::Database[DatabaseType='FormulaBook']"));
            AddDatabasesToList(EDatabaseType.FanDeck, doc.SelectNodes("descendant::Database[DatabaseType='Fandeck']"));
            AddDatabasesToList(EDatabaseType.FanDeck, doc.SelectNodes("descendant::Database[DatabaseType='FanDeck']"));
            AddDatabasesToList(EDatabaseType.PaintLine, doc.SelectNodes("descendant::Database[DatabaseType='PaintLine']"));
            AddDatabasesToList(EDatabaseType.ScreenSaver, doc.SelectNodes("descendant::Database[DatabaseType='ScreenSaver']"));
            AddDatabasesToList(EDatabaseType.Logo, doc.SelectNodes("descendant::Database[DatabaseType='Logo']"));
            AddDatabasesToList(EDatabaseType.Config, doc.SelectNodes("descendant::Database[DatabaseType='Config']"));

            // Colours alternate by position: index 0 gets the first colour, index 1 the second,
            // and index 2 the first again.
            var list = _updatesList.DatabaseList.ToList();

            for (var i = 0; i < list.Count; i++)
            {
                list[i].BgColor = i%2 == 0 ? "#666666" : "#444444";
            }

            UpdatesList.AddRange(list);
        }


        private void AddDatabasesToList(EDatabaseType dbType, System.Collections.IEnumerable nodeList)
        {
            // A missing PartNumber, Version or PartDescription child leaves that property null.
            // Spaces are removed from the part number and the version, so ' 12 34 ' becomes
            // '1234'.
            foreach (AutoUpdateDBEntry info in nodeList.Cast<XmlNode>().Select(dbPart => new AutoUpdateDBEntry
            {
                PartNumber = dbPart.SelectSingleNode("PartNumber")?.InnerText.Replace(" ", ""),
                Version = dbPart.SelectSingleNode("Version")?.InnerText.Replace( " ", "" ),
                PartDescription = dbPart.SelectSingleNode("PartDescription")?.InnerText,
                DBType = dbType,
                AlreadyInstalled = false
            }))
            {
                _logger.Info(CultureInfo.CurrentCulture, $"Installed update for {info.PartDescription} | part number: {info.PartNumber} | version: {info.Version}");
                _updatesList.AddDbEntry(info);
            }
        }

    }
}
