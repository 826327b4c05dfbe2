using System.Drawing;
using System.Windows.Forms;

// What the sync window (SyncForm, FileSync/UI/SyncConfigForm) calls and no file of the tree holds: two blank
// toolbar images and the filter dialog, written from their calls.

namespace CloudClient.Properties
{
    internal static partial class Resources
    {
        internal static Bitmap GetRefreshImage() { return Blank(16); }
        internal static Bitmap GetStartImage() { return Blank(16); }
    }
}

namespace FileSync.UI
{
    /// <summary>Edits the sync filter: one wildcard pattern a line (see PathFilter).</summary>
    internal class FilterDialog : Form
    {
        private readonly TextBox textBoxFilter = new TextBox { Multiline = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Vertical };

        public FilterDialog(string filter)
        {
            Text = Localization2.Localizer.GetInstance().Translate("FILTER");
            textBoxFilter.Text = filter;
            Button buttonOK = new Button { Text = Localization2.Localizer.GetInstance().Translate("OK"), DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Controls.Add(textBoxFilter);
            Controls.Add(buttonOK);
        }

        public string Filter
        {
            get { return textBoxFilter.Text; }
        }
    }
}
