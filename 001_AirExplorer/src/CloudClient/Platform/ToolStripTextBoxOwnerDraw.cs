/*
 * Hosts a TextBoxOwnerDraw in a tool strip, exposing its inner TextBox and passing corner and
 * border settings through, with a repaint after each change.
 */
using System.Drawing;
using System.Windows.Forms;
using TextBox = System.Windows.Forms.TextBox;

namespace CloudClient.Platform
{
	public class ToolStripTextBoxOwnerDraw : ToolStripControlHost
	{
		private TextBoxOwnerDraw OwnerTextBox
		{
			// The cast returns null if the hosted control is not a TextBoxOwnerDraw.
			get { return Control as TextBoxOwnerDraw; }
		}

		public TextBox ToolStripTextBox
		{
			get { return OwnerTextBox.TextBox; }
		}

		public int CornerRadius
		{
			get { return OwnerTextBox.CornerRadius; }
			set
			{
				OwnerTextBox.CornerRadius = value;
				OwnerTextBox.Invalidate();
			}
		}

		public Color BorderColor
		{
			get { return OwnerTextBox.BorderColor; }
			set
			{
				OwnerTextBox.BorderColor = value;
				OwnerTextBox.Invalidate();
			}
		}

		public int BorderSize
		{
			get { return OwnerTextBox.BorderSize; }
			set
			{
				OwnerTextBox.BorderSize = value;
				OwnerTextBox.Invalidate();
			}
		}


		/// <summary>
		/// The constraint is ignored, and the size comes from the hosted control's PrefSize.
		/// </summary>
		public override Size GetPreferredSize(Size constrainingSize)
		{
			return OwnerTextBox.PrefSize;
		}
   
    }
}
