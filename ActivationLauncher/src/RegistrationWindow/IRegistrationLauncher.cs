namespace ActivationLauncher.RegistrationWindow {
    /// <summary>
    /// Asks for the customer's registration details. isCanceled is true when the user closes the
    /// dialog without confirming.
    /// </summary>
    public interface IRegistrationLauncher {
        /// <summary>
        /// Also offers to stop showing the dialog before activation.
        /// </summary>
        IUserRegistrationInfo ShowRegistrationDialog(out bool isCanceled);

        IUserRegistrationInfo ShowRegistrationDialogOnly(out bool isCanceled);
    }
}
