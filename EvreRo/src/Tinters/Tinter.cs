using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SoldaTix.Utility;
using System.Collections.ObjectModel;

namespace EvreRo.Tinters
{
    /// <summary>
    ///     Wrapper around the tinter engine COM wrapper that exposes only the properties needed to drive a dispenser.
    /// </summary>
    public class Tinter : ITinter
    {
        /// <summary>
        /// True only when the name exactly matches (case-sensitive) an entry in the engine's tinter
        /// list. Each call asks the engine and parses its XML again.
        /// </summary>
        public bool DoesProtocallExist(string protocall)
        {
            return TinterNames.Contains(protocall);
        }

        public bool HasFileInformation(string brand, string dispenserProtocol)
        {
            // Needs a non-null protocol that contains one of the three markers, and a non-null
            // brand other than the one excluded here. A null brand or protocol gives false. The
            // match is on substrings, so "Integrated 2" also counts.
            return dispenserProtocol != null && ((dispenserProtocol.Contains("Integrated") || dispenserProtocol.Contains("FM - XML") || dispenserProtocol.Contains("CPS Driver")) && (brand != null && !brand.Equals("Chameleon")));
        }

        /// <summary>
        /// Builds a new list on every read by parsing the engine's brand XML again, so cache the
        /// result when iterating.
        /// </summary>
        public IList<SupportedTinter> SupportedTinters
        {
            get
            {
                var tinters = new List<SupportedTinter>();
                var document = System.Xml.Linq.XDocument.Parse(_tinterWrapper.GetSupportedTinterBrandsAsString());  

                var protocols = new List<IProtocol>();
                foreach(var tinterElement in SoldaTix.Utility.Extensions.Root(document).Elements("Tinter"))
                {
                    protocols.Clear();

                    // Every Tinter element must have a Name child, or this throws
                    // NullReferenceException.
                    var name = tinterElement.Element("Name").Value;

                    // Every Protocol element needs a TinterID attribute. For example, <Protocol
                    // TinterID="7">Integrated</Protocol> becomes Protocol("7", "Integrated"): the
                    // ID comes from the attribute and the name from the element text.
                    protocols.AddRange(from protocolElement in tinterElement.Elements("Protocol") select new { protocolElement, tinterID = protocolElement.Attribute("TinterID").Value } into a 
                                  select new { a , protocolName = a.protocolElement.Value } into b
                                  select new Protocol(b.a.tinterID, b.protocolName) );

                    tinters.Add(new SupportedTinter(name, protocols));
                }

                return tinters;
            }
        }

        public bool MixClariant()
        {
            // Any non-zero engine result counts as success.
            return _tinterWrapper.Mix_Clariant() != 0;
        }

        public bool PurgeClariant()
        {
            // Any non-zero engine result counts as success.
            return _tinterWrapper.Purge_Clariant() != 0;
        }

        public int MaxNumberPigments
        {
            get
            {
                return _tinterWrapper.MaxNumberOfPigments;
            }
        }

        /// <summary>
        /// Gets the protocol name for brand.
        /// </summary>
        /// <param name="brand">The brand.</param>
        /// <param name="protocolName">Name of the protocol.</param>
        /// <returns></returns>
        public string GetProtocolNameFor(string brand, string protocolName)
        {
            // Takes the first brand match and then its first protocol match, and returns the
            // protocol's ID rather than its name. An unknown brand or protocol throws
            // ArgumentOutOfRangeException from ElementAt(0).
            return SupportedTinters.Where(t => t.Name.Equals(brand)).ElementAt(0).Protocols.Where(p => p.Name.Equals(protocolName)).ElementAt(0).ID;
        }

        /// <summary>
        /// Gets the tinter names.
        /// </summary>
        /// <returns></returns>
        private List<string> GetTinterNames()
        {
            // Each entry is the full text value of a Tinter element in the engine's list.
            return System.Xml.Linq.XDocument.Parse(_tinterWrapper.GetSupportedTinters()).Root.Elements("Tinter").Select(tinerElement => tinerElement.Value).ToList();
        }

        /// <summary>
        /// Performs tinting with the specified protocall.
        /// </summary>
        /// <param name="protocall">The protocall.</param>
        /// <returns>The result code returned by the tinter.</returns>
        public int Tint(string protocall)
        {
            // The name is checked before anything is sent to the engine, so an unlisted name never
            // reaches SetTinterName.
            if (protocall.IsEmpty())
                throw new ArgumentNullException("protocall");

            if (!TinterNames.Contains(protocall))
                throw new ArgumentException(string.Format("{0} is not a supported protocall", protocall), "protocall");

            // SetTinterName must come before Tint, because Tint runs whatever tinter name was last
            // set.
            _tinterWrapper.SetTinterName(protocall);

            return _tinterWrapper.Tint();
        }

