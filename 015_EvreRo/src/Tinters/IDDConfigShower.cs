using log4net;
using Microsoft.Win32;
using SoldaTix;

namespace EvreRo.Tinters
{
    /// <summary>
    /// Exists only to satisfy IIDDConfigShower; it adds no members of its own.
    /// </summary>
    public class IDDConfigShower: IIDDConfigShower
    {
    }
}
