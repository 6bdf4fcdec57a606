/*
 * Reads the bytes of a CxF3 IFS collection file once and decodes them twice. One pass removes the
 * CDATA sections so the rest parses as XML. The other pass pulls out the CDATA contents as IFS
 * payloads, and each payload is paired by position with an IFSFile element of the parsed document.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using SoldaTix.Formulation;

namespace EvreRo.Cxf3
{
    public class CxfSlicerDicer
    {
        public XDocument XDoc { get; private set; }
        public IEnumerable<Cxf3FormulationInfo> IFSParts { get; private set; }

        public CxfSlicerDicer(String cxfFilename)
        {
            Byte[] bytes = File.ReadAllBytes(cxfFilename);
            string xmlString = DecodeXMLBytes(bytes);
            this.XDoc = XDocument.Parse(xmlString);
            this.IFSParts = DecodeIFSBytes(bytes, this.XDoc);
        }

        private static string DecodeXMLBytes(byte[] bytes)
        {
            var tempString = Encoding.UTF8.GetString(bytes);

            // Each pass removes the first CDATA section, from its opening marker through the
            // three-character terminator, until none remain.
            while (tempString.Contains(@"<![CDATA"))
            {
                /* Clean out CDATA sections that contains IFS data so that we can parse the whole thing as Xml */

                int cDataStart = tempString.IndexOf(@"<![CDATA", StringComparison.Ordinal);
                int cDataEnd = tempString.IndexOf(@"]]>", StringComparison.Ordinal) + 3;
                tempString = tempString.Remove(cDataStart, cDataEnd - cDataStart);
            }
            return tempString;
        }

        private static IList<Cxf3FormulationInfo> DecodeIFSBytes(byte[] bytes, XDocument xDoc)
        {
            var tempString = Encoding.Default.GetString(bytes);
            var tempIFSStrings = new List<String>();
            var returnList = new List<Cxf3FormulationInfo>();

            while (tempString.Contains(@"<![CDATA")){
                /* Extract out only the IFS parts */
                int cDataStart = tempString.IndexOf(@"<![CDATA", StringComparison.Ordinal) + 9;
                int cDataEnd = tempString.IndexOf(@"]]>", StringComparison.Ordinal);
                
                tempIFSStrings.Add(tempString.Substring(cDataStart, cDataEnd - cDataStart));

                /* Cut out the remainder so we will not find the same one again */
                tempString = tempString.Remove(cDataStart - 9, cDataEnd + 3 - (cDataStart - 9));
            }

            XNamespace xNamespace = XNamespace.Get(@"http://colorexchangeformat.com/CxF3-IFSCollectionFile");
            // IFSFile elements in the collection namespace give each payload its name, with .ifs
            // appended, and its SpectroModel, which is empty when the attribute is absent.
            var fileNamesAndSpectroModel = xDoc.Descendants(xNamespace + @"IFSFile").Select(node =>
                new {
                    fileName = node.Attribute("Name").Value + ".ifs",
                    spectroModel = node.Attribute("SpectroModel") != null ? node.Attribute("SpectroModel").Value : String.Empty
                }).ToList();

            // Payloads and IFSFile elements are matched by index, so the document needs at least
            // as many IFSFile elements as CDATA sections, or the list indexer throws.
            for (var i = 0; i < tempIFSStrings.Count; i++)
            {
                returnList.Add(new Cxf3FormulationInfo(fileNamesAndSpectroModel[i].fileName, tempIFSStrings[i], fileNamesAndSpectroModel[i].spectroModel));
            }
            return returnList;
        }
    }
}