        /// <summary>
        /// Brings the dispenser software to top.
        /// </summary>
        public void BringDispenserSoftwareToTop(string brand, string protocol)
        {
            // Both arguments must be non-null, because Equals on a null brand throws
            // NullReferenceException. The match is exact and case-sensitive, and only this one
            // brand and protocol pair passes a window name to the engine.
            if (brand.Equals("Lenteq") && protocol.Equals("Integrated"))
            {
                _tinterWrapper.BringDispenserSoftwareToTop("Dispenser Maintenance");
            }
            else
            {
                _tinterWrapper.BringDispenserSoftwareToTop();
            }
        }

        #region ITinter Members

        /// <summary>
        /// Sets the name of the file.
        /// </summary>
        /// <value>The name of the file.</value>
        public string FileName
        { 
            set 
            { 
                _tinterWrapper.SetFileName(value);
            }
        }

        /// <summary>
        /// Gets the tinter names.
        /// </summary>
        /// <value>The tinter names.</value>
        public List<string> TinterNames
        {
            get
            {
            	// Nothing is cached, so every read calls the engine and parses its XML.
            	return GetTinterNames();   
            }
        }

        /// <summary>
        /// Sets the file path.
        /// </summary>
        /// <value>The file path.</value>
        public string FilePath
        { 
            set
            {
                _tinterWrapper.SetFilePath(value);
            }
        }

        /// <summary>
        /// Sets the database path.
        /// </summary>
        /// <value>The database path.</value>
        public string DatabasePath
        {
            set
            {
                _tinterWrapper.SetDatabasePath(value);
            }
        }

        /// <summary>
        /// Sets the path.
        /// </summary>
        /// <value>The path.</value>
        public string Path
        {
            set
            {
                _tinterWrapper.SetPath(value);
            }
        }

        /// <summary>
        /// Sets the transaction id.
        /// </summary>
        /// <value>The transaction id.</value>
        public string TransactionId
        {
            set
            {
                _tinterWrapper.SetTransactionId(value);
            }
        }

        /// <summary>
        /// Sets the major unit. 
        /// </summary>
        /// <param name="majorAmount">The major amount.</param>
        /// <param name="i">The pigment index.</param>
        public void SetMajorUnit(string majorAmount, int i)
        {
            // The amount is passed on as text, unchanged. i selects the pigment slot.
            _tinterWrapper.SetMajorUnit(majorAmount, i);
        }

        /// <summary>
        /// Sets the minor unit.
        /// </summary>
        /// <param name="minorAmount">The minor amount.</param>
        /// <param name="i">The pigment index.</param>
        public void SetMinorUnit(string minorAmount, int i)
        {
            _tinterWrapper.SetMinorUnit(minorAmount, i);
        }

        /// <summary>
        /// Sets the sub minor unit.
        /// </summary>
        /// <param name="subMinorAmount">The sub minor amount.</param>
        /// <param name="i">The pigment index.</param>
        public void SetSubMinorUnit(string subMinorAmount, int i)
        {
            _tinterWrapper.SetSubMinorUnit(subMinorAmount, i);
        }

        /// <summary>
        /// Sets the sub sub minor unit.
        /// </summary>
        /// <param name="subSubMinorAmount">The sub sub minor amount.</param>
        /// <param name="i">The pigment index.</param>
        public void SetSubSubMinorUnit(string subSubMinorAmount, int i)
        {
            _tinterWrapper.SetSubSubMinorUnit(subSubMinorAmount, i);
        }

        /// <summary>
        /// Sets the g data ID.
        /// </summary>
        /// <param name="gDataID">The g data ID.</param>
        public void SetGDataID(string gDataID)
        {
            _tinterWrapper.SetGDataID(gDataID);
        }

        /// <summary>
        /// Sets the override corob units.
        /// </summary>
        /// <param name="value">if set to <c>true</c> [value].</param>
        public void SetOverrideCorobUnits(bool value)
        {
            _tinterWrapper.SetOverrideCorobUnits(value);
        }

        /// <summary>
        /// Sets the first name of the customer.
        /// </summary>
        /// <value>The first name of the customer.</value>
        public string CustomerFirstName
        {
            set
            {
                _tinterWrapper.SetCustomerFirstSetFirstName(value);
            }
        }

