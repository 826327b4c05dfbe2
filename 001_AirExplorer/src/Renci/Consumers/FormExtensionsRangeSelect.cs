/*
 * Collects a space-separated list of file extensions in a single text box. The constructor
 * prefills it from the argument, OK stores the text for GetExtensions, and Cancel leaves the
 * stored value null.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Renci.Consumers
{

    public class FormExtensionsRangeSelect : Form
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private Label label1;
        private TextBox textBox1;
        private Button buttonCancel;
        private Button buttonOK;

        public FormExtensionsRangeSelect(string extensions)

        {
            InitializeComponent();
            Load += new EventHandler(ApplyStyle);
            Text = Localization2.Localizer.GetInstance().Translate("SELECTFILEEXTENSIONS");
            buttonOK.Text = Localization2.Localizer.GetInstance().Translate("OK");
            buttonCancel.Text = Localization2.Localizer.GetInstance().Translate("CANCEL");
            label1.Text = Localization2.Localizer.GetInstance().Translate("LIMITEXTENSIONS");

            // Null or empty input leaves the box empty.
            if (!string.IsNullOrEmpty(extensions))
            {
                textBox1.Text = extensions;

            }

        }

        /// <summary>
        /// Null until OK is clicked; the text is stored exactly as typed, with no splitting or
        /// trimming.
        /// </summary>
        private string m_Extensions;

        public string GetExtensions() => m_Extensions;

        private void SetExtensions(string value) => m_Extensions = value;

        private void ApplyStyle(object sender, EventArgs e)
        {
            // The colour theme (Renci.Instances.DicUtilsInstance) is not in the build: nothing to apply.
        }

        /// <summary>
        /// Runs on Load, when the text box handle can be passed to SendMessage (EM_SETCUEBANNER) with the fixed
        /// message arguments.
        /// </summary>
        private void SetCueBanner(object sender, EventArgs e)

          =>

        AirExplorer.NativeMethods.SendMessage(textBox1.Handle, 5377, (IntPtr)1, System.Runtime.InteropServices.Marshal.StringToHGlobalUni("Example: jpg png avi"));

        private void buttonOK_Click(object sender, EventArgs e)

        {
            // An empty box is stored as an empty string, not null, so callers can tell OK with no
            // extensions from Cancel.
            SetExtensions(textBox1.Text);

            DialogResult = DialogResult.OK;
            Close();

        }

        /// <summary>
        /// Disposes the components container when disposing; child controls go with the base Form.
        /// </summary>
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
            tableLayoutPanel1 = new TableLayoutPanel();
            label1 = new Label();
            textBox1 = new TextBox();
            buttonCancel = new Button();
            buttonOK = new Button();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            tableLayoutPanel1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            tableLayoutPanel1.ColumnCount = 1;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanel1.Controls.Add(label1, 0, 0);
            tableLayoutPanel1.Controls.Add(textBox1, 0, 2);
            tableLayoutPanel1.Location = new System.Drawing.Point(13, 13);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 3;
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 10F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            tableLayoutPanel1.Size = new System.Drawing.Size(260, 77);
            tableLayoutPanel1.TabIndex = 0;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(3, 0);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(243, 26);
            label1.TabIndex = 0;
            label1.Text = "Limit the search to these file extensions. Separate with an space each extension";
            // 
            // textBox1
            // 
            textBox1.Location = new System.Drawing.Point(3, 39);
            textBox1.Name = "textBox1";
            textBox1.Size = new System.Drawing.Size(249, 20);
            textBox1.TabIndex = 2;
            // 
            // buttonCancel
            // 
            buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Location = new System.Drawing.Point(193, 96);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new System.Drawing.Size(75, 23);
            buttonCancel.TabIndex = 10;
            buttonCancel.Text = "Cancel";
            buttonCancel.UseVisualStyleBackColor = true;
            // 
            // buttonOK
            // 
            buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonOK.Location = new System.Drawing.Point(112, 96);
            buttonOK.Name = "buttonOK";
            buttonOK.Size = new System.Drawing.Size(75, 23);
            buttonOK.TabIndex = 9;
            buttonOK.Text = "OK";
            buttonOK.UseVisualStyleBackColor = true;
            buttonOK.Click += new EventHandler(buttonOK_Click);
            // 
            // FormExtensionsRangeSelect
            // 
            AcceptButton = buttonOK;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = buttonCancel;
            ClientSize = new System.Drawing.Size(280, 131);
            Controls.Add(buttonCancel);
            Controls.Add(buttonOK);
            Controls.Add(tableLayoutPanel1);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FormExtensionsRangeSelect";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Select file extensions";
            // Registered inside InitializeComponent, before the constructor adds ApplyStyle, so this
            // handler runs first on Load.
            Load += new EventHandler(SetCueBanner);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);

        }
    }
}
