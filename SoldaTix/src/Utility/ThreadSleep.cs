using System.Threading;

namespace SoldaTix.Utility
{
    /// <summary>
    /// Pause between instrument polls; an interface so that a test can pass its own.
    /// </summary>
    public interface ISleep
    {
        void SleepMS(int milliseconds);
    }

    public class ThreadSleep : ISleep
    {
        public void SleepMS(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }
    }
}
