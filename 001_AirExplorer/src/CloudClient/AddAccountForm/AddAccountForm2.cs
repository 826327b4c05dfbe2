/*
 * Shows a dialog listing one large-icon entry per loaded provider plugin and records which one the
 * user picks by click or Enter. LoadProviders fills the image list and the list view in step, so
 * each item's image index matches its icon's position. SelectProvider either stores the choice and
 * closes the form, or, for one provider without a license, opens a separate dialog and keeps this
 * one open. Callers read the result through GetSelectedProvider after the dialog closes; it stays
 * null if the form closed without a pick.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using AirExplorer.Core;
using CloudClient.Model;
using Localization2;

namespace CloudClient.AddAccountForm
{
    internal class AddAccountForm2 : Form
    {
        /// <summary>
        /// Plugin key of the chosen provider; null until SelectProvider stores one.
        /// </summary>
        private string selectedProvider;

        /// <summary>
        /// Item currently drawn underlined, kept so its font can be reset when another item takes
        /// the underline.
        /// </summary>
        private ListViewItem hoveredItem;

        public string GetSelectedProvider()
        {
            return selectedProvider;
        }

        /// <summary>
        /// Maps the suffixed label that LoadProviders shows back to the plugin key; any other label
        /// already is the key.
        /// </summary>
        private void SetSelectedProvider(string provider)
        {
            if (provider == "Adrive Premium")
            {
                selectedProvider = "Adrive";
            }
            else
            {
                selectedProvider = provider;
            }
        }

        public AddAccountForm2()
        {
            InitializeComponent();
            // Styling the list is cosmetic, so any failure here is ignored and the form still
            // loads.
            try
            {
                ImageLoader.SetDoubleBuffered(listViewProviders, true);
                AirExplorer.NativeMethods.SetWindowTheme(listViewProviders.Handle, "explorer", null);
            }
            catch
            {
            }
            Text = Localizer.GetInstance().Translate("REGISTERACCOUNT");
            LoadProviders();
        }

        /// <summary>
        /// Packs low into the lower 16 bits and high into the upper 16; the ushort cast stops a
        /// negative low from sign-extending, so low = -1, high = 2 gives 65535 | 131072 = 196607.
        /// </summary>
        public int MakeLong(short low, short high)
        {
            return (ushort)low | high << 16;
        }

        public void SetIconSpacing(ListView listView, short cx, short cy)
        {
            AirExplorer.NativeMethods.SendMessage(listView.Handle, 4149u, IntPtr.Zero, (IntPtr)MakeLong(cx, cy));
        }

        private void LoadProviders()
        {
            // num counts only providers that were created, so each item's image index stays equal
            // to its icon's position even when a plugin key yields no provider.
            int num = 0;
            foreach (string key in Kernel.Instance.Plugins.Plugins.Keys)
            {
                ICloudProvider cloudProvider = Kernel.Instance.Plugins.CreateProvider(key);
                if (cloudProvider != null)
                {
                    imageListProviders.Images.Add(cloudProvider.Icon48x48);
                    string text = key;
                    if (text == "Adrive")
                    {
                        text += " Premium";
                    }
                    ListViewItem value = new ListViewItem(text, num);
                    num++;
                    listViewProviders.Items.Add(value);
                }
            }
        }

        private void ListViewProviders_MouseMove(object sender, MouseEventArgs e)
        {
            ListViewItem itemAt = listViewProviders.GetItemAt(e.X, e.Y);
            if (itemAt != null)
            {
                // The hand cursor doubles as a flag: the underline swap runs only when the pointer
                // enters an item from empty space, so moving straight from one item to the next
                // keeps the first one underlined.
                if (listViewProviders.Cursor != Cursors.Hand)
                {
                    if (hoveredItem != itemAt && hoveredItem != null)
                    {
                        hoveredItem.Font = new Font(hoveredItem.Font, FontStyle.Regular);
                    }
                    listViewProviders.Cursor = Cursors.Hand;
                    itemAt.Font = new Font(itemAt.Font, FontStyle.Underline);
                    hoveredItem = itemAt;
                }
            }
            else if (listViewProviders.Cursor != Cursors.Default)
            {
                listViewProviders.Cursor = Cursors.Default;
            }
        }

        private void AddAccountForm2_Load(object sender, EventArgs e)
        {
            AirExplorer.NativeMethods.SendMessage(listViewProviders.Handle, 4158u, IntPtr.Zero, Cursors.Hand.Handle);
        }

        private void ListViewProviders_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void ListViewProviders_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
        }

        private void SelectProvider(string provider)
        {
            // Without a license this provider opens a separate dialog instead, and the form stays
            // open with nothing selected.
            if (provider == "OneDrive For Business" && !LicenseChecker.IsLicensed())
            {
                Renci.Schemes.ServiceRequest businessAccountDialog = new Renci.Schemes.ServiceRequest();
                businessAccountDialog.ShowDialog();
                businessAccountDialog.Dispose();
            }
            else
            {
                SetSelectedProvider(provider);
                Close();
            }
        }

        private void ListViewProviders_MouseUp(object sender, MouseEventArgs e)
        {
            // A click on empty space selects nothing.
            ListViewItem itemAt = listViewProviders.GetItemAt(e.X, e.Y);
            if (itemAt != null)
            {
                SelectProvider(itemAt.Text);
            }
        }

        private void ListViewProviders_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter acts on the first selected item; MultiSelect is off, so there is at most one.
            if (e.KeyCode == Keys.Return && listViewProviders.SelectedItems.Count > 0)
            {
                ListViewItem listViewItem = listViewProviders.SelectedItems[0];
                SelectProvider(listViewItem.Text);
            }
        }

        private IContainer components;

        private ListView listViewProviders;

        private ImageList imageListProviders;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AddAccountForm2));
            listViewProviders = new ListView();
            imageListProviders = new ImageList(components);
            SuspendLayout();
            listViewProviders.Activation = ItemActivation.OneClick;
            listViewProviders.Cursor = Cursors.Arrow;
            listViewProviders.Dock = DockStyle.Fill;
            listViewProviders.LargeImageList = imageListProviders;
            listViewProviders.Location = new Point(0, 0);
            listViewProviders.MultiSelect = false;
            listViewProviders.Name = "listView1";
            listViewProviders.Size = new Size(679, 421);
            listViewProviders.TabIndex = 0;
            listViewProviders.UseCompatibleStateImageBehavior = false;
            listViewProviders.ItemSelectionChanged += new ListViewItemSelectionChangedEventHandler(ListViewProviders_ItemSelectionChanged);
            listViewProviders.SelectedIndexChanged += new EventHandler(ListViewProviders_SelectedIndexChanged);
            listViewProviders.KeyUp += new KeyEventHandler(ListViewProviders_KeyUp);
            listViewProviders.MouseMove += new MouseEventHandler(ListViewProviders_MouseMove);
            listViewProviders.MouseUp += new MouseEventHandler(ListViewProviders_MouseUp);
            imageListProviders.ColorDepth = ColorDepth.Depth32Bit;
            imageListProviders.ImageSize = new Size(48, 48);
            imageListProviders.TransparentColor = Color.Transparent;
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(679, 421);
            Controls.Add(listViewProviders);
            DoubleBuffered = true;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Icon = (Icon)resources.GetObject("$this.Icon");
            Name = "FormAddAccount";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Add Account";
            Load += new EventHandler(AddAccountForm2_Load);
            ResumeLayout(false);
        }
    }
}
