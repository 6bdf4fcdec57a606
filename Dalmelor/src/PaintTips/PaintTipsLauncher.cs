using System.Windows;
using SoldaTix;
using SoldaTix.MVVM.Printing;

namespace Dalmelor.PaintTips
{
    /// <summary>
    /// Provides launch of <see cref="PaintTipsView"/>
    /// </summary>
           
    public class PaintTipsLauncher
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public PaintTipsLauncher(IMessageShower shower)
        {
            _shower = shower;
        }

        /// <summary>
        /// Need clean unit testing ctor
        /// </summary>
        protected PaintTipsLauncher()
        {
        }

        /// <summary>
        /// Launches the paint tips dialog
        /// </summary>
        public virtual void LaunchPaintTips()
        {
            // Uses the shower from the public constructor; after the protected constructor it is
            // null.
            PaintTipsViewModel model = new PaintTipsViewModel(new PrinterFactory(), _shower);
            PaintTipsView view = new PaintTipsView {DataContext = model};

            // Blocks until the user closes the paint tips dialog. No owner window is set here.
            view.ShowDialog();
        }

        private readonly IMessageShower _shower;
    }
}
