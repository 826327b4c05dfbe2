/*
 * Builds an editable grid for one set of metadata values and turns the edits back into a
 * dictionary. ForgotItem stores the value set and its template type, then fills a three-column
 * TableLayoutPanel. For the "properties" template it adds a label, a text box and a remove button
 * for each stored entry, followed by an add button. For any other template it adds one label and
 * one typed editor for each field of the template type whose type is string, float, date or enum.
 * Every editor carries its key in Tag, and InterruptItem reads those keys back to build the
 * dictionary it hands to ConcatConfiguration on the stored value set. MoveItem and the two click
 * handlers add and remove rows while the grid is shown.
 */
#region

using System;
using System.Collections.Generic;
using System.Windows.Forms;
using AirExplorer.Filter;
using AirExplorer.Listeners;
using CloudClient.CloudBoxcom.Properties;
using Renci.Common;
using Renci.Instances;

#endregion

namespace Renci.Consumers
{
    /// <summary>
    ///     Management of metadata values from a particular template
    /// </summary>
    public class ListModelConsumer : UserControl
    {
        /// <summary>
        /// Value set being edited; it is set only through SetTemplate from ForgotItem, so RunItem
        /// returns null until ForgotItem has run.
        /// </summary>
        private AdvisorRegistry _template;
        private System.ComponentModel.IContainer components;
        private CreatorModelConsumer _templateType;
        /// <summary>
        /// Created only in properties mode; RowAddAttributeButton_Click moves it so it stays in the
        /// last row.
        /// </summary>
        private Button _addAttributeButton;
        private TableLayoutPanel tableLayoutPanel1;

        /// <summary>
        /// Returns the metadata values being edited.
        /// </summary>
        internal AdvisorRegistry RunItem()
        {
            return _template;
        }

        private void SetTemplate(AdvisorRegistry values)
        {
            _template = values;
        }

        public ListModelConsumer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Removes one grid row: the controls in that row are taken out, every control below moves
        /// up one row, and one row style and one row are dropped. For example, with RowCount 4 and
        /// rowToRemove 1, the controls in rows 2 and 3 move to rows 1 and 2 and RowCount becomes 3.
        /// A row index at or past RowCount is ignored.
        /// </summary>
        public void MoveItem(TableLayoutPanel parent,
            int rowToRemove)
        {
            if (rowToRemove >= parent.RowCount)
            {
                return;
            }

            for (var i = 0; i < parent.ColumnCount; i++)
            {
                Control c = parent.GetControlFromPosition(i, rowToRemove);
                parent.Controls.Remove(c);
            }

            // Shifting starts right after the removed row so that its cells are refilled by the
            // next row; empty cells give null and are skipped.
            for (int i = rowToRemove + 1; i < parent.RowCount; i++)
            {
                for (var j = 0; j < parent.ColumnCount; j++)
                {
                    Control c = parent.GetControlFromPosition(j, i);
                    if (c != null)
                    {
                        parent.SetRow(c, i - 1);
                    }
                }
            }

            // The last row style is dropped together with one row, matching the single style that
            // AddAttributeRow adds for each row.
            parent.RowStyles.RemoveAt(parent.RowCount - 1);

            parent.RowCount--;
        }

        /// <summary>
        ///     Adds a row for one metadata attribute with display name.
        /// </summary>
        /// <param name="row">Row number</param>
        /// <param name="attrname">Attribute display name</param>
        /// <param name="attrvalue">Attribute value</param>
        private void AddAttributeRow(int row, string attrname,
            string attrvalue)
        {
            // The grid grows by one row and one auto-sized style, but the row filled is the
            // caller's index rather than the new last row, so RowAddAttributeButton_Click can
            // place the attribute before the add button.
            tableLayoutPanel1.RowCount += 1;
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.AutoSize, 20));
            tableLayoutPanel1.Controls.Add(new Label
            {
                Text = attrname,
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom,
                TextAlign = System.Drawing.ContentAlignment.MiddleLeft
            },
                0, row);

            // The text box's Tag holds the display name, which InterruptItem later uses as the
            // dictionary key, so in properties mode the name and the key are the same.
            tableLayoutPanel1.Controls.Add(new TextBox
            {
                Text = attrvalue,
                Tag = attrname,
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom
            },
                1, row);

