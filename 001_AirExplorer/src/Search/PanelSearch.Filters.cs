using System;
using System.Windows.Forms;
using AirExplorer.Lists;
using AirExplorer.Properties;
using CloudClient.Model;
using Localization2;
using Renci.Consumers;

namespace CloudClient.PanelSearch
{
    /// <summary>
    /// The search view's date, type and size filters, from the other version's search view (Renci/Common/CallbackStrategy,
    /// on hub classes that exist nowhere): a drop-down button each on the tool strip, whose Tag is what the search
    /// handler filters by: the range chosen, or what the Custom entry's dialog gave (a DateTime?[] {from, to}, an
    /// extension string ".jpg..png", a long?[] {min, max}).
    /// </summary>
    public partial class SearchPanel
    {
        ToolStripDropDownButton toolStripDropDownButtonDate = new ToolStripDropDownButton();
        ToolStripDropDownButton toolStripDropDownButtonType = new ToolStripDropDownButton();
        ToolStripDropDownButton toolStripDropDownButtonSize = new ToolStripDropDownButton();

        private void AddFilters()
        {
            toolStripDropDownButtonDate.Image = IconProvider.GetIconFromName("searchdate16x16.png", 16, this, null);
            toolStripDropDownButtonSize.Image = IconProvider.GetIconFromName("searchsize16x16.png", 16, this, null);
            toolStripDropDownButtonType.Image = IconProvider.GetIconFromName("searchtype16x16.png", 16, this, null);
            toolStrip1.Items.AddRange(new ToolStripItem[] { toolStripDropDownButtonDate, toolStripDropDownButtonType, toolStripDropDownButtonSize });
            AddRanges(toolStripDropDownButtonDate, "DATE", SearchHandler.DateRanges.All, DateClick);
            AddRanges(toolStripDropDownButtonSize, "SIZE", SearchHandler.SizeRanges.All, SizeClick);
            AddRanges(toolStripDropDownButtonType, "TYPE", SearchHandler.TypeRanges.All, TypeClick);
        }

        private void AddRanges(ToolStripDropDownButton button, string key, Enum all, EventHandler click)
        {
            button.Tag = all;
            button.Text = Localizer.GetInstance().Translate(key);
            foreach (Enum range in Enum.GetValues(all.GetType()))
            {
                ToolStripMenuItem item = new ToolStripMenuItem(Localizer.GetInstance().Translate(range.ToString().ToUpper()));
                item.Tag = range;
                item.Click += click;
                button.DropDownItems.Add(item);
            }
        }

        private void TypeClick(object sender, EventArgs e)
        {
            var type = (SearchHandler.TypeRanges)(sender as ToolStripMenuItem).Tag;
            if (type == SearchHandler.TypeRanges.All)
            {
                toolStripDropDownButtonType.Tag = (sender as ToolStripMenuItem).Tag;
                toolStripDropDownButtonType.Text = Localizer.GetInstance().Translate("TYPE");
            }
            else if (type == SearchHandler.TypeRanges.Custom)
            {
                using (FormExtensionsRangeSelect typeDialog = new FormExtensionsRangeSelect(toolStripDropDownButtonType.Tag as string))
                {
                    if (typeDialog.ShowDialog() == DialogResult.OK)
                    {
                        if (!String.IsNullOrEmpty(typeDialog.GetExtensions()))
                        {
                            // A list of extensions like "jpg, png" becomes ".jpg..png".
                            toolStripDropDownButtonType.Tag = "." + typeDialog.GetExtensions().Replace(",", ".").Replace(" ", ".");
                            toolStripDropDownButtonType.Text = (sender as ToolStripMenuItem).Text;
                        }
                        else
                        {
                            toolStripDropDownButtonType.Tag = SearchHandler.TypeRanges.All;
                            toolStripDropDownButtonType.Text = Localizer.GetInstance().Translate("TYPE");
                        }
                    }
                }
            }
            else
            {
                toolStripDropDownButtonType.Tag = (sender as ToolStripMenuItem).Tag;
                toolStripDropDownButtonType.Text = (sender as ToolStripMenuItem).Text;
            }
        }

        private void SizeClick(object sender, EventArgs e)
        {
            toolStripDropDownButtonSize.Tag = (sender as ToolStripMenuItem).Tag;
            if ((SearchHandler.SizeRanges)(sender as ToolStripMenuItem).Tag == SearchHandler.SizeRanges.All)
            {
                toolStripDropDownButtonSize.Text = Localizer.GetInstance().Translate("SIZE");
                return;
            }
            using (FormSizeRangeSelect sizeDialog = new FormSizeRangeSelect())
            {
                if (sizeDialog.ShowDialog() == DialogResult.OK)
                {
                    long? min = sizeDialog.GetMinimumSize();
                    long? max = sizeDialog.GetMaximumSize();
                    // Both ends empty means no limit.
                    toolStripDropDownButtonSize.Tag = min == null && max == null ? (object)SearchHandler.SizeRanges.All : new long?[] { min, max };
                    toolStripDropDownButtonSize.Text = min == null && max == null ? Localizer.GetInstance().Translate("SIZE")
                        : max == null ? Localizer.GetInstance().TranslateFormat("LARGERTHAN", AppInfo.FormatSize(min.Value))
                        : min == null ? Localizer.GetInstance().TranslateFormat("SMALLERTHAN", AppInfo.FormatSize(max.Value))
                        : AppInfo.FormatSize(min.Value) + " - " + AppInfo.FormatSize(max.Value);
                }
            }
        }

        private void DateClick(object sender, EventArgs e)
        {
            if ((SearchHandler.DateRanges)(sender as ToolStripMenuItem).Tag == SearchHandler.DateRanges.All)
            {
                toolStripDropDownButtonDate.Text = Localizer.GetInstance().Translate("DATE");
                toolStripDropDownButtonDate.Tag = (sender as ToolStripMenuItem).Tag;
                return;
            }
            // Reopening Custom seeds the dialog with the previously chosen {from, to} dates.
            DateTime?[] dates = toolStripDropDownButtonDate.Tag as DateTime?[] ?? new DateTime?[2];
            using (FormDateRangeSelect dateDialog = new FormDateRangeSelect(dates[0], dates[1]))
            {
                if (dateDialog.ShowDialog() == DialogResult.OK)
                {
                    DateTime? min = dateDialog.SearchAdapter();
                    DateTime? max = dateDialog.PopAdapter();
                    toolStripDropDownButtonDate.Tag = min == null && max == null ? (object)SearchHandler.DateRanges.All : new DateTime?[] { min, max };
                    toolStripDropDownButtonDate.Text = min == null && max == null ? Localizer.GetInstance().Translate("DATE")
                        : max == null ? Localizer.GetInstance().TranslateFormat("AFTER", min.Value.ToShortDateString())
                        : min == null ? Localizer.GetInstance().TranslateFormat("BEFORE", max.Value.ToShortDateString())
                        : min.Value.ToShortDateString() + " - " + max.Value.ToShortDateString();
                }
            }
        }
    }
}
