namespace InstrumentDrivers
{
    /// <summary>
    /// Persisted settings the drivers read and write: the UI culture and, per instrument, the last
    /// connection method that worked.
    /// </summary>
    public interface IInstrumentDriverSettings
    {
        string CurrentCulture { get; }
        string ConnectionMethod552 { get; set; }
        string ConnectionMethodSP52 { get; set; }
        string ConnectionMethodSp6x { get; set; }
        string ConnectionMethodCfs57 { get; set; }
        string ConnectionMethodCf57 { get; set; }
        string ConnectionMethodRM400 { get; set; }
        string ConnectionMethodRM425 { get; set; }
        string ConnectionMethodRM61 { get; set; }
        string ConnectionMethod96x { get; set; }
        string Sp6xInstrumentType { get; set; }
    }
}
