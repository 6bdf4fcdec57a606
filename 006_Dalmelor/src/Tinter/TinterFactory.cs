#region using directives
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using log4net;
using EvreRo;
using EvreRo.Tinters;
#endregion

// ReSharper disable once CheckNamespace
namespace Dalmelor.Tinter
{
    /// <summary>
    /// Holds only code-analysis suppressions; CreateTinter is used by DispenseModel but defined
    /// outside this declaration.
    /// </summary>
    [SuppressMessage( "Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "long", Justification = "Approved by Manager" )]
    [SuppressMessage( "Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "ulong", Justification = "Approved by Manager" )]
    public class TinterFactory
    {
    }
}
