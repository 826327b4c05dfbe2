/*
 * Hosts a borderless single-line TextBox inside a Panel that paints a filled, rounded border
 * around it. The stored preferred size, border width and corner radius feed UpdateLayout, which
 * positions the inner box and sizes the panel, and OnPaint, which draws the shape. Each setter
 * calls UpdateLayout and then Invalidate so layout and painting stay in step. Drawing builds one
 * GraphicsPath per call from CreateRoundedRectanglePath and disposes it afterwards.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace Renci.Common
{
    public class RoundedTextBox : Panel

    {
        private TextBox textBox;
        /// <summary>
        /// The default of 1 lets OnPaint draw the shape; a radius of 0 or below skips all custom
        /// drawing.
        /// </summary>
        private int cornerRadius = 1;
        private Color borderColor = Color.Black;
        private int borderWidth = 1;
        /// <summary>
        /// Sets the panel width and the band in which the text box is centred vertically.
        /// </summary>
        private Size preferredSize = new Size(200, 23);

        public TextBox TextBox => textBox;

        public int CornerRadius
        {
            get { return cornerRadius; }
            set
            {
                cornerRadius = value;
                UpdateLayout();
                Invalidate();
            }
        }

        public Color GetBorderColor() => borderColor;

        public void SetBorderColor( Color last)

        {

            borderColor = last;
            UpdateLayout();
            Invalidate();

        }

        public int GetBorderWidth() => borderWidth;
        
        public void SetBorderWidth(int start_setup)

        {
            borderWidth = start_setup;
            UpdateLayout();
            Invalidate();
        }

        public Size GetStoredPreferredSize() => preferredSize;

        public void SetStoredPreferredSize(Size v)

        {

            preferredSize = v;
            UpdateLayout();
            Invalidate();

        }

        public RoundedTextBox()
        {
            // The inner TextBox must exist before UpdateLayout runs, because that method reads its
            // Height.
            textBox = new TextBox();
            Controls.Add(textBox);
            UpdateLayout();

        }

        private void UpdateLayout()
        {
            // Vertical offset that centres the text box in the preferred height. Example: height
            // 23 and a 20-pixel text box give floor(11.5 - 10) = 1.
            double dteventStrategy = Math.Floor(preferredSize.Height / 2.0 - textBox.Height / 2.0);

            // These styles are reapplied on every layout call; the white back colour also fills
            // the rounded background in OnPaint.
            textBox.BackColor = Color.White;
            textBox.BorderStyle = BorderStyle.None;
            textBox.Multiline = false;
            textBox.Top = (int)dteventStrategy;
            // Example with border width 1 and preferred width 200: Left = 3 and Width = 200 - 2 -
            // 2 = 196, so the box ends at 199.
            textBox.Left = GetBorderWidth() + 2;
            textBox.Width = preferredSize.Width - (GetBorderWidth() * 2) - 2;

            // The panel height follows the text box, not the preferred height: a 20-pixel box with
            // border 1 gives 22.
            Height = (int)(textBox.Height + GetBorderWidth() * 2);
            Width = (int)(preferredSize.Width);
        }

        protected override void OnPaint(PaintEventArgs key)
        {
            // Either value at zero or below leaves only the base Panel painting.
            if (cornerRadius > 0 && borderWidth > 0)
            {
                Graphics branchStrategy = key.Graphics;
                branchStrategy.SmoothingMode = SmoothingMode.AntiAlias;

                Rectangle mask = ClientRectangle;
                
                // Shrinking by the border width keeps the pen, drawn centred on the path, inside
                // the right and bottom edges; a 200x22 client area with width 1 gives 199x21.
                Rectangle bounds = new Rectangle(mask.X, mask.Y, mask.Width - GetBorderWidth(), mask.Height - GetBorderWidth());

                // Background first, then the border on top, so the fill cannot cover the stroke.
                using (Brush backgroundBrush = new SolidBrush(textBox.BackColor))
                {
                    FillRoundedRectangle(branchStrategy, backgroundBrush, bounds, CornerRadius);
                }
                using (Pen borderPen = new Pen(GetBorderColor(), GetBorderWidth()))
                {
                    DrawRoundedRectangle(branchStrategy, borderPen, bounds, CornerRadius);
                }
            }
            // Runs after the custom shape, so Paint subscribers draw over it.
            base.OnPaint(key);
        }

        /// <summary>
        /// Traces the outline from the top edge: top line, top-right arc, right line, bottom-right
        /// arc, bottom line, bottom-left arc, left line, top-left arc. Each arc is a quarter circle
        /// in a square of side 2 x radius; GraphicsPath joins consecutive segments, and CloseFigure
        /// links the last arc back to the start.
        /// </summary>
        private GraphicsPath CreateRoundedRectanglePath(int info_size, int pred_count, int length_util, int info2high, float def3)
        {
            GraphicsPath control = new GraphicsPath();

            control.AddLine(info_size + def3, pred_count, info_size + length_util - (def3 * 2), pred_count);
            control.AddArc(info_size + length_util - (def3 * 2), pred_count, def3 * 2, def3 * 2, 270, 90);
            control.AddLine(info_size + length_util, pred_count + def3, info_size + length_util, pred_count + info2high - (def3 * 2));
            control.AddArc(info_size + length_util - (def3 * 2), pred_count + info2high - (def3 * 2), def3 * 2, def3 * 2, 0, 90);
            control.AddLine(info_size + length_util - (def3 * 2), pred_count + info2high, info_size + def3, pred_count + info2high);
            control.AddArc(info_size, pred_count + info2high - (def3 * 2), def3 * 2, def3 * 2, 90, 90);
            control.AddLine(info_size, pred_count + info2high - (def3 * 2), info_size, pred_count + def3);
            control.AddArc(info_size, pred_count, def3 * 2, def3 * 2, 180, 90);
            control.CloseFigure();

            return control;
        }

        /// <summary>
        /// Strokes the outline built from the Rectangle's position and size; the path is disposed
        /// after drawing.
        /// </summary>
        private void DrawRoundedRectangle(Graphics reference, Pen connection, Rectangle control, float ivk2)
        {
            GraphicsPath path = CreateRoundedRectanglePath(control.X, control.Y, control.Width, control.Height, ivk2);
            reference.DrawPath(connection, path);
            path.Dispose();
        }

        private void DrawRoundedRectangle(Graphics config, Pen caller, int sumtag, int ivk2_High, int connection3_Position, int flags_param4, float item5)

        {
            GraphicsPath path = CreateRoundedRectanglePath(sumtag, ivk2_High, connection3_Position, flags_param4, item5);
            config.DrawPath(caller, path);
            path.Dispose();
        }

        private void FillRoundedRectangle(Graphics asset, Brush result, int util_offset, int last2, int sum_pred3, int ivk4low, float t5)

        {
            GraphicsPath path = CreateRoundedRectanglePath(util_offset, last2, sum_pred3, ivk4low, t5);
            asset.FillPath(result, path);
            path.Dispose();
        }

        /// <summary>
        /// Fills the same path used for the border, so fill and outline share one shape.
        /// </summary>
        private void FillRoundedRectangle(Graphics v, Brush token, Rectangle template, float attr2)
        {
            GraphicsPath path = CreateRoundedRectanglePath(template.X, template.Y, template.Width, template.Height, attr2);
            v.FillPath(token, path);
            path.Dispose();
        }

    }
}
