/*
 * Declares the COM dispatch event interface a tinter component raises, for low colorant and
 * dispenser warnings, plus a delegate for the warning event.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MR_TINTERLib
{
	/// <exclude/>
	[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("E08FC7BE-BD5E-4220-B6DB-886EF2862C53"), TypeIdentifier]
	public interface _IXRite_MR_TinterEvents
	{
		/// <summary>
		/// Calls arrive through IDispatch by DispId, so these numbers must match the component's
		/// type library.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
		void LowColorant();

		[MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
		void DispenserWarning([MarshalAs(UnmanagedType.BStr)] string bstrWarningID);
	}
	/// <exclude/>
	[TypeIdentifier("b504bafa-c0a0-41f6-b5ad-8c0deecb2b72", "MR_TINTERLib._IXRite_MR_TinterEvents_DispenserWarningEventHandler")]
	public delegate void _IXRite_MR_TinterEvents_DispenserWarningEventHandler([MarshalAs(UnmanagedType.BStr)] string bstrWarningID);
}
