/*
 * Edits the display name and description of one cloud account in a modal dialog. SetAccount must
 * be called before the dialog is shown: it keeps the account, fills in translated captions and the
 * four text boxes, and shows the Parameters button only when a provider built for the account
 * reports the EditParameters feature. OK writes the two editable boxes straight back into that
 * same account object and closes with DialogResult.OK, while Cancel or Escape closes with
 * DialogResult.Cancel and writes nothing back. The name and provider boxes are read-only and are
 * never copied back.
 */
using System;
using System.Windows.Forms;
using Localization2;

namespace AirExplorer
{
	/// <summary>
	///   Summary description for FormEditAccount.
	/// </summary>
	internal class FormEditAccount : Form
	{
		/// <summary>
		/// The account being edited, set by SetAccount. OK changes this object in place, so a
		/// caller holding the same reference sees the edits.
		/// </summary>
		private CloudClient.Model.Account m_CollectionRequest;

		private System.ComponentModel.IContainer m_SchemaRequest;

		private Label strategyRequest;

		private TextBox predicateRequest;

		private TextBox codeRequest;

		private Label m_TemplateRequest;

		private TextBox systemRequest;

		private Label m_RequestRequest;

		private TextBox clientRequest;

		private Label _ImporterRequest;

		private Button threadRequest;

		private Button m_AlgoRequest;

		private Button fieldRequest;

		/// <summary>
		/// Stores the account; SetAccount is its only caller.
		/// </summary>
		private void ValidateSpecification(CloudClient.Model.Account res)
		{
			m_CollectionRequest = res;
		}

		/// <summary>
		/// Returns the stored account, which is null until SetAccount runs; each caller in this
		/// form dereferences it.
		/// </summary>
		public CloudClient.Model.Account SetSpecification()
		{
			return m_CollectionRequest;
		}

		public FormEditAccount()
		{
			DisableSpecification();
		}

		/// <summary>
		/// A null item throws on the title line before anything is stored. For example, an account
		/// named X gets a title made of the translated EDIT text, a space and X.
		/// </summary>
		public void SetAccount(CloudClient.Model.Account item)
		{
			Text = Localizer.GetInstance().Translate("EDIT") + " " + item.Name;
			strategyRequest.Text = Localizer.GetInstance().Translate("NAME");
			_ImporterRequest.Text = Localizer.GetInstance().Translate("DESCRIPTION");
			m_RequestRequest.Text = Localizer.GetInstance().Translate("ALIAS");
			m_AlgoRequest.Text = Localizer.GetInstance().Translate("OK");
			threadRequest.Text = Localizer.GetInstance().Translate("CANCEL");
			fieldRequest.Text = Localizer.GetInstance().Translate("PARAMETERS") + "...";
			m_TemplateRequest.Text = Localizer.GetInstance().Translate("CLOUD");
			ValidateSpecification(item);
			// Boxes are filled from the stored account; the box under the CLOUD caption shows the
			// account's Provider value.
			clientRequest.Text = SetSpecification().Description;
			systemRequest.Text = SetSpecification().DisplayName;
			predicateRequest.Text = SetSpecification().Name;
			codeRequest.Text = SetSpecification().Provider;
			// A provider instance is created only for the feature check; a null result hides the
			// Parameters button.
			CloudClient.Model.ICloudProvider cloudProvider = Core.Kernel.Instance.Plugins.CreateProvider(item.Provider);
			if (cloudProvider != null && cloudProvider.SupportsFeature(CloudClient.Model.CloudFeatures.EditParameters))
			{
				fieldRequest.Visible = true;
			}
			else
			{
				fieldRequest.Visible = false;
			}
		}

		/// <summary>
		/// OK handler: copies only the display name and description into the account, unchecked, so
		/// an empty box stores an empty string.
		/// </summary>
		private void ReflectSpecification(object setup, EventArgs result)
		{
			SetSpecification().Description = clientRequest.Text;
			SetSpecification().DisplayName = systemRequest.Text;
			DialogResult = System.Windows.Forms.DialogResult.OK;
			Close();
		}

		/// <summary>
		/// Cancel handler. The button also carries DialogResult.Cancel and is the form's
		/// CancelButton, so Escape closes the dialog the same way without changing the account.
		/// </summary>
		private void CreateSpecification(object sender, EventArgs vis)
		{
			DialogResult = System.Windows.Forms.DialogResult.Cancel;
			Close();
		}

		/// <summary>
		/// Opens the provider's own parameter editing for the stored account. It needs
		/// SetAccount to have run first.
		/// </summary>
		private void FindSpecification(object key, EventArgs ord)
		{
			// The editing goes through the manager looked up or created for the account, not
			// through the provider instance made in SetAccount.
			Core.Kernel.Instance.GetOrCreateManager(SetSpecification()).Provider.EditParameters(SetSpecification());
		}

		/// <summary>
		/// Runs on Load: the colour theme, which the program's forms do not apply.
		/// </summary>
		private void VerifySpecification()
		{
		}

		/// <summary>
		/// Load handler wired in DisableSpecification; its only step is the call to
		/// VerifySpecification.
		/// </summary>
		private void DestroySpecification(object def, EventArgs ivk)
		{
			VerifySpecification();
		}

		protected override void Dispose(bool isitem)
		{
			if (isitem && m_SchemaRequest != null)
			{
				m_SchemaRequest.Dispose();
			}
			base.Dispose(isitem);
		}

