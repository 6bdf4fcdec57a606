using System.Collections.Generic;

namespace InstrumentDrivers {
    public class InstrumentGeometryType {
        /// <summary>
        /// Determine the instrument Geometry and Measurement Modes supported by the selected instrument.
        /// </summary>
        /// <param name="instrumentType">The type of instrument selected (VS205/..).</param>
        /// <returns>The supported Instrument Geometry types (45/0, Sphere)</returns>
        public static EInstrumentSupportedGeometry GetSupportedGeometry(InstrumentType instrumentType) {
            // Only sphere instruments map to a sphere geometry; VirtualSP shares AlraLioSphere
            // with the Ci and SP models.
            switch (instrumentType) {
                case InstrumentType.CF57:
                case InstrumentType.Virtual:
                case InstrumentType.RM400:
                case InstrumentType.RM425:
                case InstrumentType.VS205:
                case InstrumentType.MR552:
                case InstrumentType.VS3100:
                    return EInstrumentSupportedGeometry.Zero45;
                case InstrumentType.VirtualSP:
                    return EInstrumentSupportedGeometry.AlraLioSphere;
                case InstrumentType.CFS57:
                case InstrumentType.RM61:
                    return EInstrumentSupportedGeometry.AllSphere;
                case InstrumentType.Ci4x00:
                case InstrumentType.Ci5x:
                case InstrumentType.Ci6x:
                case InstrumentType.SP6x:
                case InstrumentType.SP52:
                    return EInstrumentSupportedGeometry.AlraLioSphere;
                case InstrumentType.None:
                    return EInstrumentSupportedGeometry.All;
                // Any type not listed, like None, reports All geometries rather than throwing.
                default:
                    return EInstrumentSupportedGeometry.All;
            }
        }
    }

    /// <summary>
    /// Orders instrument types for display: None first, real instruments by display name, then
    /// VirtualSP, then Virtual.
    /// </summary>
    public class InstrumentTypeComparer : IComparer<InstrumentType> {
        /// <summary>
        /// Compare two InstrumentTypes
        /// </summary>
        /// <returns> negative number if x less than y</returns>
        public int Compare(InstrumentType x, InstrumentType y) {
            // Equal types must return 0 before any special case, or None against None would return
            // -1 and break the comparer's symmetry.
            if (x == y) {
                return 0;
            }
            // None always sorts first, ahead of the virtual types, because its checks come before
            // theirs.
            if (x == InstrumentType.None) {
                return -1;
            }
            if (y == InstrumentType.None) {
                return 1;
            }
            // Virtual and VirtualSP always sort after every real instrument; when both are
            // compared, Virtual is checked first and so sorts last.
            if (x == InstrumentType.Virtual) {
                return 1;
            }
            if (y == InstrumentType.Virtual) {
                return -1;
            }
            if (x == InstrumentType.VirtualSP) {
                return 1;
            }
            if (y == InstrumentType.VirtualSP) {
                return -1;
            }
            // Names are compared with culture-sensitive string.Compare after renaming a few types
            // to their display labels, so MR552 sorts as "552" ahead of letter-led names and VS205
            // sorts as "iVue".
            string xInstrumentType = x.ToString(), yInstrumentType = y.ToString(); // InstrumentType names where N/A is a valid type (and therefore checked above)
            xInstrumentType = xInstrumentType == "MR552" ? "552" : xInstrumentType;
            yInstrumentType = yInstrumentType == "MR552" ? "552" : yInstrumentType;
            xInstrumentType = xInstrumentType == "VS205" ? "iVue" : xInstrumentType;
            yInstrumentType = yInstrumentType == "VS205" ? "iVue" : yInstrumentType;
            xInstrumentType = xInstrumentType == "MimeNex" ? "962" : xInstrumentType;
            yInstrumentType = yInstrumentType == "MimeNex" ? "962" : yInstrumentType;
            xInstrumentType = xInstrumentType == "VS3100" ? "MetaVue" : xInstrumentType;
            yInstrumentType = yInstrumentType == "VS3100" ? "MetaVue" : yInstrumentType;
            return string.Compare(xInstrumentType, yInstrumentType);
        }
    }
}
