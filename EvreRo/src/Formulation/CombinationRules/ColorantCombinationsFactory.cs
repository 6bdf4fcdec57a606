using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace EvreRo.Formulation.CombinationRules
{
    /// <summary>
    /// Memory cache for combinations files - so the file system does not have to be read every time
    /// somebody wants to know the combination rules of a database.
    /// </summary>
    public class ColorantCombinationsFactory
    {
        /// <summary>
        /// Cached results are keyed by the exact path string, so two spellings of the same folder
        /// are each read and cached separately. The cache has no locking.
        /// </summary>
        private readonly Dictionary<string, CombinatorSerializationData> _databasePathToColorantCombinations;

        public ColorantCombinationsFactory()
        {
            _databasePathToColorantCombinations = new Dictionary<string, CombinatorSerializationData>();    
        }

        /// <summary>
        /// <para>Gets the combinator serialization data for a particular database.</para>
        /// <param name="databasePath">Path to the database that needs combination rules created for</param>
        /// </summary>
        public virtual CombinatorSerializationData GetColorantCombinations(string databasePath)
        {
            // Once a path is cached it is never read from disk again, so later edits to the files
            // go unseen until a new factory is made.
            if (_databasePathToColorantCombinations.ContainsKey(databasePath))
            {
                return _databasePathToColorantCombinations[databasePath];
            }
            else
            {
                _databasePathToColorantCombinations[databasePath] = CreateColorantCombinations(databasePath);
            }
            return _databasePathToColorantCombinations[databasePath];
        }

        /// <summary>
        /// <para>Factory method that encapsulates parsing the Combination rules xml files from disk by file name.</para>
        /// </summary>
        /// <param name="databasePath">path to the database that we are going to get the combinatorSerializationFrom</param>
        /// <returns>returns the deserialized data, the converted legacy data or a default object</returns>
        private static CombinatorSerializationData CreateColorantCombinations(string databasePath)
        {
            //see if it is there, else try the legacy file, else return a default object
            var combinationFilePath = Path.Combine(databasePath, "CombinationRules.xml");
            // The current CombinationRules.xml takes precedence over the legacy combinations.xml.
            // When neither exists the result has null Tables, Messages and BaseAssignments.
            if (File.Exists(combinationFilePath))
            {
                return DeserializeCombinationRulesfile(combinationFilePath);
            }
            else if(File.Exists(Path.Combine(databasePath,"combinations.xml")))
            {
                return ConvertLegacyCombinationsFile.Convert(Path.Combine(databasePath,"combinations.xml"));
            }
            else
            {
                return new CombinatorSerializationData()
                    {
                        AvailableBases = new string[] {},
                    };

            }
        }

        /// <summary>
        /// Setting XmlResolver to null stops external entities and DTDs from being resolved during
        /// the read. When Deserialize throws, the reader and file are left open.
        /// </summary>
        private static CombinatorSerializationData DeserializeCombinationRulesfile(string path)
        {
            //open it up,
            StreamReader fs = new StreamReader(path);
            //create a reader that can read in
            //the object.
            XmlReader reader = new XmlTextReader(fs) { XmlResolver = null };
            XmlSerializer deserializer = new XmlSerializer(typeof(CombinatorSerializationData));
            var toCache = deserializer.Deserialize(reader) as CombinatorSerializationData;
            //close the file.
            reader.Close();
            fs.Close();
            return toCache;
        }
    }
}
