using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace DordeZo.OutlookAddin
{
    /// <summary>
    /// Shown when neither TelvaDor build is installed: it says why nothing opened and leads to
    /// the app's Store page.
    /// </summary>
    public sealed class GetTelvaDor : Form
    {
        private const string StorePage = "ms-windows-store://pdp/?PFN=" + Handoff.StoreFamily;

        public static void Offer()
        {
            // Not modal, so Outlook goes on while the window is open.
            new GetTelvaDor().Show();
        }

        private GetTelvaDor()
        {
            Text = "AllMailFound";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            var text = new Label
            {
                Text = "TelvaDor is needed to search all mail, and it is not installed on this PC.",
                AutoSize = true,
                Location = new Point(12, 12),
            };
            var get = new Button { Text = "Get TelvaDor", AutoSize = true };
            get.Click += (sender, e) => OpenStorePage();
            Controls.Add(text);
            Controls.Add(get);
            get.Location = new Point(12, text.Bottom + 12);
            ClientSize = new Size(Math.Max(text.Right, get.Right) + 12, get.Bottom + 12);
            AcceptButton = get;
        }

        private static void OpenStorePage()
        {
            // The shell opens the Store app at this page; a failed open leaves the window as it is.
            try { Process.Start(new ProcessStartInfo(StorePage) { UseShellExecute = true })?.Dispose(); }
            catch { }
        }
    }
}
