/*
 * Looks up custom message text by numeric ID in an XML document passed in at construction.
 * CustomMessageFactory builds that document from CustomMessage.xml when the file exists.
 */
using System;
using System.Xml.Linq;
using System.Linq;

namespace EvreRo.Dao
{
    /// <summary>
    /// Public class so it can be injected into things
    /// </summary>
    public class CustomMessageHolder : ICustomMessageHolder
    {
        private readonly XDocument _xDocument;

        public CustomMessageHolder(XDocument xDocument)
        {
            _xDocument = xDocument;
        }

        public bool HasMessage(short messageID)
        {
            return !String.IsNullOrEmpty(GetMessage(messageID));
        }

        /// <summary>
        /// Returns the value of the first Message child of the root whose ID attribute equals the
        /// ID's decimal text, so 7 matches ID="7" but not ID="07". Returns an empty string when
        /// nothing matches; HasMessage also treats an empty message as absent.
        /// </summary>
        public string GetMessage(short messageID)
        {
            foreach (var element in CustomMessageElement.Elements("Message").Where(element => (String)element.Attribute("ID") == messageID.ToString()))
            {
                return element.Value;
            }
            return "";
        }

        private XElement CustomMessageElement
        {
            get { return _xDocument.Root; }
        }
    }
}
