namespace SoldaTix.MessageDialogs
{
    /// <summary>
    /// Different graphics to show in messageboxes.
    /// </summary>
    public enum EMessageBoxType
    {
        /// <summary>
        /// Information is 0, so it is the default value of the enum.
        /// </summary>
        Information,
        Question,
        Error,
        Warning
    }
}
