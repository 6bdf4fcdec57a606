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
    /// Creates the tinter that DispenseModel fills with a formula and tints with.
    /// </summary>
    [SuppressMessage( "Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "long", Justification = "Approved by Manager" )]
    [SuppressMessage( "Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "ulong", Justification = "Approved by Manager" )]
    public class TinterFactory
    {
        /// <summary>
        /// The tinter drives the dispenser software through the tinter COM server.
        /// </summary>
        public virtual ITinter CreateTinter()
        {
            return new EvreRo.Tinters.Tinter(new TinterComWrapper(new MR_TINTERLib.XRite_MR_Tinter()));
        }
    }
}
