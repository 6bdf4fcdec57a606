using System;
using System.Threading;

namespace SoldaTix.Utility.SingleInstance
{
    /// <summary>
    /// The single-instance rule without WPF: the first holder of a program's named mutex is its
    /// only running instance; any later one is told it is not first. Disposing releases the name.
    /// </summary>
    public sealed class SingleInstanceLock : IDisposable
    {
        private readonly Mutex _mutex;

        public bool IsFirstInstance { get; private set; }

        public SingleInstanceLock(string applicationName)
        {
            bool createdNew;
            _mutex = new Mutex(true, "SoldaTix.SingleInstance." + applicationName, out createdNew);
            IsFirstInstance = createdNew;
        }

        public void Dispose()
        {
            if (IsFirstInstance)
            {
                _mutex.ReleaseMutex();
                IsFirstInstance = false;
            }
            _mutex.Dispose();
        }
    }
}
