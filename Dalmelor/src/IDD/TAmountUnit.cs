/*
 * Amount unit, liter or kilogram, tagged with a fixed GUID for interop.
 */
using System;
using System.Runtime.InteropServices;

namespace IDD
{
[Guid("474FF873-A064-4334-A1D8-32495C64D07F")]
public enum TAmountUnit
    {
    unitLiter,
    unitKilogram,
    }
}