        /// <summary>
        /// Sets the last name of the customer.
        /// </summary>
        /// <value>The last name of the customer.</value>
        public string CustomerLastName
        {
            set
            {
                _tinterWrapper.SetCustomerLastSetLastName(value);
            }
        }
        /// <summary>
        /// Sets the color tracker mode.
        /// </summary>
        /// <value>The color tracker mode.</value>
        public string ColorTrackerMode
        {
            set
            {
                _tinterWrapper.SetColorTrackerMode(value);
            }
        }

        /// <summary>
        /// Sets the name of the formula.
        /// </summary>
        /// <value>The name of the formula.</value>
        public string FormulaName
        {
            set
            {
                _tinterWrapper.SetFormulaName(value);
            }
        }

        /// <summary>
        /// Sets the formula number.
        /// </summary>
        /// <value>The formula number.</value>
        public string FormulaNumber
        {
            set
            {
                _tinterWrapper.SetFormulaNumber(value);
            }
        }

        /// <summary>
        /// Sets the RGB.
        /// </summary>
        /// <value>The RGB.</value>
        public string RGB
        {
            set
            {
                _tinterWrapper.SetRgb(value);
            }
        }  

        /// <summary>
        /// Sets the name of the base.
        /// </summary>
        /// <value>The name of the base.</value>
        public string BaseName
        {
            set
            {
                _tinterWrapper.SetBaseName(value);
            }
        }

        /// <summary>
        /// Sets the paint source.
        /// </summary>
        /// <value>The paint source.</value>
        public string PaintSource
        {
            set
            {
                _tinterWrapper.SetPaintSource(value);
            }
        }

        /// <summary>
        /// Sets the bar code.
        /// </summary>
        /// <value>The bar code.</value>
        public string BarCode
        {
            set
            {
                _tinterWrapper.SetBarcode(value);
            }
        }   

        /// <summary>
        /// Sets the name of the product.
        /// </summary>
        /// <value>The name of the product.</value>
        public string Product0
        {
            set
            {
                _tinterWrapper.SetProduct0(value);
            }
        }

        /// <summary>
        /// Sets the product.
        /// </summary>
        /// <value>The product.</value>
        public string Product1
        {
            set
            {
                _tinterWrapper.SetProduct1(value);
            }
        }

        /// <summary>
        /// Sets the product.
        /// </summary>
        /// <value>The product.</value>
        public string Product2
        {
            set
            {
                _tinterWrapper.SetProduct2(value);
            }
        }


        /// <summary>
        /// Sets the can count.
        /// </summary>
        /// <value>The can count.</value>
        public string CanCount
        {
            set
            {
                _tinterWrapper.SetCanCount(value);
            }
        }

        /// <summary>
        /// Sets the size of the can.
        /// </summary>
        /// <value>The size of the can.</value>
        public string CanSize
        {
            set
            {
                _tinterWrapper.SetCanSize(value);
            }
        }

        /// <summary>
        /// Sets the can volume.
        /// </summary>
        /// <value>The can volume.</value>
        public string CanVolume
        {
            set
            {
                _tinterWrapper.SetCanVolume(value);
            }
        }

        /// <summary>
        /// Sets the delta E.
        /// </summary>
        /// <value>The delta E.</value>
        public string DE
        {
            set
            {
                _tinterWrapper.SetDE(value);
            }
        }

        /// <summary>
        /// Sets the port.
        /// </summary>
        /// <value>The port.</value>
        public string Port
        {
            set
            {
                _tinterWrapper.SetPort(value);
            }
        }

        /// <summary>
        /// Sets the tinter number.
        /// </summary>
        /// <value>The tinter number.</value>
        public string TinterNumber
        {
            set
            {
                _tinterWrapper.SetTinterNum(value);
            }
        }

        /// <summary>
        /// Sets the base ID.
        /// </summary>
        /// <value>The base ID.</value>
        public string BaseID
        {
            set
            {
                _tinterWrapper.SetBaseID(value);
            }
        }

        /// <summary>
        /// Sets the product line.
        /// </summary>
        /// <value>The product line.</value>
        public string ProductLine
        {
            set
            {
                _tinterWrapper.SetProductLine(value);
            }
        }

        /// <summary>
        /// Sets the formula code.
        /// </summary>
        /// <value>The formula code.</value>
        public string FormulaCode
        {
            set
            {
                _tinterWrapper.SetFormulaCode(value);
            }
        }

        /// <summary>
        /// Sets the config major.
        /// </summary>
        /// <value>The config major.</value>
        public string ConfigMajor
        {
            set
            {
                _tinterWrapper.SetConfigMajor(value);
            }
        }

        /// <summary>
        /// Sets the config minor.
        /// </summary>
        /// <value>The config minor.</value>
        public string ConfigMinor
        {
            set
            {
                _tinterWrapper.SetConfigMinor(value);
            }
        }

