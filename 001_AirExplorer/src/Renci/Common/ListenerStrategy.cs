/*
 * Extends a combo box so each item in its drop-down list shows a cross at its right end. A left
 * click on a cross removes that item and raises the listener event with its index. When the handle
 * is created, the list window is found through GetComboBoxInfo and subclassed, so its left-button
 * releases reach SortProducer. ForgotProducer records each item's cross square by index in
 * errorStrategy, and SortProducer hit-tests against those squares. Borders are painted around the
 * edit part on WM_PAINT and around the list on WM_CTLCOLORLISTBOX, which a timer also synthesizes
 * shortly after the list drops down.
 */
using AirExplorer.Listeners;
using AirExplorer.Roles;
using CloudClient.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Renci.Common
{
	public class ListenerStrategy : ComboBox
	{
		private const int WM_PAINT = 0x000F;
		private const int WM_CTLCOLORLISTBOX = 0x0134;
		private const int WM_LBUTTONUP = 0x0202;
		private const int LB_GETITEMRECT = 0x0198;

		public enum ComboBoxButtonState : int
		{
			STATE_SYSTEM_NONE = 0,
			STATE_SYSTEM_PRESSED = 0x8,
			STATE_SYSTEM_INVISIBLE = 0x8000,
		}

		public enum PenStyles : int
		{
			PS_SOLID = 0,
			PS_DASH = 1,
			PS_DOT = 2,
			PS_DASHDOT = 3,
			PS_DASHDOTDOT = 4,
		}

		/// <summary>
		/// Matches the user32 COMBOBOXINFO layout. The first field must hold the struct size before
		/// the call, and the last one receives the list box handle.
		/// </summary>
		internal struct ConfigUtilsInstance
		{
			public int _ParserDescriptor; // Size
			public System.Drawing.Rectangle _MerchantDescriptor; // Item Region
			public System.Drawing.Rectangle _GetterDescriptor; // Button Region
			public int authenticationDescriptor;
			public IntPtr m_InvocationDescriptor;
			public IntPtr m_StructDescriptor;
			public IntPtr readerDescriptor;
		}

		/// <summary>
		/// Subclasses the drop-down list window so left-button releases can be handled before the
		/// list processes them.
		/// </summary>
		private class ConsumerDescriptor : NativeWindow
		{
			/// <summary>
			/// Reset to false on each button release. A handler sets it to true to keep the list
			/// from handling that release.
			/// </summary>
			bool printerDescriptor = false;
			public bool SortProxy() { return printerDescriptor; }
			public void GetProxy(bool stripvalue) { printerDescriptor = stripvalue; }

			private MouseEventHandler _AttrDescriptor;

			public ConsumerDescriptor(IntPtr value)
			{
				AssignHandle(value);
			}

			public void InterruptProxy(MouseEventHandler setup) { _AttrDescriptor = (MouseEventHandler)Delegate.Combine(_AttrDescriptor, setup); }
			public void ComputeProxy(MouseEventHandler config) { _AttrDescriptor = (MouseEventHandler)Delegate.Remove(_AttrDescriptor, config); }

			protected override void WndProc(ref Message spec)
			{
				switch (spec.Msg)
				{
					case WM_LBUTTONUP:
						{
							GetProxy(false);

							// LParam packs the client x in the low 16 bits and y in the high 16
							// bits, so 0x001B0040 gives (64, 27). Masking with 0xFFFF turns
							// negative coordinates into large positive values.
							Point ptPos = new Point((int)spec.LParam & 0xFFFF, ((int)spec.LParam >> 16) & 0xFFFF);
							_AttrDescriptor?.Invoke(this, new MouseEventArgs(MouseButtons.Left, 1, ptPos.X, ptPos.Y, 0));

							// Returning here skips base.WndProc, so the list never sees the
							// release of a click that removed an item.
							if (SortProxy()) { return; }
						}
						break;

					default:
						break;
				}
				base.WndProc(ref spec);
			}
		}

		[DllImport("user32.dll", EntryPoint = "GetWindowRect")]
		public static extern bool CancelProducer(IntPtr key, out ExceptionDescriptor map);

		[DllImport("user32.dll", EntryPoint = "GetWindowDC")]
		public static extern IntPtr RunProducer(IntPtr setup);

		[DllImport("user32.dll", EntryPoint = "ReleaseDC")]
		public static extern int WriteProducer(IntPtr last, IntPtr counter);

		[DllImport("user32.dll", EntryPoint = "SetFocus")]
		public static extern IntPtr CheckProducer(IntPtr last);

		[DllImport("gdi32.dll", EntryPoint = "ExcludeClipRect")]
		public static extern int ExcludeProducer(IntPtr reference, int end_counter, int helperZ, int previous_key2, int columnparam3);

		[DllImport("gdi32.dll", EntryPoint = "CreatePen")]
		public static extern IntPtr CollectProducer(PenStyles i, int row_pred, int mean_rule);

		[DllImport("gdi32.dll", EntryPoint = "SelectObject")]
		public static extern IntPtr RemoveProducer(IntPtr first, IntPtr token);

		[DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
		public static extern bool ResolveProducer(IntPtr item);

		[DllImport("gdi32.dll", EntryPoint = "Rectangle")]
		public static extern void CountProducer(IntPtr key, int col_length, int template_ID, int lengthvar12, int max_token3);

		[DllImport("user32.dll", EntryPoint = "GetComboBoxInfo", CharSet = CharSet.Auto)]
		internal static extern bool RateStatus(IntPtr config, ref ConfigUtilsInstance vis);

		[DllImport("user32.dll", EntryPoint = "SendMessage")]
		private static extern IntPtr SendItemRect(IntPtr hWnd, int msg, IntPtr wParam, ref ExceptionDescriptor lParam);

		/// <summary>
		/// Builds the hit area for one item: x and width come from the square recorded at draw
		/// time, and top and height from the list box's current item rectangle. When LB_GETITEMRECT
		/// returns -1, the result is Rectangle.Empty, which contains no point, so that item is
		/// never hit.
		/// </summary>
		private static Rectangle CurrentRegion(IntPtr list, int index, Rectangle recorded)
		{
			ExceptionDescriptor rc = new ExceptionDescriptor();
			if (SendItemRect(list, LB_GETITEMRECT, (IntPtr)index, ref rc) == (IntPtr)(-1)) { return Rectangle.Empty; }
			return new Rectangle(recorded.X, rc.Top, recorded.Width, rc.Bottom - rc.Top);
		}

		/// <summary>
		/// Handlers called with the index of each item removed by a click.
		/// </summary>
		private AirExplorer.Listeners.TestInterpreterListener _ClassStrategy;
		/// <summary>
		/// Maps an item index to the cross square drawn for it. DrawItem writes it and SortProducer
		/// reads it.
		/// </summary>
		private readonly System.Collections.Generic.Dictionary<int, Rectangle> errorStrategy = new System.Collections.Generic.Dictionary<int, Rectangle>();
		private int m_BaseStrategy = SystemInformation.HorizontalScrollBarArrowWidth;
		private Color m_InterpreterStrategy = System.Drawing.Color.FromArgb(0xcc, 0xe8, 0xff);
		/// <summary>
		/// Ticks every 100 ms after OnDropDown until the list is shown, then paints the list border
		/// once.
		/// </summary>
		private System.Windows.Forms.Timer m_CandidateStrategy = new System.Windows.Forms.Timer();
		private ConsumerDescriptor _ValueStrategy;

		public ListenerStrategy()
		{
			this.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.Size = new System.Drawing.Size(200, 23);
			this.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDown;
			// Variable mode makes OnMeasureItem run, which gives every item a height of 27.
			this.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
			this.DrawItem += new DrawItemEventHandler(ForgotProducer);

			this.MaxDropDownItems = 30;
			this.DropDownHeight = 500;

			this.BackColor = Renci.Instances.DicUtilsInstance.SearchIndexer().CalcIndexer().ConcatBatchProxy;
			this.ForeColor = Renci.Instances.DicUtilsInstance.SearchIndexer().CalcIndexer().ComputeBatchProxy;

			m_CandidateStrategy.Interval = 100;
			m_CandidateStrategy.Tick += new EventHandler(MoveProducer);
		}

		protected override void OnMeasureItem(System.Windows.Forms.MeasureItemEventArgs value)
		{
			base.OnMeasureItem(value);
			value.ItemHeight = 27;
		}

		private ConsumerDescriptor ConcatStatus() { return _ValueStrategy; }
		private void PushStatus(ConsumerDescriptor task) { _ValueStrategy = task; }

		protected override void OnHandleCreated(System.EventArgs config)
		{
			base.OnHandleCreated(config);

			// The list window exists only once the combo box handle does, so the subclass is
			// attached here.
			IntPtr cb = GetProducer(this.Handle);
			PushStatus(new ConsumerDescriptor(cb));
			ConcatStatus().InterruptProxy(new MouseEventHandler(SortProducer));
		}

		protected override void OnDropDown(System.EventArgs def)
		{
			base.OnDropDown(def);
			m_CandidateStrategy.Start();
		}

		internal void LoginStatus(AirExplorer.Listeners.TestInterpreterListener info)
		{
			AirExplorer.Listeners.TestInterpreterListener kFilter;

			AirExplorer.Listeners.TestInterpreterListener tmpFilter = _ClassStrategy;

			// Lock-free add: if another thread changed _ClassStrategy between the read and
			// CompareExchange, the returned value differs from kFilter and the combine is retried
			// on the newer value.
			do
			{
				kFilter = tmpFilter;
				tmpFilter = System.Threading.Interlocked.CompareExchange(ref _ClassStrategy, (AirExplorer.Listeners.TestInterpreterListener)Delegate.Combine(kFilter, info), tmpFilter);
			}
			while (tmpFilter != kFilter);
		}

		internal void QueryStatus(AirExplorer.Listeners.TestInterpreterListener handler)
		{
			AirExplorer.Listeners.TestInterpreterListener kFilter;

			AirExplorer.Listeners.TestInterpreterListener tmpFilter = _ClassStrategy;

			// Same retry loop as LoginStatus, but removing the handler instead of adding it.
			do
			{
				kFilter = tmpFilter;
				tmpFilter = System.Threading.Interlocked.CompareExchange(ref _ClassStrategy, (AirExplorer.Listeners.TestInterpreterListener)Delegate.Remove(kFilter, handler), tmpFilter);
			}
			while (tmpFilter != kFilter);
		}

		/// <summary>
		/// Sequential layout matching the Win32 RECT, so GetWindowRect and LB_GETITEMRECT can fill
		/// it directly.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		[System.Serializable]
		public struct ExceptionDescriptor
		{
			public int Left, Top, Right, Bottom;

			public ExceptionDescriptor(int key, int attr_end, int version_c, int reference2_Y)
			{
				Left = key;
				Top = attr_end;
				Right = version_c;
				Bottom = reference2_Y;
			}

			public override bool Equals(object instance) { return instance is ExceptionDescriptor && CancelProxy((ExceptionDescriptor)instance); }

			public bool CancelProxy(ExceptionDescriptor def) { return Left == def.Left && Top == def.Top && Right == def.Right && Bottom == def.Bottom; }

			/// <summary>
			/// Counts both edges, so Top 0 and Bottom 26 give a Height of 27.
			/// </summary>
			public int Height { get { return Bottom - Top + 1; } }
			public int Width { get { return Right - Left + 1; } }
			public Size Size { get { return new Size(Width, Height); } }
			public Point Location { get { return new Point(Left, Top); } }

			public Rectangle RunProxy() { return Rectangle.FromLTRB(Left, Top, Right, Bottom); }
			public static ExceptionDescriptor WriteProxy(Rectangle instance) { return new ExceptionDescriptor(instance.Left, instance.Top, instance.Right, instance.Bottom); }

			/// <summary>
			/// Grows the rectangle on every side. For example, (0,0,10,10) with (2,1) becomes
			/// (-2,-1,12,11).
			/// </summary>
			public void CheckProxy(int remove_VAt, int col_amount)
			{
				Left -= remove_VAt;
				Top -= col_amount;
				Right += remove_VAt;
				Bottom += col_amount;
			}

			public override int GetHashCode()
			{
				// Mixes Left with Top, Width and Height, each rotated by a different bit count, so
				// equal rectangles always get equal codes.
				return Left ^ (Top << 13 | Top >> 0x13) ^ (Width << 0x1a | Width >> 6) ^ (Height << 7 | Height >> 0x19);
			}

			public static implicit operator Rectangle(ExceptionDescriptor last) { return Rectangle.FromLTRB(last.Left, last.Top, last.Right, last.Bottom); }
			public static implicit operator ExceptionDescriptor(Rectangle param) { return new ExceptionDescriptor(param.Left, param.Top, param.Right, param.Bottom); }
		}

		private void MoveProducer(object reference, System.EventArgs cfg)
		{
			// If the list is not shown yet, the timer keeps running and this check repeats on the
			// next tick.
			if (DroppedDown)
			{
				m_CandidateStrategy.Stop();
				// Feeds a synthesized WM_CTLCOLORLISTBOX through WndProc, reaching the same border
				// painting as a real one.
				Message instance = ComputeProducer(this.Handle);
				WndProc(ref instance);
			}
		}

		private void SortProducer(object asset, System.Windows.Forms.MouseEventArgs token)
		{
			// The sender is the list window subclass, so its handle is the list box queried with
			// LB_GETITEMRECT.
			IntPtr listHandle = (asset as ConsumerDescriptor).Handle;
			// Skips entries at or beyond Items.Count, since the dictionary can still hold squares
			// for indices that no longer exist.
			var cnt = errorStrategy.Where(kv => kv.Key < Items.Count && CurrentRegion(listHandle, kv.Key, kv.Value).Contains(token.Location)).Select(kv => kv.Key).ToList();

			// Sorting from high to low means each RemoveAt leaves the lower indices still to
			// remove unchanged. For example, removing 5 and then 2 removes both intended items.
			cnt.Sort((a, b) => b.CompareTo(a));

			if (cnt.Any())
			{
				foreach (var item in cnt)
				{
					Items.RemoveAt(item);
					_ClassStrategy?.Invoke(item);
				}

				(asset as ConsumerDescriptor).GetProxy(true);
			}
		}

		/// <summary>
		/// Returns the list box handle from GetComboBoxInfo. Unlike ReadProducer, it ignores
		/// whether the call succeeded.
		/// </summary>
		internal static IntPtr GetProducer(IntPtr value)
		{
			ConfigUtilsInstance pComboBoxInfo = new ConfigUtilsInstance();
			pComboBoxInfo._ParserDescriptor = Marshal.SizeOf(typeof(ConfigUtilsInstance));
			RateStatus(value, ref pComboBoxInfo);

			return pComboBoxInfo.readerDescriptor;
		}

		private void ForgotProducer(object i, System.Windows.Forms.DrawItemEventArgs token)
		{
			token.DrawBackground();

			if (token.Index < 0) { return; }

			// Items must be strings, since any other type throws InvalidCastException here.
			string str = (string)this.Items[token.Index];

			Rectangle itemframe = token.Bounds;
			// Narrows the text area by its own height to leave a square at the right for the
			// cross, and indents the text by 5 pixels.
			itemframe.Width -= itemframe.Height;
			itemframe.X += 5;

			Brush pbrush = (token.State & DrawItemState.Selected) == DrawItemState.Selected ? new SolidBrush(Renci.Instances.DicUtilsInstance.SearchIndexer().CalcIndexer().ViewBatchProxy()) : new SolidBrush(Renci.Instances.DicUtilsInstance.SearchIndexer().CalcIndexer().ConcatBatchProxy);
			token.Graphics.FillRectangle(pbrush, token.Bounds);

			using (var bbrush = new SolidBrush(Renci.Instances.DicUtilsInstance.SearchIndexer().CalcIndexer().ComputeBatchProxy))
			{
				StringFormat sft = new StringFormat();
				sft.LineAlignment = StringAlignment.Center;
				token.Graphics.DrawString(str, token.Font, bbrush, itemframe, sft);
			}

			// With Bounds (0,0,200,27), the text area is 173 wide, so the square is (173,0,27,27)
			// and fuzz is 9. That gives cross lines from (182,9) to (191,18) and from (191,9) to
			// (182,18).
			Rectangle du = new Rectangle(itemframe.Width, itemframe.Y, itemframe.Height, itemframe.Height);
			int fuzz = itemframe.Height / 3;

			// The cross is drawn only on the selected item, but the square is recorded for every
			// drawn item, so clicks are hit-tested on any item.
			if ((token.State & DrawItemState.Selected) == DrawItemState.Selected)
			{
				Pen pen = new Pen(Renci.Instances.DicUtilsInstance.SearchIndexer().CalcIndexer().MoveBatchProxy(), 2);
				token.Graphics.DrawLine(pen, new Point(du.Left + fuzz, du.Top + fuzz), new Point(du.Right - fuzz, du.Bottom - fuzz));
				token.Graphics.DrawLine(pen, new Point(du.Right - fuzz, du.Top + fuzz), new Point(du.Left + fuzz, du.Bottom - fuzz));
				pen.Dispose();
			}

			pbrush.Dispose();

			// Overwrites any earlier square for this index, so the map holds the most recently
			// drawn position.
			errorStrategy[token.Index] = du;
		}

		protected override void WndProc(ref System.Windows.Forms.Message info)
		{
			switch (info.Msg)
			{
				case WM_PAINT:
					{
						base.WndProc(ref info);
						// After the default paint, draws a back-color line at the button's left
						// edge and a one-pixel border along the control's edge.
						if (this.DropDownStyle != System.Windows.Forms.ComboBoxStyle.Simple)
						{
							using (Graphics g = Graphics.FromHwnd(this.Handle))
							{
								using (Pen p = new Pen(Renci.Instances.DicUtilsInstance.SearchIndexer().CalcIndexer().ViewBatchProxy()))
								{
									int flatValue = this.FlatStyle == FlatStyle.Popup ? 1 : 0;
									g.DrawLine(new Pen(this.BackColor), this.Width - m_BaseStrategy - flatValue, 0, this.Width - m_BaseStrategy - flatValue, this.Height);
									g.DrawRectangle(p, 0, 0, this.Width - 1, this.Height - 1);
								}
							}
						}
					}
					break;

				case WM_CTLCOLORLISTBOX:
					base.WndProc(ref info);
					// Default handling runs first, and then the list border is drawn over it.
					// LParam holds the list window handle.
					InterruptProducer(info.LParam);
					break;

				default:
					base.WndProc(ref info);
					break;
			}
		}

		public void InterruptProducer(IntPtr last)
		{
			// GetWindowRect gives screen coordinates. The next three lines turn them into a
			// rectangle at 0,0 with the window's width and height.
			CancelProducer(last, out ExceptionDescriptor rect);
			rect.Right -= rect.Left;
			rect.Bottom -= rect.Top;
			rect.Left = rect.Top = 0;

			IntPtr hdc = RunProducer(last);
			ExceptionDescriptor rcb = rect;

			// Shrinks the rectangle by one pixel per side, so ExcludeClipRect leaves only the
			// outer one-pixel frame drawable and the Rectangle call changes only that frame.
			rcb.Left++;
			rcb.Top++;
			rcb.Right--;
			rcb.Bottom--;

			ExcludeProducer(hdc, rcb.Left, rcb.Top, rcb.Right, rcb.Bottom);

			Color acc = Renci.Instances.DicUtilsInstance.SearchIndexer().CalcIndexer().ViewBatchProxy();

			// Creates a one-pixel solid pen in the accent color and selects it for drawing. The
			// old pen is selected back before the new one is deleted, since a pen should not be
			// deleted while selected.
			IntPtr bpen = CollectProducer(PenStyles.PS_SOLID, 1, RevertProducer(acc.R, acc.G, acc.B));
			IntPtr oldpen = RemoveProducer(hdc, bpen);
			CountProducer(hdc, rect.Left, rect.Top, rect.Right, rect.Bottom);

			RemoveProducer(hdc, oldpen);
			ResolveProducer(bpen);

			// Releases the window DC obtained above, then gives the list window keyboard focus.
			WriteProducer(last, hdc);
			CheckProducer(last);
		}

		public Message ComputeProducer(IntPtr param)
		{
			return new Message()
			{
				HWnd = param,
				LParam = ReadProducer(param),
				WParam = IntPtr.Zero,
				Msg = WM_CTLCOLORLISTBOX,
				Result = IntPtr.Zero
			};
		}

		/// <summary>
		/// Unlike GetProducer, returns IntPtr.Zero when GetComboBoxInfo fails.
		/// </summary>
		public static IntPtr ReadProducer(IntPtr def)
		{
			ConfigUtilsInstance pComboBoxInfo;
			pComboBoxInfo = new ConfigUtilsInstance();
			pComboBoxInfo._ParserDescriptor = Marshal.SizeOf(pComboBoxInfo);

			if (!RateStatus(def, ref pComboBoxInfo))
			{
				return IntPtr.Zero;
			}

			return pComboBoxInfo.readerDescriptor; // Handle of the listbox part of the combo box
		}

		/// <summary>
		/// Packs red, green and blue into a GDI COLORREF with red in the low byte. For example,
		/// (0x10, 0x20, 0x30) gives 0x302010.
		/// </summary>
		public static int RevertProducer(int column_task, int ord_X, int template_ID)
		{
			return column_task | (ord_X << 0x8) | (template_ID << 0x10);
		}
	}
}
