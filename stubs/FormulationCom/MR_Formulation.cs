// Stand-in for the coclass interface FORMULATIONLib.MR_Formulation of the COM formulation engine
// (CLSID DD3C3A4D-ED52-11D4-8787-00C04F394BAD), which is not available here: only the type, so that the
// code that asks COM for the engine compiles; creating it still goes through COM and fails where no
// engine is registered. Compiled into EvreRo (linked from its project) because it extends EvreRo's own
// IMR_Formulation interop interface.
using System.Runtime.InteropServices;

namespace FORMULATIONLib
{
    [ComImport]
    [Guid("DD3C3A4C-ED52-11D4-8787-00C04F394BAD")]
    public interface MR_Formulation : IMR_Formulation
    {
    }
}
