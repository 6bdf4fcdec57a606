/*
 * Checks that the last-update view model turns the update XML into display rows: one row per known
 * database type, in a fixed order, with spaces dropped from part numbers and versions and with
 * alternating row colours.
 */
using System.Linq;
using AutoUpdates;
using Xunit;

namespace Enterprise.Tests.AutoUpdates
{
    public class LastUpdateListViewModelTests
    {
        [Fact]
        public void UpdatesList_ReadsEachDatabaseTypeOfTheUpdateXml()
        {
            // The XML lists Config, Paint, Fandeck, Unknown, but the rows come out Paint, FanDeck,
            // Configuration, so the order does not follow the XML. The Unknown entry, which also
            // has no Version, gives no row.
            var xml = "<LastUpdate>" +
                      "<Database><DatabaseType>Config</DatabaseType><PartNumber>C 1</PartNumber><Version>1</Version><PartDescription>Options</PartDescription></Database>" +
                      "<Database><DatabaseType>Paint</DatabaseType><PartNumber>P1</PartNumber><Version>2 .0</Version><PartDescription>Interior</PartDescription></Database>" +
                      "<Database><DatabaseType>Fandeck</DatabaseType><PartNumber>F1</PartNumber><Version>3</Version><PartDescription>Colours</PartDescription></Database>" +
                      "<Database><DatabaseType>Unknown</DatabaseType><PartNumber>X1</PartNumber></Database>" +
                      "</LastUpdate>";

            var list = new LastUpdateListViewModel(xml).UpdatesList;

            Assert.Equal(new[] { "Paint Database P1 2.0", "FanDeck F1 3", "Configuration C1 1" },
                list.Select(db => db.DBTypeName + " " + db.PartNumber + " " + db.Version));
            Assert.Equal(new[] { "#666666", "#444444", "#666666" }, list.Select(db => db.BgColor));
        }
    }
}
