/*
 * Immutable pair of a culture name and a native language name, set in the constructor and read
 * through two getters; CultureInfo returns the culture string, not a System.Globalization object.
 */
namespace KHFBGDDGGEFDHEEPJAOLGBAPLDHICPMLBMLH
{
	struct CFGAKBCLEMLPLGFMGGCBJEPAIBILANHGJAOG
	{
		private string nativeLanguageName;
		private string cultureName;

		public CFGAKBCLEMLPLGFMGGCBJEPAIBILANHGJAOG(string culture, string language)
		{
			CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI.FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.FHDHCNPBDGBIPPDPBNLGPPFHAEJOALEEIOCK();

			nativeLanguageName = language;
			cultureName = culture;
		}

		public string NativeLanguage
		{
			get { return nativeLanguageName; }
		}

		public string CultureInfo
		{
			get { return cultureName; }
		}
	}
}
