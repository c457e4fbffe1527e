/*
 * A fixed-size dialog whose three check boxes are public fields, so a caller fills and reads them
 * directly, with OK and Cancel buttons that close it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace VALLAREN.OutlookQuickTask
{
    /// <summary>
    /// The /settings dialog. DoSettingsDialog fills the check boxes and saves them when OK closes it.
    /// </summary>
    class SettingsForm : Form
    {
        public CheckBox cbBeeps = new CheckBox { Text = "Beeps", Location = new Point(12, 12), AutoSize = true };
        public CheckBox cbConfirmationDialogs = new CheckBox { Text = "Confirmation dialogs", Location = new Point(12, 40), AutoSize = true };
        public CheckBox cbSlashesOptional = new CheckBox { Text = "Slashes optional", Location = new Point(12, 68), AutoSize = true };

        public SettingsForm()
        {
            Text = "OutlookQuickTask settings";
            ClientSize = new Size(280, 136);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(112, 100) };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(193, 100) };
            // Return acts as OK and Escape as Cancel, each closing with that button's
            // DialogResult.
            AcceptButton = ok;
            CancelButton = cancel;
            // Controls added in this order also get this Tab order, so from Beeps two Tabs reach
            // Slashes optional.
            Controls.AddRange(new Control[] { cbBeeps, cbConfirmationDialogs, cbSlashesOptional, ok, cancel });
        }
    }
}
