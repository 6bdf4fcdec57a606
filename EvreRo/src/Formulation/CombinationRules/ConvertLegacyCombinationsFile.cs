/*
 * Turns a legacy combinations.xml file into a CombinatorSerializationData that matches the current
 * format. Tables, messages and base lists are each read by a separate parser from the
 * CombinatorSerializationData root. Legacy "no" and "avoid" formulas are merged into AvoidFormulas
 * and kept apart only by their preference levels. The avoid and no messages are placed at the same
 * levels those formulas get.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace EvreRo.Formulation.CombinationRules
{
    public class ConvertLegacyCombinationsFile
    {
        /// <summary>
        /// Takes the path of the legacy file itself; ColorantCombinationsFactory passes the full
        /// path to combinations.xml. XDocument.Load throws if the file is missing or malformed.
        /// </summary>
        public static CombinatorSerializationData Convert(string databasePath)
        {
            var retVal = new CombinatorSerializationData();

            //load the xml
            var doc = XDocument.Load(databasePath);

            //parse the data.
            var converted = ParseTables(doc);
            var messages = ParseMessages(doc);

            retVal.Tables = converted.ToArray();
            retVal.Messages = messages;
            retVal.BaseAssignments = ParseBases(doc, "BaseAssignments");
            retVal.AvailableBases = ParseBases(doc, "AvailableBases");

            return retVal;
        }

        /// <summary>
        /// Returns the text of each child under CombinatorSerializationData/basesNode, in document
        /// order. If the root or that node is missing, Element returns null and the call throws
        /// NullReferenceException.
        /// </summary>
        private static string[] ParseBases(XDocument xDoc, string basesNode)
        {
            return(from el in xDoc.Element("CombinatorSerializationData").Element(basesNode).Elements()
            select el.Value).ToArray();
        }

        private static List<TableSerializationData> ParseTables(XDocument xDoc)
        {
            List<TableSerializationData> retVal = new List<TableSerializationData>();
            var root = xDoc.Element("CombinatorSerializationData");

            var tables = root.Element("Tables");
            foreach (var table in tables.Elements())
            {
                TableSerializationData newTableData = new TableSerializationData();
                
                //get the table name
                newTableData.Name = table.Element("Name").Value;

                //create a new table database
                newTableData.Database = new TableSerializationData.ColorMixDatabaseData();

                //parse the formulas
                var noFormulas = ParseFormulas(table, "NoFormulas", -2);
                // Both formula lists go into AvoidFormulas, with the "no" formulas first.
                // Colorants, NoFormulas, PreferredFormulas and the value arrays keep their empty
                // defaults.
                var avoidFormulas = ParseFormulas(table, "AvoidFormulas", -1);
                var other = new List<FormulaPreference>(noFormulas);
                other.AddRange(avoidFormulas);
                newTableData.Database.AvoidFormulas = other.ToArray();

                retVal.Add(newTableData);
            }
            return retVal;
        }

        private static MessageSerializationData ParseMessages(XDocument xDoc)
        {
            var configurationNode = xDoc.Element("CombinatorSerializationData").Element("Messages");
            // bool.Parse accepts only "True" or "False", ignoring case, and throws on any other
            // text.
            var messagesActive = bool.Parse(configurationNode.Element("AvoidActive").Value);
            var messageLevels = new List<MessageLevel>();
            int pref = 99;

            // Builds 199 levels with preferences from 99 down to -99. Removing index 99 drops
            // level 0, leaving indexes 0 to 98 at levels 99 to 1, index 99 at -1 and index 100 at
            // -2.
            for (var i = 1; i < 200; ++i)
            {
                messageLevels.Add(new MessageLevel(pref--, ""));
            }
            messageLevels.RemoveAt(99);

            // The avoid message therefore sits on level -1 and the no message on level -2, the
            // same levels ParseFormulas gives avoid and no formulas. Every other level keeps an
            // empty message.
            messageLevels[99].Message = configurationNode.Element("AvoidMessage").Value;
            messageLevels[100].Message = configurationNode.Element("NoMessage").Value;

            return new MessageSerializationData(new List<MessageLevel>(messageLevels), messagesActive);
        }

        private static List<FormulaPreference> ParseFormulas(XElement tableElement, string formulasNode, int preferenceLevel)
        {
            var retVal = new List<FormulaPreference>();

            //gather all of the recipes that are nested under the recipe node
            var recipeNodesEnumerator = from child in tableElement.Element("Database").Element(formulasNode).Elements()
                                        select child;
            foreach (var recipeNode in recipeNodesEnumerator)
            {
                var result = from recipeElement in recipeNode.Elements() 
                             select recipeElement.Value;
                retVal.Add(new FormulaPreference(preferenceLevel,result.ToArray()));
            }

            return retVal;
        }
    }
}
