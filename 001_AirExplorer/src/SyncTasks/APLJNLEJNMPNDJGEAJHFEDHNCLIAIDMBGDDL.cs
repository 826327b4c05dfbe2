/*
 * Lets the user pick a synchronization compare mode and shows, for that mode, a description and
 * the action taken in four cases: an item only on the left, an item only on the right, the left
 * newer, and the right newer. Initialize must run before the form is shown, since it alone fills
 * the four combo boxes and then displays and selects the mode passed in. A radio click swaps
 * CompareMode for a new instance of the matching type and redisplays its settings. OK rebuilds a
 * customized mode from the combo texts, and the caller reads CompareMode after the dialog closes.
 */
#pragma warning disable
using System;
using System.Windows.Forms;
using Microsoft.Win32;

namespace SyncTasks
{
	internal partial class APLJNLEJNMPNDJGEAJHFEDHNCLIAIDMBGDDL : Form
	{
		/// <summary>
		/// The dialog's result. Clicks assign new objects to it rather than change the one given to
		/// Initialize, so callers must read this field instead of keeping their own reference.
		/// </summary>
		internal KFKENDCJIIOPFPOCMAOIPDLOOELJNMDCGADL CompareMode;

		// Initializing

		public APLJNLEJNMPNDJGEAJHFEDHNCLIAIDMBGDDL()
		{
			CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI.FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.FHDHCNPBDGBIPPDPBNLGPPFHAEJOALEEIOCK();
			InitializeComponent();

			// Runs after InitializeComponent because it overwrites the captions the designer sets.
			ApplyLanguage();
		}

		private void ApplyLanguage()
		{
			// The title joins two looked-up strings with " - ". Every other caption is one lookup
			// by key.
			Text = ZALRIZO.EMBCFFDDOBKCNAIHKNPJINOPKLLLOLNACPOO.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().NCDBKLBPMOENHIHOIIEIIOFAPKEBKCOFEBLF("SYNCHRONIZE") + " - " + ZALRIZO.EMBCFFDDOBKCNAIHKNPJINOPKLLLOLNACPOO.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().NCDBKLBPMOENHIHOIIEIIOFAPKEBKCOFEBLF("OPTIONS");
			buttonCancel.Text = ZALRIZO.EMBCFFDDOBKCNAIHKNPJINOPKLLLOLNACPOO.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().NCDBKLBPMOENHIHOIIEIIOFAPKEBKCOFEBLF("CANCEL");
			buttonOK.Text = ZALRIZO.EMBCFFDDOBKCNAIHKNPJINOPKLLLOLNACPOO.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().NCDBKLBPMOENHIHOIIEIIOFAPKEBKCOFEBLF("OK");
			labelOnlyLeft.Text = ZALRIZO.EMBCFFDDOBKCNAIHKNPJINOPKLLLOLNACPOO.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().NCDBKLBPMOENHIHOIIEIIOFAPKEBKCOFEBLF("ONLYLEFT");
			labelOnlyRight.Text = ZALRIZO.EMBCFFDDOBKCNAIHKNPJINOPKLLLOLNACPOO.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().NCDBKLBPMOENHIHOIIEIIOFAPKEBKCOFEBLF("ONLYRIGHT");
			labelLeftNewer.Text = ZALRIZO.EMBCFFDDOBKCNAIHKNPJINOPKLLLOLNACPOO.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().NCDBKLBPMOENHIHOIIEIIOFAPKEBKCOFEBLF("LEFTNEWER");
			labelRightNewer.Text = ZALRIZO.EMBCFFDDOBKCNAIHKNPJINOPKLLLOLNACPOO.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().NCDBKLBPMOENHIHOIIEIIOFAPKEBKCOFEBLF("RIGHTNEWER");
			radioButtonMirror.Text = ZALRIZO.EMBCFFDDOBKCNAIHKNPJINOPKLLLOLNACPOO.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().NCDBKLBPMOENHIHOIIEIIOFAPKEBKCOFEBLF("MIRROR");
			radioButtonMirrorUpdate.Text = ZALRIZO.EMBCFFDDOBKCNAIHKNPJINOPKLLLOLNACPOO.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().NCDBKLBPMOENHIHOIIEIIOFAPKEBKCOFEBLF("MIRRORUPDATE");
			radioButtonUpdate.Text = ZALRIZO.EMBCFFDDOBKCNAIHKNPJINOPKLLLOLNACPOO.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().NCDBKLBPMOENHIHOIIEIIOFAPKEBKCOFEBLF("UPDATE");
			radioButtonBidirectional.Text = ZALRIZO.EMBCFFDDOBKCNAIHKNPJINOPKLLLOLNACPOO.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().NCDBKLBPMOENHIHOIIEIIOFAPKEBKCOFEBLF("BIDIRECTIONAL");
			radioButtonCustomized.Text = ZALRIZO.EMBCFFDDOBKCNAIHKNPJINOPKLLLOLNACPOO.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().NCDBKLBPMOENHIHOIIEIIOFAPKEBKCOFEBLF("CUSTOM");
		}

