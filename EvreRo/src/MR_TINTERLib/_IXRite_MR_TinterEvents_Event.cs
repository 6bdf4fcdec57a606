/*
 * Declares the tinter library's COM event interface, with low-colorant and dispenser-warning
 * events, and the parameterless low-colorant delegate.
 */
namespace MR_TINTERLib
{
    /// <summary>
    /// TypeIdentifier matches this interface to the COM library's type by GUID and name;
    /// ComEventInterface binds its events to the _IXRite_MR_TinterEvents source interface.
    /// </summary>
    [global::System.Runtime.InteropServices.TypeIdentifierAttribute("b504bafa-c0a0-41f6-b5ad-8c0deecb2b72", "MR_TINTERLib._IXRite_MR_TinterEvents_Event")]
    [global::System.Runtime.InteropServices.ComEventInterfaceAttribute(typeof(global::MR_TINTERLib._IXRite_MR_TinterEvents), typeof(global::MR_TINTERLib._IXRite_MR_TinterEvents))]
    public interface _IXRite_MR_TinterEvents_Event
    {
        event _IXRite_MR_TinterEvents_LowColorantEventHandler LowColorant;

        event _IXRite_MR_TinterEvents_DispenserWarningEventHandler DispenserWarning;
    }
    [global::System.Runtime.InteropServices.TypeIdentifierAttribute("b504bafa-c0a0-41f6-b5ad-8c0deecb2b72", "MR_TINTERLib._IXRite_MR_TinterEvents_LowColorantEventHandler")]
    public delegate void _IXRite_MR_TinterEvents_LowColorantEventHandler();
}
