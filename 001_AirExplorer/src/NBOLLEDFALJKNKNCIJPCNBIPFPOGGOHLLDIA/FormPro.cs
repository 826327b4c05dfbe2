/*
 * Defines a fixed-size dialog with an icon, a message label and an upgrade button. The constructor
 * replaces the designer's default texts with strings looked up by the keys PROREQUIRED, ONLYPRO
 * and PROUPGRADE. SetMessage can later replace the label text. Clicking the button passes a string
 * from LOBMDNPEIHNELMNAJEKLLILPNNECEJPNLECG to Process.Start.
 */
using ZALRIZO;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace NBOLLEDFALJKNKNCIJPCNBIPFPOGGOHLLDIA
{
	internal class FormPro : Form
	{
		private IContainer components;
		private Label labelPro;
		private PictureBox pictureBox;
		private Button buttonUpgrade;
		public FormPro()
		{
			InitializeComponent();
			base.Text = EMBCFFDDOBKCNAIHKNPJINOPKLLLOLNACPOO.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().NCDBKLBPMOENHIHOIIEIIOFAPKEBKCOFEBLF("PROREQUIRED");
			labelPro.Text = EMBCFFDDOBKCNAIHKNPJINOPKLLLOLNACPOO.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().NCDBKLBPMOENHIHOIIEIIOFAPKEBKCOFEBLF("ONLYPRO");
			buttonUpgrade.Text = EMBCFFDDOBKCNAIHKNPJINOPKLLLOLNACPOO.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().NCDBKLBPMOENHIHOIIEIIOFAPKEBKCOFEBLF("PROUPGRADE");
		}
		/// <summary>
		/// Call after construction; the constructor has already set the label from the ONLYPRO key,
		/// and this overwrites it.
		/// </summary>
		public void SetMessage(string message)
		{
			labelPro.Text = message;
		}
		private void buttonUpgrade_Click(object sender, EventArgs e)
		{
			// Any exception from Process.Start is discarded, so a failed start leaves the dialog
			// open with no message.
			try
			{
				Process.Start(LOBMDNPEIHNELMNAJEKLLILPNNECEJPNLECG.CBDEPKMPHALADLGANAKCFAHMFBIECGLBGLON());
			}
			catch
			{
			}
		}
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
			ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(FormPro));
			labelPro = new Label();
			pictureBox = new PictureBox();
			buttonUpgrade = new Button();
			((ISupportInitialize)pictureBox).BeginInit();
			SuspendLayout();
			labelPro.Location = new Point(50, 12);
			labelPro.Name = "labelPro";
			labelPro.Size = new Size(315, 32);
			labelPro.TabIndex = 0;
			labelPro.Text = "This feature is only available for the Pro version.";
			pictureBox.Image = CloudClient.Properties.Resources.OBEKJPFLIAJDFDFEAMKFDFICGLKJKLCGOKNG();
			pictureBox.Location = new Point(12, 12);
			pictureBox.Name = "pictureBox1";
			pictureBox.Size = new Size(32, 32);
			pictureBox.TabIndex = 1;
			pictureBox.TabStop = false;
			buttonUpgrade.Location = new Point(53, 61);
			buttonUpgrade.Name = "button1";
			buttonUpgrade.Size = new Size(241, 23);
			buttonUpgrade.TabIndex = 2;
			buttonUpgrade.Text = "Upgrade to Pro Version";
			buttonUpgrade.UseVisualStyleBackColor = true;
			buttonUpgrade.Click += buttonUpgrade_Click;
			base.AutoScaleDimensions = new SizeF(6f, 13f);
			base.AutoScaleMode = AutoScaleMode.Font;
			base.ClientSize = new Size(377, 98);
			base.Controls.Add(buttonUpgrade);
			base.Controls.Add(pictureBox);
			base.Controls.Add(labelPro);
			base.FormBorderStyle = FormBorderStyle.FixedDialog;
			base.Icon = (Icon)componentResourceManager.GetObject("$this.Icon");
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = "FormPro";
			base.StartPosition = FormStartPosition.CenterParent;
			Text = "Pro versionrequired";
			((ISupportInitialize)pictureBox).EndInit();
			ResumeLayout(false);
		}
	}
}
