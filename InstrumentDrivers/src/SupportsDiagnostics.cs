namespace InstrumentDrivers
{
    /// <summary>
    /// This class has no members, so it has no behaviour to rely on.
    /// </summary>
    internal class SupportsDiagnostics
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SupportsDiagnostics"/> class.
        /// </summary>
        public SupportsDiagnostics()
        {
        }
    }
}
