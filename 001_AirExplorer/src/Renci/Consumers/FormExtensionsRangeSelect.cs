using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Renci.Consumers
{

    /// <summary>
    /// Dialog for entering a space-separated list of file extensions used to limit a search.
    /// </summary>
    public class FormExtensionsRangeSelect : Form
    {
        private IContainer stubStrategy;
        private TableLayoutPanel filterStrategy;
        private Label exporterStrategy;
        private TextBox valStrategy;
        private Button pageStrategy;
        private Button _CreatorStrategy;

        public FormExtensionsRangeSelect(string ident)

        {
            DestroyAdapter();
            Load += new EventHandler(CreateAdapter);
            Text = Localization2.Localizer.GetInstance().Translate("SELECTFILEEXTENSIONS");
            _CreatorStrategy.Text = Localization2.Localizer.GetInstance().Translate("OK");
            pageStrategy.Text = Localization2.Localizer.GetInstance().Translate("CANCEL");
            exporterStrategy.Text = Localization2.Localizer.GetInstance().Translate("LIMITEXTENSIONS");

            // A null or empty argument leaves the text box at its default empty text.
            if (!string.IsNullOrEmpty(ident))
            {
                valStrategy.Text = ident;

            }

        }

        /// <summary>
        /// Stays null until OK is pressed. It then holds the raw text exactly as typed, with no
        /// splitting or trimming.
        /// </summary>
        private string _IndexerStrategy;

        public string DisableAdapter() => _IndexerStrategy;

        private void SetAdapter(string i) => _IndexerStrategy = i;

        private void CreateAdapter(object item, EventArgs cfg)
        {
            // The colour theme (Renci.Instances.DicUtilsInstance) is not in the build: nothing to apply.
        }

        /// <summary>
        /// Runs on Load, when the text box handle can be passed to SendMessage (EM_SETCUEBANNER) with the fixed
        /// message arguments.
        /// </summary>
        private void FindAdapter(object reference, EventArgs b)

          =>

        AirExplorer.NativeMethods.SendMessage(valStrategy.Handle, 5377, (IntPtr)1, System.Runtime.InteropServices.Marshal.StringToHGlobalUni("Example: jpg png avi"));

        private void VerifyAdapter(object key, EventArgs connection)

        {
            // The text is stored unvalidated. An empty box yields an empty string, not null.
            SetAdapter(valStrategy.Text);

            DialogResult = DialogResult.OK;
            Close();

        }

        protected override void Dispose(bool ignoreparam)

        {
            if (ignoreparam && stubStrategy != null)
            {
                stubStrategy.Dispose();

            }

            base.Dispose(ignoreparam);

        }

        private void DestroyAdapter()

        {
            filterStrategy = new TableLayoutPanel();
            exporterStrategy = new Label();
            valStrategy = new TextBox();
            pageStrategy = new Button();
            _CreatorStrategy = new Button();
            filterStrategy.SuspendLayout();
            SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            filterStrategy.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            filterStrategy.ColumnCount = 1;
            // Row 0 auto-sizes to the wrapped label, row 1 is a fixed 10 px gap, and row 2 holds
            // the 20 px text box.
            filterStrategy.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            filterStrategy.Controls.Add(exporterStrategy, 0, 0);
            filterStrategy.Controls.Add(valStrategy, 0, 2);
            filterStrategy.Location = new System.Drawing.Point(13, 13);
            filterStrategy.Name = "tableLayoutPanel1";
            filterStrategy.RowCount = 3;
            filterStrategy.RowStyles.Add(new RowStyle());
            filterStrategy.RowStyles.Add(new RowStyle(SizeType.Absolute, 10F));
            filterStrategy.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            filterStrategy.Size = new System.Drawing.Size(260, 77);
            filterStrategy.TabIndex = 0;
            // 
            // label1
            // 
            exporterStrategy.AutoSize = true;
            exporterStrategy.Location = new System.Drawing.Point(3, 0);
            exporterStrategy.Name = "label1";
            exporterStrategy.Size = new System.Drawing.Size(243, 26);
            exporterStrategy.TabIndex = 0;
            exporterStrategy.Text = "Limit the search to these file extensions. Separate with an space each extension";
            // 
            // textBox1
            // 
            valStrategy.Location = new System.Drawing.Point(3, 39);
            valStrategy.Name = "textBox1";
            valStrategy.Size = new System.Drawing.Size(249, 20);
            valStrategy.TabIndex = 2;
            // 
            // buttonCancel
            // 
            pageStrategy.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            pageStrategy.DialogResult = DialogResult.Cancel;
            pageStrategy.Location = new System.Drawing.Point(193, 96);
            pageStrategy.Name = "buttonCancel";
            pageStrategy.Size = new System.Drawing.Size(75, 23);
            pageStrategy.TabIndex = 10;
            pageStrategy.Text = "Cancel";
            pageStrategy.UseVisualStyleBackColor = true;
            // 
            // buttonOK
            // 
            _CreatorStrategy.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            _CreatorStrategy.Location = new System.Drawing.Point(112, 96);
            _CreatorStrategy.Name = "buttonOK";
            _CreatorStrategy.Size = new System.Drawing.Size(75, 23);
            _CreatorStrategy.TabIndex = 9;
            _CreatorStrategy.Text = "OK";
            _CreatorStrategy.UseVisualStyleBackColor = true;
            _CreatorStrategy.Click += new EventHandler(VerifyAdapter);
            // 
            // FormExtensionsRangeSelect
            // 
            AcceptButton = _CreatorStrategy;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = pageStrategy;
            ClientSize = new System.Drawing.Size(280, 131);
            Controls.Add(pageStrategy);
            Controls.Add(_CreatorStrategy);
            Controls.Add(filterStrategy);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FormExtensionsRangeSelect";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Select file extensions";
            // Registered inside DestroyAdapter, before the constructor adds CreateAdapter, so this
            // handler runs first on Load.
            Load += new EventHandler(FindAdapter);
            filterStrategy.ResumeLayout(false);
            filterStrategy.PerformLayout();
            ResumeLayout(false);

        }
    }
}
