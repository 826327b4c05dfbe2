// Stand-in for the CircularProgressBar library (a round progress bar) and the
// WinFormAnimation.KnownAnimationFunctions it takes, which no package registry serves. Only the
// members the program calls, built on the Windows Forms ProgressBar: the control draws an outer
// ring, the progress arc for Value (or a turning arc in Marquee style, one turn per
// MarqueeAnimationSpeed milliseconds), an inner disc or ring, the Text in the middle and the
// superscript/subscript texts beside it.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace WinFormAnimation
{
    public enum KnownAnimationFunctions
    {
        None,
        Liner
    }
}

namespace CircularProgressBar
{
    public class CircularProgressBar : ProgressBar
    {
        private readonly Timer marqueeTimer = new Timer { Interval = 40 };
        private float marqueeAngle;

        public CircularProgressBar()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.SupportsTransparentBackColor | ControlStyles.ResizeRedraw, true);
            OuterColor = Color.Gray;
            OuterWidth = 26;
            OuterMargin = -26;
            ProgressColor = Color.SeaGreen;
            ProgressWidth = 25;
            InnerColor = Color.WhiteSmoke;
            InnerWidth = -1;
            InnerMargin = 2;
            StartAngle = 270;
            SecondaryFont = Font;
            SubscriptColor = SuperscriptColor = Color.Gray;
            SubscriptText = SuperscriptText = "";
            marqueeTimer.Tick += (s, e) =>
            {
                marqueeAngle = (marqueeAngle + 360f * marqueeTimer.Interval / Math.Max(1, MarqueeAnimationSpeed)) % 360f;
                Invalidate();
            };
        }

        public WinFormAnimation.KnownAnimationFunctions AnimationFunction { get; set; }

        public int AnimationSpeed { get; set; }

        public Color InnerColor { get; set; }

        public int InnerMargin { get; set; }

        public int InnerWidth { get; set; }

        public Color OuterColor { get; set; }

        public int OuterMargin { get; set; }

        public int OuterWidth { get; set; }

        public Color ProgressColor { get; set; }

        public int ProgressWidth { get; set; }

        public Font SecondaryFont { get; set; }

        public int StartAngle { get; set; }

        public Color SubscriptColor { get; set; }

        public Padding SubscriptMargin { get; set; }

        public string SubscriptText { get; set; }

        public Color SuperscriptColor { get; set; }

        public Padding SuperscriptMargin { get; set; }

        public string SuperscriptText { get; set; }

        public Padding TextMargin { get; set; }

        public new int Value
        {
            get { return base.Value; }
            set
            {
                base.Value = value;
                Invalidate();
            }
        }

        public new ProgressBarStyle Style
        {
            get { return base.Style; }
            set
            {
                base.Style = value;
                marqueeTimer.Enabled = value == ProgressBarStyle.Marquee;
                Invalidate();
            }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            using (Brush back = new SolidBrush(BackColor == Color.Transparent && Parent != null ? Parent.BackColor : BackColor))
            {
                g.FillRectangle(back, ClientRectangle);
            }
            g.SmoothingMode = SmoothingMode.AntiAlias;
            int size = Math.Min(ClientSize.Width, ClientSize.Height);
            // The progress ring touches the edge; the outer ring sits OuterMargin beyond its
            // inner side (a negative margin puts it under the progress ring), the inner disc or
            // ring InnerMargin inside it. The widths shrink so that the rings take at most a
            // fifth of the size and leave room for the text.
            float scale = Math.Min(1f, size / 5f / Math.Max(1, Math.Max(ProgressWidth, OuterWidth)));
            float progressWidth = ProgressWidth * scale, outerWidth = OuterWidth * scale, innerWidth = InnerWidth * scale;
            RectangleF progress = Ring(size, progressWidth / 2f);
            RectangleF outer = Ring(size, progressWidth + OuterMargin * scale + outerWidth / 2f);
            using (Pen pen = new Pen(OuterColor, outerWidth))
            {
                g.DrawEllipse(pen, outer);
            }
            float sweep = Style == ProgressBarStyle.Marquee ? 90f : 360f * (Value - Minimum) / Math.Max(1, Maximum - Minimum);
            using (Pen pen = new Pen(ProgressColor, progressWidth))
            {
                if (sweep > 0)
                {
                    g.DrawArc(pen, progress, StartAngle + (Style == ProgressBarStyle.Marquee ? marqueeAngle : 0f), sweep);
                }
            }
            using (Brush brush = new SolidBrush(InnerColor))
            {
                if (InnerWidth < 0)
                {
                    g.FillEllipse(brush, Ring(size, progressWidth + InnerMargin));
                }
                else if (InnerWidth > 0)
                {
                    using (Pen pen = new Pen(InnerColor, innerWidth))
                    {
                        g.DrawEllipse(pen, Ring(size, progressWidth + InnerMargin + innerWidth / 2f));
                    }
                }
            }
            // The superscript and subscript belong to the main text: without a text none shows.
            if (string.IsNullOrEmpty(Text))
            {
                return;
            }
            SizeF textSize = g.MeasureString(Text, Font);
            PointF textAt = new PointF((size - textSize.Width) / 2f + TextMargin.Left - TextMargin.Right, (size - textSize.Height) / 2f + TextMargin.Top - TextMargin.Bottom);
            using (Brush brush = new SolidBrush(ForeColor))
            {
                g.DrawString(Text, Font, brush, textAt);
            }
            using (Brush brush = new SolidBrush(SuperscriptColor))
            {
                g.DrawString(SuperscriptText, SecondaryFont, brush, textAt.X + textSize.Width + SuperscriptMargin.Left, textAt.Y + SuperscriptMargin.Top);
            }
            using (Brush brush = new SolidBrush(SubscriptColor))
            {
                g.DrawString(SubscriptText, SecondaryFont, brush, textAt.X + textSize.Width + SubscriptMargin.Left, textAt.Y + textSize.Height / 2f + SubscriptMargin.Top);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                marqueeTimer.Dispose();
            }
            base.Dispose(disposing);
        }

        private static RectangleF Ring(int size, float inset)
        {
            return new RectangleF(inset, inset, Math.Max(1f, size - 2 * inset), Math.Max(1f, size - 2 * inset));
        }
    }
}
