/*
 * Scales sizes, images and list columns by one display scale factor shared by all callers. The
 * factor is measured from the first control passed to CallStatus and kept in a static field. Most
 * helpers call CallStatus first, while SearchStatus throws if it has not run yet. The image
 * helpers load embedded artwork for the nearest available scale and resize it to the target size.
 */
using AirExplorer.Roles;
using CloudClient.Properties;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace Renci.Common
{
	class RuleStrategy
	{
		/// <summary>
		/// Zero means not yet measured. Otherwise the value is a multiple of 0.25.
		/// </summary>
		private static double parameterStrategy = 0;

		internal static void CallStatus(System.Windows.Forms.Control key)
		{
			if (parameterStrategy == 0) // Importart! Because all the forms uses the settings
			{
				using (Graphics g = key.CreateGraphics())
				{
					// Rounds the larger DPI down to a multiple of 25 percent of 96. For example,
					// 144 DPI gives 1.5, and 130 DPI gives 135 percent, floored to 125, so 1.25.
					parameterStrategy = (int)Math.Floor(Math.Max(g.DpiX, g.DpiY) / 96 * 100) / 25 * 25 / 100d;
				}
			}
		}

		internal static void IncludeStatus(ToolStrip setup)
		{
			CallStatus(setup);

			// Scales only upward, so at a factor of 1 or less the strip is left unchanged.
			if (parameterStrategy > 1)
			{
				int w = (int)(setup.ImageScalingSize.Width * parameterStrategy), h = (int)(setup.ImageScalingSize.Height * parameterStrategy);
				setup.ImageScalingSize = new Size(w, h);
				setup.AutoSize = false;
			}
		}

		internal static void PrintStatus(ContextMenuStrip menu)
		{
			CallStatus(menu);

			if (parameterStrategy > 1)
			{
				int w = (int)(menu.ImageScalingSize.Width * parameterStrategy), h = (int)(menu.ImageScalingSize.Height * parameterStrategy);
				menu.ImageScalingSize = new Size(w, h);
			}
		}

		internal static void InitStatus(ImageList task, Control col)
		{
			CallStatus(col);

			if (parameterStrategy > 1)
			{
				int w = (int)(task.ImageSize.Width * parameterStrategy), h = (int)(task.ImageSize.Height * parameterStrategy);

				// Each side is capped at 255 on its own, so a capped image can lose its aspect
				// ratio.
				if (w >= 256) { w = 255; }
				if (h >= 256) { h = 255; }

				task.ImageSize = new Size(w, h);
			}
		}

		internal static Image NewStatus(Image key, Control selection)
		{
			CallStatus(selection);

			if (parameterStrategy > 1)
			{
				int w = (int)(key.Width * parameterStrategy), h = (int)(key.Height * parameterStrategy);

				if (w >= 256) { w = 255; }
				if (h >= 256) { h = 255; }

				// Returns a new bitmap at the scaled size. When the factor is 1 or less, the input
				// image itself is returned.
				return (new Bitmap(key, new Size(w, h)));
			}

			return key;
		}

		internal static Size RegisterStatus(Size spec, Control attr)
		{
			CallStatus(attr);

			if (parameterStrategy > 1)
			{
				return new Size((int)(spec.Width * parameterStrategy), (int)(spec.Height * parameterStrategy));
			}

			return spec;
		}

		internal static int SelectStatus(int next_ident, Control token)
		{
			CallStatus(token);

			if (parameterStrategy > 1)
			{
				return (int)(next_ident * parameterStrategy);
			}

			return next_ident;
		}

		private static Image DefineStatus(string v, string connection)
		{
			// At scale 100, loads from the resource manager by the file name without its
			// extension, so the name must contain a dot or Substring throws. Other scales read the
			// embedded stream "CloudClient.Resources" + scale + "." + name and return null when it
			// is absent.
			if (v == "100")
			{
				return (Bitmap)CloudClient.Properties.Resources.ResourceManager.GetObject(connection.Substring(0, connection.LastIndexOf(".")));
			}

			v = "CloudClient.Resources" + v + ".";

			Stream st = typeof(RuleStrategy).GetTypeInfo().Assembly.GetManifestResourceStream(v + connection);
			if (st != null) { return Image.FromStream(st); }
			else { return null; }
		}

		private static Image CloneStatus(double first, string attr)
		{
			// Scale 1.5 becomes 150. On a miss, this tries larger scales in steps of 25 up to 200,
			// then smaller ones, so from 150 the order is 175, 200, 125, 100, 75.
			first = (int)(first * 100);

			Image i = DefineStatus(first.ToString(), attr);

			int j = (int)first;

			while (i == null)
			{
				if (j >= 200) { break; }
				j += 25;

				i = DefineStatus(j.ToString(), attr);
			}

			j = (int)first;

			while (i == null)
			{
				if (j <= 99) { break; }
				j -= 25;

				i = DefineStatus(j.ToString(), attr);
			}

			return i;
		}

		internal static Image InsertStatus(string spec, int ord_size, Control res, Image setup2 = null)
		{
			CallStatus(res);

			// At exactly 1, a supplied fallback image is returned without loading anything.
			if ((parameterStrategy == 1) && (setup2 != null)) { return setup2; }

			Image i = CloneStatus(parameterStrategy, spec);
			int s = (int)(ord_size * parameterStrategy);
			// Returns null when no scale had the image. Otherwise it resizes to ord_size times the
			// factor in width, keeps the aspect ratio, and disposes the loaded copy.
			if ((i == null) || (i.Width == s)) { return i; }
			Image ii = PatchStatus(i, s);
			i.Dispose();
			return ii;
		}

		internal static Image SearchStatus(MappingCode task, int mean_ord)
		{
			if (parameterStrategy == 0)
			{
				throw new Exception("DPI Scale not initialized");
			}

			// For example, 16 at 1.5 gives 24, so ViewMap's image is resized to 24 by 24. At 1.5,
			// 32 gives 48, and SortMap's image is returned as is.
			int fixval = (int)(mean_ord * parameterStrategy);

			if (fixval <= 16) { return task.PublishMap(); }
			else if (fixval < 32) { return PatchStatus(task.ViewMap(), fixval, fixval); }
			else if (fixval == 32) { return task.ViewMap(); }
			else if ((fixval > 32) && (fixval < 48)) { return PatchStatus(task.SortMap(), fixval, fixval); }
			else if (fixval == 48) { return task.SortMap(); }
			else { return PatchStatus(task.SortMap(), fixval, fixval); }
		}

		private static Image PatchStatus(Image config, int insert_CFGAt, int proc_high = 0)
		{
			// A height of 0 keeps the aspect ratio, so a 64 by 32 image at width 48 gets height
			// 24.
			if (proc_high == 0) { proc_high = (int)((config.Height * insert_CFGAt) / config.Width); }

			Bitmap resized = new Bitmap(insert_CFGAt, proc_high);

			using (Graphics g = Graphics.FromImage(resized))
			{
				g.SmoothingMode = SmoothingMode.HighQuality;
				g.InterpolationMode = InterpolationMode.HighQualityBicubic;
				g.PixelOffsetMode = PixelOffsetMode.HighQuality;

				g.DrawImage(config, new Rectangle(0, 0, insert_CFGAt, proc_high));
			}

			return resized;
		}

		internal static void PopStatus(ListView res)
		{
			CallStatus(res);

			foreach (ColumnHeader col in res.Columns)
			{
				int i;
				// Runs at any factor other than 1, so columns also shrink below 1. A changed width
				// loses another 10 percent, so 100 at 1.5 becomes 150 and then 135.
				if ((i = (int)(parameterStrategy * col.Width)) != col.Width)
				{
					col.Width = i - (int)(i * .10f);
				}
			}
		}
	}
}
