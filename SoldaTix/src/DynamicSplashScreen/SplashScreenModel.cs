namespace SoldaTix.DynamicSplashScreen
{
    /// <summary>
    /// Implements the progress interface.  A UI can bind this VM to the VM that drives any visual display.
    /// </summary>
    public class SplashScreenModel : IProgress
    {
        /// <summary>
        /// A Method that toggles the indeterminant progress display in the UI/
        /// </summary>
        /// <param name="status">The message to display at the current progress state</param>
        /// <param name="toggleIndeterminant"></param>
        public void SetIndeterminant(string status, bool toggleIndeterminant)
        {
            // Forwards to the listener singleton, so it runs on the calling thread and must be
            // called from the UI thread.
            MessageListener.Instance.ReceiveMessage(status, toggleIndeterminant);
        }

        /// <summary>
        /// A method that indicates the progress change on the onscreen UI
        /// </summary>
        /// <param name="status">The message to display at the current progress state</param>
        /// <param name="percentComplete"></param>
        public void UpdateProgress(string status, int percentComplete)
        {
            // A percentage of -1 leaves the current progress unchanged; other values are clamped
            // to 0-100 by the listener.
            MessageListener.Instance.ReceiveMessage(status, percentComplete);
        }
    }
}
