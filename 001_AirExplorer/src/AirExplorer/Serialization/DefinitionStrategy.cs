/*
 * Draws a flat owner-drawn combo box whose selected item gets a highlight. After each default
 * paint, it draws a line in the back color at the drop-down button's left edge and a one-pixel
 * border in a color that can be changed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace AirExplorer.Serialization
{
	class DefinitionStrategy : ComboBox
	{
		private const int WM_PAINT = 0x000F;

		/// <summary>
		/// Width of the drop-down button area, used by WndProc to place the separator line.
		/// </summary>
		private int recordStrategy = SystemInformation.HorizontalScrollBarArrowWidth;
		private Color bridgeStrategy = Color.FromArgb(0xcc, 0xe8, 0xff);

		public DefinitionStrategy()
		{
			this.FlatStyle = FlatStyle.Popup;
			this.Size = new System.Drawing.Size(200, 23);
			this.DrawMode = DrawMode.OwnerDrawFixed;

			this.DrawItem += new DrawItemEventHandler(AssetStatus);
		}

		private void AssetStatus(object setup, System.Windows.Forms.DrawItemEventArgs ord)
		{
			ord.DrawBackground();

			if (ord.Index >= 0) // the Index is -1 if no item is selected in the ComboBox and the Text property should be used.
			{
				Graphics g = ord.Graphics;

				// Selected items get a blue fill, and all others use the item's back color.
				using (Brush bgbrush = (ord.State & DrawItemState.Selected) == DrawItemState.Selected ? new SolidBrush(Color.Blue) : new SolidBrush(ord.BackColor))
				using (Brush tbrush = new SolidBrush(ord.ForeColor))
				{
					g.FillRectangle(bgbrush, ord.Bounds);
					ord.Graphics.DrawString(this.Items[ord.Index].ToString(), ord.Font, tbrush, ord.Bounds, StringFormat.GenericDefault);
				}
			}

			ord.DrawFocusRectangle();
		}

		public Color LogoutStatus() { return bridgeStrategy; }
		public void InstantiateStatus(Color param)
		{
			bridgeStrategy = param;
			// Invalidate forces a repaint, so the WM_PAINT branch redraws the border in the new
			// color.
			this.Invalidate();
		}

		protected override void WndProc(ref Message task)
		{
			base.WndProc(ref task);

			if (task.Msg == WM_PAINT)
			{
				if (DropDownStyle != ComboBoxStyle.Simple)
				{
					using (Graphics g = Graphics.FromHwnd(Handle))
					{
						using (Pen p = new Pen(LogoutStatus()))
						{
							// Popup style moves the separator one pixel left. For example, Width
							// 200 and an arrow width of 17 give x = 182.
							int flatValue = FlatStyle == FlatStyle.Popup ? 1 : 0;

							g.DrawLine(new Pen(BackColor), Width - recordStrategy - flatValue, 0, Width - recordStrategy - flatValue, Height);
							g.DrawRectangle(p, 0, 0, Width - 1, Height - 1);
						}
					}
				}
			}
		}
	}
}
