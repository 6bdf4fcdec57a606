namespace EvreRo.Tinters
{
    /// <summary>
    /// IOC for showing the .IDD config editor.
    /// </summary>
    public interface IIDDConfigShower
    {
        /// <summary>
        /// Opens the config editor for the named config file.
        /// </summary>
        void Show(string configFileName);
    }
}
