using System;
using System.IO;
using System.Windows;

namespace SoldaTix.DynamicSplashScreen
{
    /// <summary>
    /// Dependency object that drives the changes in the Splash UI.  Bind the DependencyProperties Message, CurrentProgress, and IndeterminateProgress to
    /// your UI and they will update as updates are sent to MessageListener.ReceiveMessage(string, int) or MessageListener.ReceiveMessage(string, bool)
    /// </summary>
    public class MessageListener : DependencyObject
    {
        /// <summary>
        /// The dependency properties below feed the splash UI; it picks up their changes through
        /// binding.
        /// </summary>
        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register("Message", typeof(string), typeof(MessageListener), new UIPropertyMetadata(null));
        public static readonly DependencyProperty CurrentProgressProperty =
            DependencyProperty.Register("CurrentProgress", typeof(int), typeof(MessageListener), new UIPropertyMetadata(0));
        public static readonly DependencyProperty IndeterminateProgressProperty =
            DependencyProperty.Register("IndeterminateProgress", typeof(bool), typeof(MessageListener), new UIPropertyMetadata(false));
        
        /// <summary>
        /// Lazily created on first access with no locking, so Instance must only be used from the
        /// UI thread.
        /// </summary>
        private static MessageListener _instance;

        private MessageListener()
        {
        }

        /// <summary>
        /// Access the Singleton instance of this MessageListener object
        /// </summary>
        public static MessageListener Instance
        {
            get { return _instance ?? (_instance = new MessageListener()); }
        }

        /// <summary>
        /// receive message with progress information.  NOT THREADSAFE
        /// </summary>
        /// <param name="message">The status message you want to display, null if not changed</param>
        /// <param name="currentProgress">The progress value 0-100.  -1 if no change.</param>
        public void ReceiveMessage(string message, int currentProgress)
        {
            if (message != null)
                Message = message;
            // A negative value means no change; anything else is clamped, for example 150 becomes
            // 100.
            if (currentProgress > -1)
                CurrentProgress = Math.Min(Math.Max(currentProgress, 0), 100);
            // Pumps pending dispatcher work so the new message and progress are drawn even while
            // the caller blocks the UI thread.
            DispatcherHelper.DoEvents();
        }

        /// <summary>
        /// Receive message that turns on and off the Indeterminant progress indicator in the UI.  NOT THREADSAFE
        /// </summary>
        /// <param name="message"></param>
        /// <param name="isIndeterminant"></param>
        public void ReceiveMessage(string message, bool isIndeterminant)
        {
            if (message != null)
                Message = message;
            // Turning indeterminate mode on starts continuous event pumping, and turning it off
            // stops it, so these calls must come in matched pairs.
            IndeterminateProgress = isIndeterminant;
            if(isIndeterminant)
                DispatcherHelper.DoEventsContinue();
            else
                DispatcherHelper.StopDoEventsContinue();
        }

        /// <summary>
        /// The path of the local splash screen background image, or the pack URI of the default image if no local file exists
        /// </summary>
        public string BackgroundImage
        {
            get
            {
                // A local image in the common application data folder wins over the packaged
                // default image.
                string imageFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"AlraLio\ColorDesigner\IMAGES\splashScreen.png");
                return File.Exists(imageFile) ? imageFile : "pack://siteoforigin:,,,/Images/splashScreen.png";
            }
        }

        /// <summary>
        /// String dependency property of the current change message to display
        /// </summary>
        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        /// <summary>
        /// current progress as a value 0-100. 
        /// </summary>
        public int CurrentProgress
        {
            get { return (int)GetValue(CurrentProgressProperty); }
            set { SetValue(CurrentProgressProperty, value); }
        }

        /// <summary>
        /// Boolean indicates that the process is not tracked, and thus the spinner should "spin continuously" until further notice.  
        /// Where progress is unable or unneccessary to be indicated, this property is true and the UI animates to indicate that state.
        /// </summary>
        public bool IndeterminateProgress
        {
            get { return (bool)GetValue(IndeterminateProgressProperty); }
            set { SetValue(IndeterminateProgressProperty, value); }
        }
    }
}
