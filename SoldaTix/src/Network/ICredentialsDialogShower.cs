/*
 * Declares a credentials dialog: messages are formatted from a server and optional realm, and
 * ShowDialog returns a nullable bool, the user name by ref and the password by out.
 */
namespace SoldaTix.Network
{
    using System;

    public interface ICredentialsDialogShower
    {
        string FormatMessage(string messageFormat, string responseServer, string realm);

        string FormatMessage(string messageFormat, string responseServer);

        string CheckTarget(string target);

        string CheckCaption(string caption);

        Nullable<bool> ShowDialog(string target, string caption, string message, ref string userName, out string password);
    }
}
