namespace EvreRo.Dao
{
    /// <summary>
    /// Builds a .dat file that is readable by the BaseSelect classic stand alone application.
    /// </summary>
    public interface INameDatBuilder
    {
        /// <summary>
        /// Writes the name .dat file into the given directory from the name, part number and
        /// version strings.
        /// </summary>
        void BuildNameDatFile(string directory, string name, string partnumber, string version);
    }
}
