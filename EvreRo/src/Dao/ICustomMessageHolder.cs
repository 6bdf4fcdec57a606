namespace EvreRo.Dao
{
    /// <summary>
    /// This interface is used to communicate the
    /// messages on the dispenser buttons to the
    /// Wombat software.
    /// </summary>
    public interface ICustomMessageHolder
    {
        /// <summary>
        /// Lookup is by the numeric message ID; check HasMessage before GetMessage.
        /// </summary>
        bool HasMessage(short messageID);
        string GetMessage(short messageID);
    }
}