            var remove = new Button {Text = AuthenticationInterpreterListener.CheckSetter("REMOVE"), AutoSize = true};
            remove.Image = Resources.borrar16x16;
            remove.TextImageRelation = TextImageRelation.ImageBeforeText;
            // Each remove button looks up its current row only when clicked, so it still removes
            // its own row after earlier rows have shifted up.
            remove.Click += RowDeleteButton_Click;
            tableLayoutPanel1.Controls.Add(remove, 2, row);
        }

        /// <summary>
        ///     Fills the tablelayout with a row for each current attribute of the tochange metadata template.
        ///     For the properties template it also adds a button to add a new attribute.
        /// </summary>
        /// <param name="tochange">Template to change</param>
        internal void ForgotItem(AdvisorRegistry tochange, CreatorModelConsumer typetochange)
        {
            SetTemplate(tochange);
            _templateType = typetochange;

            // Rows are numbered from 0 in the order the entries or fields are listed.
            var row = 0;
            // The value set's key chooses the mode: "properties" lists whatever entries it holds
            // as free text, and any other key is laid out from the template type's fields.
            if (tochange.PopMock() == "properties")
            {
                foreach (var kvp in tochange.VerifyMock())
                {
                    // Values that are not strings come through as null, which a TextBox shows as
                    // empty text.
                    AddAttributeRow(row, kvp.Key, kvp.Value as string);
                    ++row;
                }

                // One more row is added for the add button, which goes at row + 1 and leaves the
                // row at index row empty. For example, with two entries RowCount goes from 1 to 4,
                // the entries fill rows 0 and 1, and the button sits in row 3.
                tableLayoutPanel1.RowCount += 1;
                _addAttributeButton = new Button
                {
                    Text = RuleListenerFilter.MoveTest().InterruptTest("ADDATTRIBUTE"),
                    AutoSize = true
                };
                _addAttributeButton.Click += RowAddAttributeButton_Click;
                tableLayoutPanel1.Controls.Add(_addAttributeButton, 0, row + 1);
            }
            else
            {
                // Fields are matched on Type; each of string, float, date and enum puts a label in
                // column 0 and an editor tagged with the field key in column 1.
                foreach (InterceptorRegistry a in typetochange.SearchMock())
                {
                    tableLayoutPanel1.RowCount += 1;
                    tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.AutoSize, 20));

                    if (a.Type == "string")
                    {
                        tableLayoutPanel1.Controls.Add(new Label
                        {
                            Text = a.Name,
                            Anchor = AnchorStyles.Top | AnchorStyles.Bottom,
                            TextAlign = System.Drawing.ContentAlignment.MiddleLeft
                        },
                            0, row);
                        // A key missing from the value set shows as an empty text box.
                        var value = !tochange.VerifyMock().ContainsKey(a.Key)
                            ? ""
                            : tochange.VerifyMock()[a.Key] as string;
                        tableLayoutPanel1.Controls.Add(new TextBox {Text = value, Tag = a.Key}, 1, row);
                        ++row;
                    }
                    else if (a.Type == "float")
                    {
                        tableLayoutPanel1.Controls.Add(new Label
                        {
                            Text = a.Name,
                            Anchor = AnchorStyles.Top | AnchorStyles.Bottom,
                            TextAlign = System.Drawing.ContentAlignment.MiddleLeft
                        },
                            0, row);
                        // The stored value is turned into a decimal through its text, so a stored
                        // number and a numeric string both work; text that is not a decimal makes
                        // decimal.Parse throw.
                        decimal value = tochange.VerifyMock().ContainsKey(a.Key)
                            ? decimal.Parse(tochange.VerifyMock()[a.Key].ToString())
                            : decimal.Zero;
                        // Minimum and Maximum span the whole decimal range so that assigning Value
                        // never falls outside them, which NumericUpDown would reject with an
                        // exception.
                        tableLayoutPanel1.Controls.Add(new NumericUpDown {DecimalPlaces = 3, Minimum = decimal.MinValue, Maximum = decimal.MaxValue, Value = value, Tag = a.Key},
                            1,
                            row);
                        ++row;
                    }
                    else if (a.Type == "date")
                    {
                        tableLayoutPanel1.Controls.Add(new Label
                        {
                            Text = a.Name,
                            Anchor = AnchorStyles.Top | AnchorStyles.Bottom,
                            TextAlign = System.Drawing.ContentAlignment.MiddleLeft
                        },
                            0, row);
                        // Dates default to now when the key is missing or the text does not parse;
                        // a failed TryParse resets date to now.
                        DateTime date = DateTime.Now;
                        if (tochange.VerifyMock().ContainsKey(a.Key))
                        {
                            // On failure TryParse writes DateTime.MinValue into date, which is why
                            // date is set again; RoundtripKind keeps the UTC or local kind of ISO
                            // strings.
                            if (!DateTime.TryParse((string) tochange.VerifyMock()[a.Key], null,
                                System.Globalization.DateTimeStyles.RoundtripKind, out date))
                            {
                                date = DateTime.Now;
                            }
                        }

                        tableLayoutPanel1.Controls.Add(
                            new DateTimePicker {Format = DateTimePickerFormat.Short, Value = date, Tag = a.Key}, 1, row);
                        ++row;
                    }
                    else if (a.Type == "enum")
                    {
                        tableLayoutPanel1.Controls.Add(new Label
                        {
                            Text = a.Name,
                            Anchor = AnchorStyles.Top | AnchorStyles.Bottom,
                            TextAlign = System.Drawing.ContentAlignment.MiddleLeft
                        },
                            0, row);
                        var enumerated = new ComboBox {DropDownStyle = ComboBoxStyle.DropDownList, Tag = a.Key};
                        // The choices come from the field's RunVisitor list, and DropDownList
                        // keeps the user to those items.
                        enumerated.Items.AddRange(a.RunVisitor().ToArray());
                        var value = tochange.VerifyMock().ContainsKey(a.Key)
                            ? tochange.VerifyMock()[a.Key] as string
                            : "";
                        enumerated.Text = value;
                        tableLayoutPanel1.Controls.Add(enumerated, 1, row);
                        ++row;
                    }
                }
            }
        }

        /// <summary>
        ///     Iterates through the rows of the parent's tablelayout and extracts key-value pairs for the metadata.
        /// </summary>
        internal ServerModelConsumer InterruptItem()
        {
            // Keys and values are collected from every editor in the grid; labels and buttons
            // match none of the type checks and leave key null, so they are skipped.
            var list = new Dictionary<string, object>();

            foreach (Control ctrl in tableLayoutPanel1.Controls)
            {
                string key = null;
                object value = null;
                if (ctrl is TextBox)
                {
                    key = ctrl.Tag as string;
                    value = (ctrl as TextBox).Text;
                }
                else if (ctrl is ComboBox)
                {
                    key = ctrl.Tag as string;
                    value = (ctrl as ComboBox).Text;
                }
                else if (ctrl is DateTimePicker)
                {
                    key = ctrl.Tag as string;
                    // Dates and numbers go in as DateTime and decimal objects, while text boxes
                    // and combo boxes give strings.
                    value = (ctrl as DateTimePicker).Value;
                }
                else if (ctrl is NumericUpDown)
                {
                    key = ctrl.Tag as string;
                    value = (ctrl as NumericUpDown).Value;
                }

                // When a key appears twice, the first control in Controls order keeps its value.
                if (key != null && value != null && !list.ContainsKey(key))
                {
                    list.Add(key, value);
                }
            }

            // The collected pairs are handed to ConcatConfiguration on the value set given to
            // ForgotItem, and its result is returned as is.
            return RunItem().ConcatConfiguration(list);
        }

        /// <summary>
        /// Disposes the designer container only on an explicit Dispose call, then lets the base
        /// class release the child controls.
        /// </summary>
        protected override void Dispose(bool v)
        {
            if (v && components != null)
            {
                components.Dispose();
            }

            base.Dispose(v);
        }

        /// <summary>
        /// Starts the grid with three auto-sized columns and a RowCount of 1; ForgotItem appends
        /// every data row after that.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            SuspendLayout();
            //
            // tableLayoutPanel1
            //
            tableLayoutPanel1.ColumnCount = 3;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Dock = DockStyle.Fill;
            tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 1;
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.Size = new System.Drawing.Size(336, 309);
            tableLayoutPanel1.TabIndex = 0;
            //
            // MetadataValues
            //
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(tableLayoutPanel1);
            Name = "MetadataValues";
            Size = new System.Drawing.Size(336, 309);
            ResumeLayout(false);
        }

        private void RowDeleteButton_Click(object sender,
            EventArgs e)
        {
            // The row is read from the button's current cell at click time and then removed with
            // MoveItem.
            int row = tableLayoutPanel1.GetRow(sender as Control);
            MoveItem(tableLayoutPanel1, row);
        }

        private void RowAddAttributeButton_Click(object sender,
            EventArgs e)
        {
            var attrName = "";
            // ViewStatus fills attrName through ref; a row is added only when it returns true and
            // the name is not empty.
            if (ContainerStrategy.ViewStatus(
                RuleListenerFilter.MoveTest().InterruptTest("ADDATTRIBUTE"),
                RuleListenerFilter.MoveTest().InterruptTest("ATTRIBUTENAME"), ref attrName, false))
            {
                if (!string.IsNullOrEmpty(attrName))
                {
                    // The new attribute takes the row just before the empty row. For example,
                    // after ForgotItem with two entries RowCount is 4; AddAttributeRow(2, ...)
                    // fills row 2 and raises RowCount to 5, and the button moves to row 4, so the
                    // empty row before the button is kept.
                    AddAttributeRow(tableLayoutPanel1.RowCount - 2, attrName, "");
                    tableLayoutPanel1.SetRow(_addAttributeButton,
                        tableLayoutPanel1.RowCount - 1);
                }
            }
        }
    }
}