		internal void Initialize(KFKENDCJIIOPFPOCMAOIPDLOOELJNMDCGADL e)
		{
			// A null mode falls back to the same type that the Mirror button (Tag "0") creates, so
			// Mirror is preselected.
			if (e == null) {
				e = new NCFFGGICFKIPFAJGBBEGNIPPDIBPIJGHDMCI();
			}
			CompareMode = e;

			// The combos must be filled before ShowModeSettings, because SelectedItem can only
			// select an entry already in the list. Items.Add appends, so a second call to
			// Initialize would list every action twice.
			FillComboBoxes();
			ShowModeSettings();
			// Setting Checked in code does not raise Click, so selecting the button here leaves
			// the given CompareMode in place.
			SelectModeRadioButton();
		}

		/// <summary>
		/// Set the current compare mode to the radio button.
		/// </summary>
		private void SelectModeRadioButton()
		{
			if (CompareMode is NCFFGGICFKIPFAJGBBEGNIPPDIBPIJGHDMCI) {
				radioButtonMirror.Checked = true;
				return;
			}
			if (CompareMode is DBADEGBLECFELJGNPNCFENONNNFKBEIHIAKG) {
				radioButtonMirrorUpdate.Checked = true;
				return;
			}
			if (CompareMode is FGPCAPKJPBKAMPIKLPNPPIFMHCLAEAIGBLED) {
				radioButtonUpdate.Checked = true;
				return;
			}
			if (CompareMode is JPIMLHBLLKHMABDBPIGKCJHGINGJIMCBDDDC) {
				radioButtonBidirectional.Checked = true;
				return;
			}
			if (CompareMode is MMBKANPLMPAAFPGAKEKFJFJCOMJCBFFGDNJC) {
				radioButtonCustomized.Checked = true;
				return;
			}
		}

