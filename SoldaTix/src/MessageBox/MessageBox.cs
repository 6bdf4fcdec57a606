namespace SoldaTix.MessageBox
{
    using System.Windows;

    #region MessageBoxResult enum

    /// <summary>
    ///     Designates the result of a MessageBox message.
    /// </summary>
    public enum MessageBoxResult
    {
        /// <summary>
        ///     The dlgMsg box returns a value of Yes.
        /// </summary>
        Yes,

        /// <summary>
        ///     The dlgMsg box returns a value of No.
        /// </summary>
        No,

        /// <summary>
        ///     The dlgMsg box returns a value of OK.
        /// </summary>
        Ok,

        /// <summary>
        ///     The dlgMsg box returns a value of Cancel.
        /// </summary>
        Cancel,

        /// <summary>
        ///     The dlgMsg box returns a value of Close.
        /// </summary>
        Close,

        // Other names the callers use for the same results.
        Custom1 = Ok,
        Custom2 = Close,
        No_To_All = Close
    } ;

    #endregion

    #region MessageBoxButtons enum

    /// <summary>
    ///     Designates the buttons shown in a MessageBox message.
    /// </summary>
    public enum MessageBoxButtons
    {
        /// <summary>
        ///     The dialog box contains the buttons: Yes, No
        /// </summary>
        YesNo,

        /// <summary>
        ///     The dialog box contains the buttons: Yes, No, Cancel
        /// </summary>
        YesNoCancel,

        /// <summary>
        ///     The dialog box contains the buttons: OK, Cancel
        /// </summary>
        OkCancel,

        /// <summary>
        ///     The dialog box contains the buttons: OK, Close
        /// </summary>
        OkClose,

        /// <summary>
        ///     The dialog box contains the buttons: OK
        /// </summary>
        Ok,

        /// <summary>
        ///     The dialog box contains the buttons: Close
        /// </summary>
        Close,

        /// <summary>
        ///     The dialog box contains the buttons: Cancel
        /// </summary>
        Cancel,

        /// <summary>
        ///     The dialog box contains no buttons
        /// </summary>
        None
    }

    #endregion
}
