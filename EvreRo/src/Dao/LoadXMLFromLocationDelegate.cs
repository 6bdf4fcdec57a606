using System.Xml.Linq;

namespace EvreRo.Dao
{
    /// <summary>
    /// Delegate for opening an XDocument from a location.
    /// </summary>
    public delegate XDocument LoadXMLFromLocationDelegate(string pathLocation);
}
