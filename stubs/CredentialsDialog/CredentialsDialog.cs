// Stand-in for the Windows credentials prompt (CredentialsDialog, a wrapper of credui.dll
// CredUIPromptForCredentials): a plain WinForms dialog with the caption and message given, asking
// for a user name and password. It stores no credentials, so it is always displayed, offers no
// certificates and never persists what is entered.
using System.Windows.Forms;

namespace SoldaTix.Network
{
    public class CredentialsDialog
    {
        private readonly string _target;
        private readonly string _caption;
        private readonly string _message;

        public CredentialsDialog(string target, string caption, string message)
        {
            _target = target;
            _caption = caption;
            _message = message;
        }

        public bool AlwaysDisplay { get; set; }

        public bool ExcludeCertificates { get; set; }

        public bool Persist { get; set; }

        public string Name { get; private set; }

        public string Password { get; private set; }

        /// <summary>
        /// True when the user confirms, false when the dialog is cancelled.
        /// </summary>
        public bool? Show(string name)
        {
            using (var form = new Form { Text = _caption, FormBorderStyle = FormBorderStyle.FixedDialog, MinimizeBox = false, MaximizeBox = false, StartPosition = FormStartPosition.CenterScreen, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink })
            {
                var layout = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(10) };
                var nameBox = new TextBox { Text = name ?? "", Width = 260 };
                var passwordBox = new TextBox { UseSystemPasswordChar = true, Width = 260 };
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
                layout.Controls.AddRange(new Control[] {
                    new Label { Text = _message, AutoSize = true, MaximumSize = new System.Drawing.Size(260, 0) },
                    new Label { Text = _target, AutoSize = true },
                    new Label { Text = "User name:", AutoSize = true }, nameBox,
                    new Label { Text = "Password:", AutoSize = true }, passwordBox,
                    ok, cancel });
                form.Controls.Add(layout);
                form.AcceptButton = ok;
                form.CancelButton = cancel;

                if (form.ShowDialog() != DialogResult.OK)
                {
                    return false;
                }
                Name = nameBox.Text;
                Password = passwordBox.Text;
                return true;
            }
        }
    }
}
