/*
 * Declares a COM interface whose one method, dispatch id 6, takes a BSTR string and returns one.
 */
using System.Runtime.InteropServices;

namespace FORMULATIONLib
{
   [ComImport]
   [Guid("DD3C3A4C-ED52-11D4-8787-00C04F394BAD")]
   public interface IMR_Formulation
   {
      [DispId(6)]
      [return: MarshalAs(UnmanagedType.BStr)]
      string FormulateUsingStrings([MarshalAs(UnmanagedType.BStr), In] string varXMLDOMNode);
   }
}