        /// <summary>
        /// Sets the config sub minor.
        /// </summary>
        /// <value>The config sub minor.</value>
        public string ConfigSubMinor
        {
            set
            {
                _tinterWrapper.SetConfigSubMinor(value);
            }
        }

        /// <summary>
        /// Sets the config sub sub minor.
        /// </summary>
        /// <value>The config sub sub minor.</value>
        public string ConfigSubSubMinor
        {
            set
            {
                _tinterWrapper.SetConfigSubSubMinor(value);
            }
        }

        /// <summary>
        /// Sets the major title.
        /// </summary>
        /// <value>The major title.</value>
        public string MajorTitle
        {
            set
            {
                _tinterWrapper.SetMajorTitle(value);
            }
        }

        /// <summary>
        /// Sets the color source.
        /// </summary>
        /// <value>The color source.</value>
        public string ColorSource
        {
            set
            {
                _tinterWrapper.SetColorSource(value);
            }
        }

        /// <summary>
        /// Sets the display data mode.
        /// </summary>
        /// <value>The display data mode.</value>
        public string DisplayDataMode
        {
            set
            {
                _tinterWrapper.SetDisplayDataMode(value);
            }
        }

        /// <summary>
        /// Gets the brands.
        /// </summary>
        /// <value>The brands.</value>
        public List<string> Brands
        {
            get
            {
                // Every Tinter element must have a Name child. Brands come back in document order.
                return System.Xml.Linq.XDocument.Parse(_tinterWrapper.GetSupportedTinterBrandsAsString()).Root.Elements("Tinter").Select(xElement => xElement.Element("Name").Value).ToList();
            }
        }

        /// <summary>
        /// Gets the protocols.
        /// </summary>
        /// <value>The protocols.</value>
        public ReadOnlyCollection<string> Protocols
        {
            get
            {
                // Collects protocol names across all brands. Distinct removes duplicates and keeps
                // the first-seen order, so a protocol shared by several brands appears once.
                var p = new List<string>(System.Xml.Linq.XDocument.Parse(_tinterWrapper.GetSupportedTinterBrandsAsString()).Root.Elements("Tinter").Elements("Protocol").Select(xElement => xElement.Value).ToList().Distinct());

                return p.AsReadOnly();
            }
        }

        /// <summary>
        /// Gets the protocols for brand.
        /// </summary>
        /// <param name="brandName">Name of the brand.</param>
        public ReadOnlyCollection<string> GetProtocolsForBrand(string brandName)
        {
            // A null or empty brand returns an empty list instead of throwing.
            if (string.IsNullOrEmpty(brandName)) return new List<string>().AsReadOnly();

            // A brand that is not in the engine's list makes First throw
            // InvalidOperationException. If a brand appears twice, only its first entry is used.
            var p = new List<string>(System.Xml.Linq.XDocument.Parse(_tinterWrapper.GetSupportedTinterBrandsAsString()).Root.Elements("Tinter").Where(t => (string) t.Element("Name") == brandName).Select(pn => pn.Elements("Protocol")).First().Select(pn => pn.Value));

            return p.AsReadOnly();
        }

        public void SetColorantName(string colorantName, int atIndex)
        {
            _tinterWrapper.SetColorantName(colorantName, atIndex);
        }

        public void SetColorantOzAmount(string amount, int atIndex)
        {
            _tinterWrapper.SetColorantOzAmount(amount, atIndex);
        }

        public void SetDispenseByWeight(bool value)
        {
            _tinterWrapper.SetDispenseByWeight(value);
        }

        public void SetColorantGramAmount(string amount, int atIndex)
        {
            _tinterWrapper.SetColorantGramAmount(amount, atIndex);
        }
        #endregion


        private readonly ITinterComWrapper _tinterWrapper;
        /// <summary>
        /// A fixed value of 10. The engine reports its own limit through MaxNumberPigments.
        /// </summary>
        public const int MaxPigments = 10;

        /// <summary>
        /// Initializes a new instance of the <see cref="Tinter"/> class.
        /// </summary>
        public Tinter()
            : this(new TinterComWrapper(new MR_TINTERLib.XRite_MR_Tinter()))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Tinter"/> class.
        /// </summary>
        /// <param name="tinterWrapper">The tinter wrapper.</param>
        public Tinter(ITinterComWrapper tinterWrapper)
        {
            // The engine wrapper is required, because every member forwards to it.
            if (tinterWrapper == null)
            {
                throw new ArgumentNullException("tinterWrapper");
            }

            _tinterWrapper = tinterWrapper;
        }
    }   
}
