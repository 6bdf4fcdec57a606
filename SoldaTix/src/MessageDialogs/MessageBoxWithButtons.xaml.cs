namespace SoldaTix.MessageDialogs
{
    /// <summary>
    /// Interaction logic for MessageBoxWithButtons.xaml
    /// </summary>
    public partial class MessageBoxWithButtons
    {
        /// <summary>
        /// Buttons and icon canvases are filled in by the caller.
        /// </summary>
        public MessageBoxWithButtons()
        {
            InitializeComponent();
        }
    }
}
