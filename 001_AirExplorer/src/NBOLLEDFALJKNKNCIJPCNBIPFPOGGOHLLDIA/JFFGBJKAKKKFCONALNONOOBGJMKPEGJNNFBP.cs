/*
 * Shows a fixed dialog that lists each cloud provider plugin as a 48x48 icon tile and records the
 * one the user picks. The constructor builds the controls, applies two native styling calls whose
 * failures are ignored, sets a localized title, then fills the list. Releasing the mouse over an
 * item, or pressing Enter with an item selected, stores its name and closes the form. Callers then
 * read the name through MINHJGEHMEAHIHGLCNPELGOKDBBAHBLPIAHI, which gives null if the dialog
 * closed any other way. "Adrive" is shown as "Adrive Premium" and mapped back when stored.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Security.Cryptography;

namespace NBOLLEDFALJKNKNCIJPCNBIPFPOGGOHLLDIA
{
     class JFFGBJKAKKKFCONALNONOOBGJMKPEGJNNFBP : Form
	{
		private const uint LVM_SETICONSPACING = 0x1035;
		private const uint LVM_SETHOTCURSOR = 0x103E;

		public int DMOOBEHMADGGDPDPOPLIGPOFPKCLELEFLJCC(short e, short f)
		{
			// The ushort cast keeps a negative e from sign-extending into the high half; for
			// example, e=100 and f=80 give 0x00500064.
			return (ushort)e | (f << 16);
		}

		public void BDKFECHABGDEBJKCEGCCEEBJGIDDEPGJPMDF(ListView e, short f, short o)
		{
			// The packed value carries horizontal spacing f in the low word and vertical spacing o
			// in the high word.
			ZALRIZO.BMFJKKFNOPMFLPHIPEDCPHOBLLJJELHLIHME.BEHINGIJCLGAJDMGMNICFNPOJDOMBDFNKPHH(e.Handle, LVM_SETICONSPACING, IntPtr.Zero, (IntPtr)DMOOBEHMADGGDPDPOPLIGPOFPKCLELEFLJCC(f, o));
		}

		private void LoadProviders()
		{
			int i = 0;
			foreach (string key1 in ZALRIZO.KIPBINENNOAMKNNLPLBJPIMMMCAEKFECCIIF.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().Plugins.FGOAIMGGJBBCPBGIDFMMHFEPLAOFGOBMNDAE.Keys)
			{
				CloudClient.Model.ICloudProvider provider = ZALRIZO.KIPBINENNOAMKNNLPLBJPIMMMCAEKFECCIIF.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().Plugins.PHNMKGHKOHMPCAIEFHDFJKLIBLODNDGMHKHH(key1);
				if (provider != null)
				{
					imageListProviders.Images.Add(provider.Icon48x48);
					string key = key1;
					// The suffix is display-only; SetProviderName strips it back off.
					if (key == "Adrive")
					{
						key += " Premium";
					}
					ListViewItem value = new ListViewItem(key, i);

					// i advances only when an icon is added, so each item's image index matches
					// its icon even when a plugin returns no provider.
					i++;
					listViewProviders.Items.Add(value);
				}
			}
		}

		private void listViewProviders_MouseMove(object e, MouseEventArgs f)
		{
			ListViewItem itemAt_04 = listViewProviders.GetItemAt(f.X, f.Y);
			if (itemAt_04 != null)
			{
				// The underline and hand cursor are set only when the cursor is not already Hand,
				// and the previous hovered item's font is reset to Regular first.
				if (listViewProviders.Cursor!= System.Windows.Forms.Cursors.Hand)
				{
					if (hoveredItem != itemAt_04 && hoveredItem != null)
					{
						hoveredItem.Font = new Font(hoveredItem.Font, System.Drawing.FontStyle.Regular);
					}
					(listViewProviders).Cursor = Cursors.Hand;
					itemAt_04.Font = new Font(itemAt_04.Font, FontStyle.Underline);
					hoveredItem = itemAt_04;
				}
			}
			else if ((listViewProviders).Cursor != Cursors.Default)
			{
				(listViewProviders).Cursor = Cursors.Default;
			}
		}

		private void FormAddAccount_Load(object e, EventArgs f)
		{
			// Makes the list view's native hot-item cursor the hand cursor as well.
			ZALRIZO.BMFJKKFNOPMFLPHIPEDCPHOBLLJJELHLIHME.BEHINGIJCLGAJDMGMNICFNPOJDOMBDFNKPHH(listViewProviders.Handle, LVM_SETHOTCURSOR, IntPtr.Zero, Cursors.Hand.Handle);
		}

		private void listViewProviders_SelectedIndexChanged(object e, EventArgs f)
		{
		}

		private void listViewProviders_ItemSelectionChanged(object e, ListViewItemSelectionChangedEventArgs f)
		{
		}

		private void listViewProviders_MouseUp(object e, MouseEventArgs f)
		{
			ListViewItem itemAt_04 = listViewProviders.GetItemAt(f.X, f.Y);
			if (itemAt_04 != null)
			{
				SetProviderName(itemAt_04.Text);
				// The provider name is stored before Close so the caller can read it after the
				// dialog returns.
				base.Close();
			}
		}

		private void listViewProviders_KeyUp(object e, KeyEventArgs f)
		{
			// MultiSelect is off, so index 0 is the only selected item.
			if (f.KeyCode == Keys.Return && listViewProviders.SelectedItems.Count > 0)
			{
				ListViewItem listViewItem_00 = listViewProviders.SelectedItems[0];
				SetProviderName(listViewItem_00.Text);
				base.Close();
			}
		}

		protected override void Dispose(bool flag_00)
		{
			if (flag_00 && components!=null)
			{
				components.Dispose();
			}
			base.Dispose(flag_00);
		}

     public JFFGBJKAKKKFCONALNONOOBGJMKPEGJNNFBP()
      {
          CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI.FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.FHDHCNPBDGBIPPDPBNLGPPFHAEJOALEEIOCK();

          InitializeComponent();
          // Errors from these styling calls are swallowed so the dialog still opens without them.
          try
          {
              ZALRIZO.AOMMFKOBIKLAOHMCGDMAFOBGEGMGDBHDAMKB.DPBAHFKDPAADCGEOGIHGLEEKMMOJAAINJNEM(listViewProviders, true);
              ZALRIZO.BMFJKKFNOPMFLPHIPEDCPHOBLLJJELHLIHME.KPKIODLLIDBMELKFJOAEIDEEOIILBMDPLILB(listViewProviders.Handle, "explorer", null);
          }
          catch
          {
          }
          Text = ZALRIZO.EMBCFFDDOBKCNAIHKNPJINOPKLLLOLNACPOO.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().NCDBKLBPMOENHIHOIIEIIOFAPKEBKCOFEBLF("REGISTERACCOUNT");
          LoadProviders();
      }

		private string providerName;
        private ListViewItem hoveredItem;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ListView listViewProviders;
        private System.Windows.Forms.ImageList imageListProviders;

public string MINHJGEHMEAHIHGLCNPELGOKDBBAHBLPIAHI()
		{
			return providerName;
		}

		private void SetProviderName(string e)
		{
			// Reverses the display suffix added in LoadProviders.
			if (e == "Adrive Premium")
			{
				providerName = "Adrive";
			}
			else
			{
				providerName = e;
			}
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(JFFGBJKAKKKFCONALNONOOBGJMKPEGJNNFBP));
			this.listViewProviders = new System.Windows.Forms.ListView();
			this.imageListProviders = new System.Windows.Forms.ImageList(this.components);
			this.SuspendLayout();
			// 
			// listView1
			// 
			this.listViewProviders.Activation = System.Windows.Forms.ItemActivation.OneClick;
			this.listViewProviders.Cursor = System.Windows.Forms.Cursors.Arrow;
			this.listViewProviders.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listViewProviders.LargeImageList = this.imageListProviders;
			this.listViewProviders.Location = new System.Drawing.Point(0, 0);
			this.listViewProviders.MultiSelect = false;
			this.listViewProviders.Name = "listView1";
			this.listViewProviders.Size = new System.Drawing.Size(679, 324);
			this.listViewProviders.TabIndex = 0;
			this.listViewProviders.UseCompatibleStateImageBehavior = false;
			this.listViewProviders.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.listViewProviders_ItemSelectionChanged);
			this.listViewProviders.SelectedIndexChanged += new System.EventHandler(this.listViewProviders_SelectedIndexChanged);
			this.listViewProviders.KeyUp += new System.Windows.Forms.KeyEventHandler(this.listViewProviders_KeyUp);
			this.listViewProviders.MouseMove += new System.Windows.Forms.MouseEventHandler(this.listViewProviders_MouseMove);
			this.listViewProviders.MouseUp += new System.Windows.Forms.MouseEventHandler(this.listViewProviders_MouseUp);
			// 
			// imageList1
			// 
			this.imageListProviders.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.imageListProviders.ImageSize = new System.Drawing.Size(48, 48);
			this.imageListProviders.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// FormAddAccount
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(679, 324);
			this.Controls.Add(this.listViewProviders);
			this.DoubleBuffered = true;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "FormAddAccount";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Add Account";
			this.Load += new System.EventHandler(this.FormAddAccount_Load);
			this.ResumeLayout(false);

		}

		#endregion
	}
}