		private void FillComboBoxes()
		{
			// Each row offers three actions. Only-left offers copy to right, skip or delete left;
			// only-right offers copy to left, skip or delete right; both newer rows offer copy to
			// right, skip or copy to left. The strings come from the same conversion used in
			// ShowModeSettings, and buttonOK_Click converts them back.
			comboBoxOnlyLeft.Items.Add(ZALRIZO.LOBMDNPEIHNELMNAJEKLLILPNNECEJPNLECG.AHMOFCLLFCLEOMEMOPNIPOOADHLNOADLNJDL(ABCGFEKDNDJKDDLAIBBEBCBHECOMFEDAAMIK.CopyToRight));
			comboBoxOnlyLeft.Items.Add(ZALRIZO.LOBMDNPEIHNELMNAJEKLLILPNNECEJPNLECG.AHMOFCLLFCLEOMEMOPNIPOOADHLNOADLNJDL(ABCGFEKDNDJKDDLAIBBEBCBHECOMFEDAAMIK.Skip));
			comboBoxOnlyLeft.Items.Add(ZALRIZO.LOBMDNPEIHNELMNAJEKLLILPNNECEJPNLECG.AHMOFCLLFCLEOMEMOPNIPOOADHLNOADLNJDL(ABCGFEKDNDJKDDLAIBBEBCBHECOMFEDAAMIK.DeleteLeft));

			comboBoxOnlyRight.Items.Add(ZALRIZO.LOBMDNPEIHNELMNAJEKLLILPNNECEJPNLECG.AHMOFCLLFCLEOMEMOPNIPOOADHLNOADLNJDL(ABCGFEKDNDJKDDLAIBBEBCBHECOMFEDAAMIK.CopyToLeft));
			comboBoxOnlyRight.Items.Add(ZALRIZO.LOBMDNPEIHNELMNAJEKLLILPNNECEJPNLECG.AHMOFCLLFCLEOMEMOPNIPOOADHLNOADLNJDL(ABCGFEKDNDJKDDLAIBBEBCBHECOMFEDAAMIK.Skip));
			comboBoxOnlyRight.Items.Add(ZALRIZO.LOBMDNPEIHNELMNAJEKLLILPNNECEJPNLECG.AHMOFCLLFCLEOMEMOPNIPOOADHLNOADLNJDL(ABCGFEKDNDJKDDLAIBBEBCBHECOMFEDAAMIK.DeleteRight));

			comboBoxLeftNewer.Items.Add(ZALRIZO.LOBMDNPEIHNELMNAJEKLLILPNNECEJPNLECG.AHMOFCLLFCLEOMEMOPNIPOOADHLNOADLNJDL(ABCGFEKDNDJKDDLAIBBEBCBHECOMFEDAAMIK.CopyToRight));
			comboBoxLeftNewer.Items.Add(ZALRIZO.LOBMDNPEIHNELMNAJEKLLILPNNECEJPNLECG.AHMOFCLLFCLEOMEMOPNIPOOADHLNOADLNJDL(ABCGFEKDNDJKDDLAIBBEBCBHECOMFEDAAMIK.Skip));
			comboBoxLeftNewer.Items.Add(ZALRIZO.LOBMDNPEIHNELMNAJEKLLILPNNECEJPNLECG.AHMOFCLLFCLEOMEMOPNIPOOADHLNOADLNJDL(ABCGFEKDNDJKDDLAIBBEBCBHECOMFEDAAMIK.CopyToLeft));

			comboBoxRightNewer.Items.Add(ZALRIZO.LOBMDNPEIHNELMNAJEKLLILPNNECEJPNLECG.AHMOFCLLFCLEOMEMOPNIPOOADHLNOADLNJDL(ABCGFEKDNDJKDDLAIBBEBCBHECOMFEDAAMIK.CopyToRight));
			comboBoxRightNewer.Items.Add(ZALRIZO.LOBMDNPEIHNELMNAJEKLLILPNNECEJPNLECG.AHMOFCLLFCLEOMEMOPNIPOOADHLNOADLNJDL(ABCGFEKDNDJKDDLAIBBEBCBHECOMFEDAAMIK.Skip));
			comboBoxRightNewer.Items.Add(ZALRIZO.LOBMDNPEIHNELMNAJEKLLILPNNECEJPNLECG.AHMOFCLLFCLEOMEMOPNIPOOADHLNOADLNJDL(ABCGFEKDNDJKDDLAIBBEBCBHECOMFEDAAMIK.CopyToLeft));
		}

		/// <summary>
		/// Set the control's data to it.
		/// </summary>
		private void ShowModeSettings()
		{
			labelDescription.Text = CompareMode.GFEGDBKGBPFKDHAAPOMFPCLOBLDJFHEDNMEE;

			// Only the customized type makes the combos editable. Other modes display their fixed
			// actions read-only.
			bool enabled = CompareMode is MMBKANPLMPAAFPGAKEKFJFJCOMJCBFFGDNJC;
			comboBoxLeftNewer.Enabled = comboBoxRightNewer.Enabled = comboBoxOnlyRight.Enabled = comboBoxOnlyLeft.Enabled = enabled;

			comboBoxLeftNewer.SelectedItem = ZALRIZO.LOBMDNPEIHNELMNAJEKLLILPNNECEJPNLECG.AHMOFCLLFCLEOMEMOPNIPOOADHLNOADLNJDL(CompareMode.OBJIJNMAJEMBHCPDJAANBCBKJMANELMPPLOO);
			comboBoxRightNewer.SelectedItem = ZALRIZO.LOBMDNPEIHNELMNAJEKLLILPNNECEJPNLECG.AHMOFCLLFCLEOMEMOPNIPOOADHLNOADLNJDL(CompareMode.HCLFKAOIECMBJEBGLDHBKPHMNHLEGDJICEJL);
			comboBoxOnlyRight.SelectedItem = ZALRIZO.LOBMDNPEIHNELMNAJEKLLILPNNECEJPNLECG.AHMOFCLLFCLEOMEMOPNIPOOADHLNOADLNJDL(CompareMode.BCAEOHDAEGKFICOEEIJLBCDMJNIAFCDHIEGH);
			comboBoxOnlyLeft.SelectedItem = ZALRIZO.LOBMDNPEIHNELMNAJEKLLILPNNECEJPNLECG.AHMOFCLLFCLEOMEMOPNIPOOADHLNOADLNJDL(CompareMode.HKKGMPFJFHLEJGMPPAEFLBOHAKFNBGIJIACH);
		}