		/// <summary>
		/// Creates and lays out the controls with English captions that SetAccount later replaces.
		/// The name and provider boxes are read-only, and the display name and description boxes
		/// are editable. OK is the AcceptButton, so pressing Enter runs ReflectSpecification.
		/// </summary>
		private void DisableSpecification()
		{
			strategyRequest = new Label();
			predicateRequest = new TextBox();
			codeRequest = new TextBox();
			m_TemplateRequest = new Label();
			systemRequest = new TextBox();
			m_RequestRequest = new Label();
			clientRequest = new TextBox();
			_ImporterRequest = new Label();
			threadRequest = new Button();
			m_AlgoRequest = new Button();
			fieldRequest = new Button();
			SuspendLayout();
			strategyRequest.AutoSize = true;
			strategyRequest.Location = new System.Drawing.Point(12, 9);
			strategyRequest.Name = "labelName";
			strategyRequest.Size = new System.Drawing.Size(35, 13);
			strategyRequest.TabIndex = 0;
			strategyRequest.Text = "Name";
			predicateRequest.Location = new System.Drawing.Point(15, 25);
			predicateRequest.Name = "textBoxName";
			predicateRequest.ReadOnly = true;
			predicateRequest.Size = new System.Drawing.Size(345, 20);
			predicateRequest.TabIndex = 1;
			codeRequest.Location = new System.Drawing.Point(15, 64);
			codeRequest.Name = "textBoxServer";
			codeRequest.ReadOnly = true;
			codeRequest.Size = new System.Drawing.Size(345, 20);
			codeRequest.TabIndex = 3;
			m_TemplateRequest.AutoSize = true;
			m_TemplateRequest.Location = new System.Drawing.Point(12, 48);
			m_TemplateRequest.Name = "labelServer";
			m_TemplateRequest.Size = new System.Drawing.Size(38, 13);
			m_TemplateRequest.TabIndex = 2;
			m_TemplateRequest.Text = "Server";
			systemRequest.Location = new System.Drawing.Point(15, 103);
			systemRequest.Name = "textBoxDisplayName";
			systemRequest.Size = new System.Drawing.Size(345, 20);
			systemRequest.TabIndex = 5;
			m_RequestRequest.AutoSize = true;
			m_RequestRequest.Location = new System.Drawing.Point(12, 87);
			m_RequestRequest.Name = "labelDisplayName";
			m_RequestRequest.Size = new System.Drawing.Size(72, 13);
			m_RequestRequest.TabIndex = 4;
			m_RequestRequest.Text = "Display Name";
			clientRequest.Location = new System.Drawing.Point(15, 142);
			clientRequest.Name = "textBoxDescription";
			clientRequest.Size = new System.Drawing.Size(345, 20);
			clientRequest.TabIndex = 7;
			_ImporterRequest.AutoSize = true;
			_ImporterRequest.Location = new System.Drawing.Point(12, 126);
			_ImporterRequest.Name = "labelDescription";
			_ImporterRequest.Size = new System.Drawing.Size(60, 13);
			_ImporterRequest.TabIndex = 6;
			_ImporterRequest.Text = "Description";
			threadRequest.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			threadRequest.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			threadRequest.Location = new System.Drawing.Point(291, 182);
			threadRequest.Name = "buttonCancel";
			threadRequest.Size = new System.Drawing.Size(75, 23);
			threadRequest.TabIndex = 10;
			threadRequest.Text = "Cancel";
			threadRequest.UseVisualStyleBackColor = true;
			threadRequest.Click += CreateSpecification;
			m_AlgoRequest.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			m_AlgoRequest.Location = new System.Drawing.Point(210, 182);
			m_AlgoRequest.Name = "buttonOK";
			m_AlgoRequest.Size = new System.Drawing.Size(75, 23);
			m_AlgoRequest.TabIndex = 9;
			m_AlgoRequest.Text = "OK";
			m_AlgoRequest.UseVisualStyleBackColor = true;
			m_AlgoRequest.Click += ReflectSpecification;
			fieldRequest.Location = new System.Drawing.Point(15, 182);
			fieldRequest.Name = "buttonParameters";
			fieldRequest.Size = new System.Drawing.Size(91, 23);
			fieldRequest.TabIndex = 8;
			fieldRequest.Text = "Parameters...";
			fieldRequest.UseVisualStyleBackColor = true;
			fieldRequest.Click += FindSpecification;
			AcceptButton = m_AlgoRequest;
			base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
			base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			CancelButton = threadRequest;
			base.ClientSize = new System.Drawing.Size(378, 217);
			base.Controls.Add(fieldRequest);
			base.Controls.Add(m_AlgoRequest);
			base.Controls.Add(threadRequest);
			base.Controls.Add(clientRequest);
			base.Controls.Add(_ImporterRequest);
			base.Controls.Add(systemRequest);
			base.Controls.Add(m_RequestRequest);
			base.Controls.Add(codeRequest);
			base.Controls.Add(m_TemplateRequest);
			base.Controls.Add(predicateRequest);
			base.Controls.Add(strategyRequest);
			base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			base.Name = "FormEditAccount";
			base.ShowInTaskbar = false;
			base.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			Text = "Edit Account";
			Load += DestroySpecification;
			ResumeLayout(false);
			PerformLayout();
		}
    }
}
