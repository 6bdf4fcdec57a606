using System.IO;
using System.Xml.Linq;

namespace EvreRo.Dao
{
    public class CustomMessageFactory 
    {
        private const string CustomMessageFileName = "CustomMessage.xml";

        /// <summary>
        /// A way to get the custom messages holder that will handle retrieval of messages given an ID. Not all databases
        /// have custom messages - signal so with a null
        /// </summary>
        /// <returns></returns>
        public virtual ICustomMessageHolder CreateCustomMessageHolder(string databasePath)
        {
            var customMessagesFilePath = Path.Combine(databasePath, CustomMessageFileName);
            if (!File.Exists(customMessagesFilePath))
            {
                return null;
            }

            var xDoc = XDocument.Parse(File.ReadAllText(customMessagesFilePath));

            return new CustomMessageHolder(xDoc);
        }
    }
}
