using System.Resources;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace CloudAmazon.Properties
{
	[DebuggerNonUserCode]
	[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
	internal partial class Resources
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal Resources()
		{
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static ResourceManager Manager
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				if (Resources.resourceMan == null)
				{
					Resources.resourceMan = new ResourceManager("CloudAmazon.Properties.Resources", typeof(Resources).Assembly);
				}
				return Resources.resourceMan;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static CultureInfo Culture
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return Resources.resourceCulture;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				Resources.resourceCulture = value;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Bitmap LoadBitmapA()
		{
			return (Bitmap)Resources.Manager.GetObject("_16_exclamation_triangle_fill", Resources.resourceCulture);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Bitmap LoadBitmapB()
		{
			return (Bitmap)Resources.Manager.GetObject("_16_percent", Resources.resourceCulture);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Bitmap LoadBitmapC()
		{
			return (Bitmap)Resources.Manager.GetObject("_16_shuffle", Resources.resourceCulture);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Icon LoadIcon()
		{
			return (Icon)Resources.Manager.GetObject("Application_Icon", Resources.resourceCulture);
		}

		private static ResourceManager resourceMan;

		private static CultureInfo resourceCulture;
	}
}
