/*
 * Keeps one shared settings object for the process and supplies default values for named settings.
 * The static constructor creates that single instance, and KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD
 * hands it out. The instance constructor creates the store with a file name ending in ".xml" and
 * subscribes two handlers. One handler maps each known key to a fixed default, and the other does
 * nothing.
 */
using System;
using System.Globalization;
using System.Linq;

namespace ZALRIZO
{
	internal class IJCNLGPFOINPKDJEKAIOECNAHJLJBNLPFAGL
	{
		private static IJCNLGPFOINPKDJEKAIOECNAHJLJBNLPFAGL instance;

		public IMPKEPNLCCHPCCDAICMHHHBHJLJPPBDGMILI IMPKEPNLCCHPCCDAICMHHHBHJLJPPBDGMILI;

		public bool GPIIFAJFFDCIKECGPPKJFOBCHMDIIELBMGGE;

		public bool LLIJIAJMGOIBKDOMCAGHIPCKBACKAGJODDLC;

		public bool GCKIMCFMGEEBCBMEBFEBKGJCJAAIPPBIHELF;

		static IJCNLGPFOINPKDJEKAIOECNAHJLJBNLPFAGL()
		{
			CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI.FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.FHDHCNPBDGBIPPDPBNLGPPFHAEJOALEEIOCK();
			IJCNLGPFOINPKDJEKAIOECNAHJLJBNLPFAGL.instance = new IJCNLGPFOINPKDJEKAIOECNAHJLJBNLPFAGL();
		}

		/// <summary>
		/// Returns the instance made in the static constructor, so every caller gets the same
		/// object.
		/// </summary>
		public static IJCNLGPFOINPKDJEKAIOECNAHJLJBNLPFAGL KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD()
		{
			return IJCNLGPFOINPKDJEKAIOECNAHJLJBNLPFAGL.instance;
		}

		public IJCNLGPFOINPKDJEKAIOECNAHJLJBNLPFAGL()
		{
			CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI.FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.FHDHCNPBDGBIPPDPBNLGPPFHAEJOALEEIOCK();
			this.GPIIFAJFFDCIKECGPPKJFOBCHMDIIELBMGGE = false;
			this.GCKIMCFMGEEBCBMEBFEBKGJCJAAIPPBIHELF = false;
			// The file name is the lowercased result plus ".xml"; for example, "App" gives
			// "app.xml". ToLower uses the current culture.
			this.IMPKEPNLCCHPCCDAICMHHHBHJLJPPBDGMILI = new IMPKEPNLCCHPCCDAICMHHHBHJLJPPBDGMILI("", string.Concat(LOBMDNPEIHNELMNAJEKLLILPNNECEJPNLECG.OPIFOHPIHFMDOPIDPDIMLCLFJNEKIDCEECAF().ToLower(), ".xml"));
			// The handlers are attached only after the store is built, so events raised inside its
			// constructor reach neither handler.
			this.IMPKEPNLCCHPCCDAICMHHHBHJLJPPBDGMILI.AFKCLAFDELFECIPPFFCGDJLINJLEDDJAOBDK += new IMPKEPNLCCHPCCDAICMHHHBHJLJPPBDGMILI.JFIAFCBDGHBPFBLJPCHILLOKIDDPPOEIMFDC(this.OnDefaultValueNeeded);
			this.IMPKEPNLCCHPCCDAICMHHHBHJLJPPBDGMILI.PFBKKIDLGJANBLLOKOIDPMEKBMHMPCPAECID += new IMPKEPNLCCHPCCDAICMHHHBHJLJPPBDGMILI.PLGBHJHJINOBDJNIKDIHKBFPJIJOPEOAONBH(this.OnSettingChanged);
		}

		private void OnSettingChanged(object sender, AAKHFMJBFBNJBKMGMBAJGCHOICLJCHEJCGLC args)
		{
		}

		/// <summary>
		/// The key is matched case-sensitively. An unknown key returns without touching args.Value.
		/// The defaults mix int, bool and string types, and callers must read each one as its type.
		/// </summary>
		private void OnDefaultValueNeeded(object sender, BNHBMIAFEOLOHIMKMCGMPLHIKENALDDLGIJB args)
		{
			switch (args.JBLHMFAACGMJIIHLJAFDFCOBDADDPGFAKLEM())
			{
				case "ClearCompleted":
					{
						args.Value = 1;
						break;
					}
				case "Language":
					{
						// Reads the culture at the time of the call, for example "en-US". Under
						// the invariant culture this is "".
						args.Value = CultureInfo.CurrentCulture.Name;
						break;
					}
				case "LocalTreeVisible":
					{
						args.Value = true;
						break;
					}
				case "OnePanel":
					{
						args.Value = false;
						break;
					}
				case "ConcurrentDownloads":
					{
						args.Value = 9;
						break;
					}
				case "ConcurrentUploads":
					{
						args.Value = 9;
						break;
					}
				case "ConcurrentDownloadsPerSite":
					{
						args.Value = 4;
						break;
					}
				case "ConcurrentUploadsPerSite":
					{
						args.Value = 4;
						break;
					}
				case "EnableDownloadSpeedLimit":
					{
						args.Value = false;
						break;
					}
				case "EnableUploadSpeedLimit":
					{
						args.Value = false;
						break;
					}
				case "DownloadSpeedLimit":
					{
						args.Value = 700;
						break;
					}
				case "UploadSpeedLimit":
					{
						args.Value = 700;
						break;
					}
				case "Retries":
					{
						args.Value = 30;
						break;
					}
				case "UseProxy":
					{
						args.Value = false;
						break;
					}
				case "ProxyAddress":
					{
						args.Value = "";
						break;
					}
				case "ProxyPort":
					{
						args.Value = 8080;
						break;
					}
				case "ProxyUser":
					{
						args.Value = "";
						break;
					}
				case "ProxyPass":
					{
						args.Value = "";
						break;
					}
				case "LastVersioncheck":
					{
						BNHBMIAFEOLOHIMKMCGMPLHIKENALDDLGIJB setting = args;
						DateTime minValue = DateTime.MinValue;
						// The minimum date is formatted with the current culture, so the stored
						// text differs by locale, for example "1/1/0001 12:00:00 AM" in en-US.
						setting.Value = minValue.ToString();
						break;
					}
				default:
					{
						return;
					}
			}
		}
	}
}