		/// <summary>
		/// The handler after press the cancel button.
		/// </summary>
		private void buttonCancel_Click(object e, EventArgs f)
		{
			// Closing here leaves any mode chosen by radio clicks in CompareMode. Callers should
			// check the Cancel DialogResult, which the designer gives this button, before using
			// the field.
			Close();
		}

		/// <summary>
		/// The handler after press one of the radio button.
		/// </summary>
		private void radioButtonMode_Click(object e, EventArgs f)
		{
			// The Tags "0" to "4" come from the designer, in button order Mirror to Customized.
			// Any other Tag leaves CompareMode unchanged but still redisplays it.
			switch ((string) ((RadioButton) e).Tag) {
				case "0":
					CompareMode = new NCFFGGICFKIPFAJGBBEGNIPPDIBPIJGHDMCI();
					break;
				case "1":
					CompareMode = new DBADEGBLECFELJGNPNCFENONNNFKBEIHIAKG();
					break;
				case "2":
					CompareMode = new FGPCAPKJPBKAMPIKLPNPPIFMHCLAEAIGBLED();
					break;
				case "3":
					CompareMode = new JPIMLHBLLKHMABDBPIGKCJHGINGJIMCBDDDC();
					break;
				case "4":
					CompareMode = new MMBKANPLMPAAFPGAKEKFJFJCOMJCBFFGDNJC();
					break;
			}
			// The combos are reloaded from the fresh instance. Switching back to Customized
			// therefore shows that type's defaults and drops earlier combo choices.
			ShowModeSettings();
		}

		/// <summary>
		/// The handler after press the OK button.
		/// </summary>
		private void buttonOK_Click(object e, EventArgs f)
		{
			// Only Customized reads the combos. Each combo's text, one of its listed strings
			// because the boxes are DropDownList, is turned back into an action. Other modes keep
			// the instance created by a click or passed to Initialize.
			if (radioButtonCustomized.Checked) {
				CompareMode = new MMBKANPLMPAAFPGAKEKFJFJCOMJCBFFGDNJC();
				CompareMode.OBJIJNMAJEMBHCPDJAANBCBKJMANELMPPLOO = ZALRIZO.LOBMDNPEIHNELMNAJEKLLILPNNECEJPNLECG.EJPKMGNNIMJFOLAGHFGONDBPBADAMCPFJBCA(comboBoxLeftNewer.Text);
				CompareMode.HCLFKAOIECMBJEBGLDHBKPHMNHLEGDJICEJL = ZALRIZO.LOBMDNPEIHNELMNAJEKLLILPNNECEJPNLECG.EJPKMGNNIMJFOLAGHFGONDBPBADAMCPFJBCA(comboBoxRightNewer.Text);
				CompareMode.BCAEOHDAEGKFICOEEIJLBCDMJNIAFCDHIEGH = ZALRIZO.LOBMDNPEIHNELMNAJEKLLILPNNECEJPNLECG.EJPKMGNNIMJFOLAGHFGONDBPBADAMCPFJBCA(comboBoxOnlyRight.Text);
				CompareMode.HKKGMPFJFHLEJGMPPAEFLBOHAKFNBGIJIACH = ZALRIZO.LOBMDNPEIHNELMNAJEKLLILPNNECEJPNLECG.EJPKMGNNIMJFOLAGHFGONDBPBADAMCPFJBCA(comboBoxOnlyLeft.Text);
			}
			// The designer sets DialogResult.OK on this button, which tells the caller to accept
			// CompareMode.
			Close();
		}

		/// <summary>
		/// Clean the managed resources.
		/// </summary>
		protected override void Dispose(bool e)
		{
			// The components container is released only when disposing is true, that is, on an
			// explicit Dispose and not from the finalizer.
			if (e && components != null)
				components.Dispose();

			base.Dispose(e);
		}
	}
}
