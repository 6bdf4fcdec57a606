namespace SoldaTix
{
    /// <summary>
    /// Specify Melbeza's .i file Base names as well as
    /// the corresponding .iMatchCAL file name.
    /// </summary>
    public class iMatchBase
    {
        /// <summary>
        /// Holds a .i file base display name, its identifier and the matching calibration set name;
        /// all three are fixed at construction.
        /// </summary>
        public string BaseDisplayName { get; private set; }
        public string BaseIdentifierName { get; private set; }
        public string CalSetName { get; private set; }

        public iMatchBase(string baseDisplayName, string baseIdentifierName, string calSetName)
        {
            this.BaseDisplayName = baseDisplayName;
            this.BaseIdentifierName = baseIdentifierName;
            this.CalSetName = calSetName;
        }
    }
}
