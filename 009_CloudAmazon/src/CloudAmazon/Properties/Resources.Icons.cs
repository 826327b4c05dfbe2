// Written for the build: the provider's icons (_48_16x16, _48_32x32, _48_48x48) are missing from the
// tree (there is no .resx), so they are blank placeholders of those sizes.
using System.Drawing;

namespace CloudAmazon.Properties
{
	internal partial class Resources
	{
		internal static Bitmap _48_16x16
		{
			get { return new Bitmap(16, 16); }
		}

		internal static Bitmap _48_32x32
		{
			get { return new Bitmap(32, 32); }
		}

		internal static Bitmap _48_48x48
		{
			get { return new Bitmap(48, 48); }
		}
	}
}
