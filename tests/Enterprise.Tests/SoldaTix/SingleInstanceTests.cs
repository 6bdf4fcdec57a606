/*
 * Checks SingleInstanceLock. The first lock on a name reports IsFirstInstance, later locks on that
 * name do not until the first is disposed, and other names are independent.
 */
using System;
using SoldaTix.Utility.SingleInstance;
using Xunit;

namespace Enterprise.Tests.SoldaTix
{
    /// <summary>
    /// The rule WpfApplication applies at start-up, without WPF: only the first holder of a
    /// program's name runs.
    /// </summary>
    public class SingleInstanceTests
    {
        [Fact]
        public void OnlyTheFirstInstanceOfAProgramRunsUntilItEnds()
        {
            // A fresh GUID suffix keeps this name from meeting locks held by other runs or
            // processes.
            string program = "SoldaTixTest" + Guid.NewGuid().ToString("N");

            using (var first = new SingleInstanceLock(program))
            using (var otherProgram = new SingleInstanceLock(program + "Other"))
            {
                using (var second = new SingleInstanceLock(program))
                {
                    Assert.True(first.IsFirstInstance);
                    Assert.False(second.IsFirstInstance);
                    Assert.True(otherProgram.IsFirstInstance);
                }
                // Disposing the first lock before the outer using ends frees the name for the next
                // lock.
                first.Dispose();
                using (var afterFirstEnded = new SingleInstanceLock(program))
                {
                    Assert.True(afterFirstEnded.IsFirstInstance);
                }
            }
        }
    }
}
