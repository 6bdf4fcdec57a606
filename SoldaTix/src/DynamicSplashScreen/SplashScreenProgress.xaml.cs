namespace SoldaTix.DynamicSplashScreen
{
    /// <summary>
    /// The splash window: background image, status message and progress, bound to
    /// MessageListener.Instance.
    /// </summary>
    public partial class SplashScreenProgress
    {
        public SplashScreenProgress()
        {
            InitializeComponent();
            DataContext = MessageListener.Instance;
        }
    }
}
