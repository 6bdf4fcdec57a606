using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// Tests that write into the machine's ColorDesigner data folder, the persist folder, the
    /// MelbeZa registry key, the temp folder or %TEMP%\VALNEVIKAutoUpdates, which other tests use too: they run on
    /// their own, after the parallel tests.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class MachineStateCollection
    {
        public const string Name = "ColorDesigner machine state";
    }
}
