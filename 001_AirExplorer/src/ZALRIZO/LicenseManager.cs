/*
 * Decides whether the application runs licensed by reading license.xml from a folder obtained
 * through the IJCN… object and checking it against an embedded public key. A missing license.xml
 * counts as valid in all three checks. CheckLicense drives the flow: it calls VerifyLicense,
 * stores the outcome in the shared static state and raises LicenseValidated on success, after
 * which IsLicensed reports true. VerifyLicense adds a match of the license's "uhid" feature
 * against a local hardware id and a server query whose reply can reject the license.
 * IsLicenseValid and IsLicenseValidForMachine repeat the offline steps and report only through
 * their out parameters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Web;

namespace ZALRIZO
{
	internal partial class LicenseManager
	{
		/// <summary>
		/// True only after a successful CheckLicense; the Uninitialized, Checking and
		/// ExpiredConstraints states all give false.
		/// </summary>
		public static bool IsLicensed()
		{
			bool result;
			lock (LicenseManager.syncRoot)
			{
				result = (LicenseManager.state ==
				          LicenseManager.LicenseState.View);
			}
			return result;
		}

		/// <summary>
		/// Callers must run this before IsLicensed can return true, because only this method sets
		/// state to View.
		/// </summary>
		public static void CheckLicense()
		{
			// Checking stays in place while VerifyLicense runs, so an IsLicensed call made during
			// verification returns false.
			LicenseManager.state =
				LicenseManager.LicenseState.Checking;
			if (LicenseManager.VerifyLicense())
			{
				LicenseManager.state =
					LicenseManager.LicenseState.View;
				// The handler is copied to a local before the null test, so a handler removed
				// between the test and the call cannot cause a null invocation.
				BPNJMGADNINLMIMIODPPJPKJGOKKFFJGOGME licenseValidated = LicenseManager.LicenseValidated;
				if (licenseValidated != null)
				{
					licenseValidated();
					return;
				}
			}
			else
			{
				LicenseManager.state =
					LicenseManager.LicenseState.ExpiredConstraints;
			}
		}

		/// <summary>
		/// Checks the signature and the other rule failures of license.xml, but not the hardware
		/// match. For example, a file whose only failure is of type PJHP… returns false with
		/// expired set to true and expiration set to the license's date.
		/// </summary>
		internal static bool IsLicenseValid(out bool expired,
		                                    out DateTime expiration)
		{
			expired = false;
			expiration = DateTime.MinValue;
			if (!File.Exists(
				Path.Combine(IJCNLGPFOINPKDJEKAIOECNAHJLJBNLPFAGL.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().IMPKEPNLCCHPCCDAICMHHHBHJLJPPBDGMILI
				                                                  .BHJKLDILEFDIBBMAFIDAMADHLJIKLKLLAMML(), "license.xml")))
			{
				// No license file means nothing to reject, so the result is true with expired
				// false and expiration at DateTime.MinValue.
				return true;
			}
			string xml = File.ReadAllText(Path.Combine(
				IJCNLGPFOINPKDJEKAIOECNAHJLJBNLPFAGL.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().IMPKEPNLCCHPCCDAICMHHHBHJLJPPBDGMILI
				                                     .BHJKLDILEFDIBBMAFIDAMADHLJIKLKLLAMML(), "license.xml"));
			string pubKey =
				"MIIBKjCB4wYHKoZIzj0CATCB1wIBATAsBgcqhkjOPQEBAiEA/////wAAAAEAAAAAAAAAAAAAAAD///////////////8wWwQg/////wAAAAEAAAAAAAAAAAAAAAD///////////////wEIFrGNdiqOpPns+u9VXaYhrxlHQawzFOw9jvOPD4n0mBLAxUAxJ02CIbnBJNqZnjhE50mt4GffpAEIQNrF9Hy4SxCR/i85uVjpEDydwN9gS3rM6D0oTlF2JjClgIhAP////8AAAAA//////////+85vqtpxeehPO5ysL8YyVRAgEBA0IABN57je36nCXXbQJsj/oNMqLU0wVnhw2prFtEImm8btBfmUZUbJDflR7Hul/V5oeJBqP27UAG91VnsDIjrp0LJKc=";
			// The parsed license is kept because its Expiration is read again when a failure is
			// reported.
			EDPEHJFIPGEHADFBCPBLMMIDDKODHMBALLCD.DMJHBPBOCLIPMNFDCIHCKLDLBMHPALMKDFPC license =
				EDPEHJFIPGEHADFBCPBLMMIDDKODHMBALLCD.DMJHBPBOCLIPMNFDCIHCKLDLBMHPALMKDFPC.AFPAJLJGMPPLGGPABDOPLIPDADFDPIMBMKKE(xml);
			// The nested calls pass the parsed license and pubKey to the validator, and the
			// resulting failures are collected. An empty sequence means the license passed.
			IEnumerable<AABJEOLEDABANNKBNHANGLEKKDKFPKHMPNPP.MOOBBJCFFKMBAMDFGAKGOPPHPBPIOFDOANMB> errors =
				AABJEOLEDABANNKBNHANGLEKKDKFPKHMPNPP.GPDHKLKAPGMCNJGNGFFCLJNLHMOJGKFDHAOK.AMDFCGJHEILENADFJGNHOODHHIMHLMPMEIJM(
					AABJEOLEDABANNKBNHANGLEKKDKFPKHMPNPP.GPDHKLKAPGMCNJGNGFFCLJNLHMOJGKFDHAOK.AEPLKPMCJMICKNICPMLGIKCLFJKJKCPIMDHD(
						AABJEOLEDABANNKBNHANGLEKKDKFPKHMPNPP.GPDHKLKAPGMCNJGNGFFCLJNLHMOJGKFDHAOK.BOHJFFJGCKHNOGAFDAOEDKAABEEDMDENDBOH(license))
					.ONAOOJBIEODOLBDPPNKKJKPKMIPOMBLNMGBN(), pubKey)
				.FMDMHGLIPBNDGOPKAMBNKFHDCLIKJAFJOBHF();
			bool valid = true;
			foreach (AABJEOLEDABANNKBNHANGLEKKDKFPKHMPNPP.MOOBBJCFFKMBAMDFGAKGOPPHPBPIOFDOANMB failure in errors)
			{
				// Any failure at all, of any type, makes the result false.
				valid = false;
				if (failure is AABJEOLEDABANNKBNHANGLEKKDKFPKHMPNPP.PJHPJPEAKNAILJEHLFDDKGKGGLDDAMBHPIGJ)
				{
					expired = true;
					expiration = license.Expiration;
				}
			}
			return valid;
		}

		/// <summary>
		/// Same as IsLicenseValid, with one more step: a license with no failures still fails when
		/// its "uhid" feature differs from the local hardware id.
		/// </summary>
		internal static bool IsLicenseValidForMachine(out bool expired,
		                                              out DateTime expiration)
		{
			expired = false;
			expiration = DateTime.MinValue;
			if (!File.Exists(
				Path.Combine(IJCNLGPFOINPKDJEKAIOECNAHJLJBNLPFAGL.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().IMPKEPNLCCHPCCDAICMHHHBHJLJPPBDGMILI
				                                                  .BHJKLDILEFDIBBMAFIDAMADHLJIKLKLLAMML(), "license.xml")))
			{
				return true;
			}
			string xml = File.ReadAllText(Path.Combine(
				IJCNLGPFOINPKDJEKAIOECNAHJLJBNLPFAGL.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().IMPKEPNLCCHPCCDAICMHHHBHJLJPPBDGMILI
				                                     .BHJKLDILEFDIBBMAFIDAMADHLJIKLKLLAMML(), "license.xml"));
			string pubKey =
				"MIIBKjCB4wYHKoZIzj0CATCB1wIBATAsBgcqhkjOPQEBAiEA/////wAAAAEAAAAAAAAAAAAAAAD///////////////8wWwQg/////wAAAAEAAAAAAAAAAAAAAAD///////////////wEIFrGNdiqOpPns+u9VXaYhrxlHQawzFOw9jvOPD4n0mBLAxUAxJ02CIbnBJNqZnjhE50mt4GffpAEIQNrF9Hy4SxCR/i85uVjpEDydwN9gS3rM6D0oTlF2JjClgIhAP////8AAAAA//////////+85vqtpxeehPO5ysL8YyVRAgEBA0IABN57je36nCXXbQJsj/oNMqLU0wVnhw2prFtEImm8btBfmUZUbJDflR7Hul/V5oeJBqP27UAG91VnsDIjrp0LJKc=";
			EDPEHJFIPGEHADFBCPBLMMIDDKODHMBALLCD.DMJHBPBOCLIPMNFDCIHCKLDLBMHPALMKDFPC license =
				EDPEHJFIPGEHADFBCPBLMMIDDKODHMBALLCD.DMJHBPBOCLIPMNFDCIHCKLDLBMHPALMKDFPC.AFPAJLJGMPPLGGPABDOPLIPDADFDPIMBMKKE(xml);
			IEnumerable<AABJEOLEDABANNKBNHANGLEKKDKFPKHMPNPP.MOOBBJCFFKMBAMDFGAKGOPPHPBPIOFDOANMB> errors =
				AABJEOLEDABANNKBNHANGLEKKDKFPKHMPNPP.GPDHKLKAPGMCNJGNGFFCLJNLHMOJGKFDHAOK.AMDFCGJHEILENADFJGNHOODHHIMHLMPMEIJM(
					AABJEOLEDABANNKBNHANGLEKKDKFPKHMPNPP.GPDHKLKAPGMCNJGNGFFCLJNLHMOJGKFDHAOK.AEPLKPMCJMICKNICPMLGIKCLFJKJKCPIMDHD(
						AABJEOLEDABANNKBNHANGLEKKDKFPKHMPNPP.GPDHKLKAPGMCNJGNGFFCLJNLHMOJGKFDHAOK.BOHJFFJGCKHNOGAFDAOEDKAABEEDMDENDBOH(license))
					.ONAOOJBIEODOLBDPPNKKJKPKMIPOMBLNMGBN(), pubKey)
				.FMDMHGLIPBNDGOPKAMBNKFHDCLIKJAFJOBHF();
			bool valid = true;
			foreach (AABJEOLEDABANNKBNHANGLEKKDKFPKHMPNPP.MOOBBJCFFKMBAMDFGAKGOPPHPBPIOFDOANMB failure in errors)
			{
				valid = false;
				if (failure is AABJEOLEDABANNKBNHANGLEKKDKFPKHMPNPP.PJHPJPEAKNAILJEHLFDDKGKGGLDDAMBHPIGJ)
				{
					expired = true;
					expiration = license.Expiration;
				}
			}
			if (valid)
			{
				// The hardware test runs only when the signature checks passed, so a failed
				// license never reaches this comparison.
				string hardwareId = DFPNLEHJAJOCNGCKGLEEGLJBEJAHOAHBJBML.IKJDOAIJLHBBPJJOGKLFIKCPIBEAKKPAHFOA();
				if (license.ProductFeatures.GABAOCNEKNCGIAKOHOOPLJLLDAPFJPPKELIN("uhid") != hardwareId)
				{
					valid = false;
				}
			}
			return valid;
		}

		/// <summary>
		/// Runs the full check under syncRoot, which serializes concurrent calls, and writes the
		/// shared Expiration and LicensedTo fields as a side effect.
		/// </summary>
		private static bool VerifyLicense()
		{
			bool result;
			lock (LicenseManager.syncRoot)
			{
				string pubKey =
					"MIIBKjCB4wYHKoZIzj0CATCB1wIBATAsBgcqhkjOPQEBAiEA/////wAAAAEAAAAAAAAAAAAAAAD///////////////8wWwQg/////wAAAAEAAAAAAAAAAAAAAAD///////////////wEIFrGNdiqOpPns+u9VXaYhrxlHQawzFOw9jvOPD4n0mBLAxUAxJ02CIbnBJNqZnjhE50mt4GffpAEIQNrF9Hy4SxCR/i85uVjpEDydwN9gS3rM6D0oTlF2JjClgIhAP////8AAAAA//////////+85vqtpxeehPO5ysL8YyVRAgEBA0IABN57je36nCXXbQJsj/oNMqLU0wVnhw2prFtEImm8btBfmUZUbJDflR7Hul/V5oeJBqP27UAG91VnsDIjrp0LJKc=";
				string checkUrl = "http://www.licensing.example/store/checklic.php?hd=";
				if (!File.Exists(
					Path.Combine(
						IJCNLGPFOINPKDJEKAIOECNAHJLJBNLPFAGL.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().IMPKEPNLCCHPCCDAICMHHHBHJLJPPBDGMILI
						                                     .BHJKLDILEFDIBBMAFIDAMADHLJIKLKLLAMML(), "license.xml")))
				{
					result = true;
				}
				else
				{
					string xml = File.ReadAllText(Path.Combine(
						IJCNLGPFOINPKDJEKAIOECNAHJLJBNLPFAGL.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().IMPKEPNLCCHPCCDAICMHHHBHJLJPPBDGMILI
						                                     .BHJKLDILEFDIBBMAFIDAMADHLJIKLKLLAMML(), "license.xml"));
					EDPEHJFIPGEHADFBCPBLMMIDDKODHMBALLCD.DMJHBPBOCLIPMNFDCIHCKLDLBMHPALMKDFPC license =
						EDPEHJFIPGEHADFBCPBLMMIDDKODHMBALLCD.DMJHBPBOCLIPMNFDCIHCKLDLBMHPALMKDFPC.AFPAJLJGMPPLGGPABDOPLIPDADFDPIMBMKKE(xml);
					IEnumerable<AABJEOLEDABANNKBNHANGLEKKDKFPKHMPNPP.MOOBBJCFFKMBAMDFGAKGOPPHPBPIOFDOANMB> errors =
						AABJEOLEDABANNKBNHANGLEKKDKFPKHMPNPP.GPDHKLKAPGMCNJGNGFFCLJNLHMOJGKFDHAOK.AMDFCGJHEILENADFJGNHOODHHIMHLMPMEIJM(
							AABJEOLEDABANNKBNHANGLEKKDKFPKHMPNPP.GPDHKLKAPGMCNJGNGFFCLJNLHMOJGKFDHAOK.AEPLKPMCJMICKNICPMLGIKCLFJKJKCPIMDHD(
								AABJEOLEDABANNKBNHANGLEKKDKFPKHMPNPP.GPDHKLKAPGMCNJGNGFFCLJNLHMOJGKFDHAOK.BOHJFFJGCKHNOGAFDAOEDKAABEEDMDENDBOH(license))
							.ONAOOJBIEODOLBDPPNKKJKPKMIPOMBLNMGBN(), pubKey)
						.FMDMHGLIPBNDGOPKAMBNKFHDCLIKJAFJOBHF();
					// Expiration is overwritten on every failure, not only on one of type PJHP…,
					// so a rejected license still exposes its date. Only a PJHP… failure writes
					// the expiry message to the log.
					bool valid = true;
					foreach (AABJEOLEDABANNKBNHANGLEKKDKFPKHMPNPP.MOOBBJCFFKMBAMDFGAKGOPPHPBPIOFDOANMB failure in errors)
					{
						valid = false;
						LicenseManager.Expiration = license.Expiration;
						if (failure is AABJEOLEDABANNKBNHANGLEKKDKFPKHMPNPP.PJHPJPEAKNAILJEHLFDDKGKGGLDDAMBHPIGJ)
						{
							CloudClient.Export.Log.Instance.DoLog(CloudClient.Export.Log.LogImportance.Status,
							                                      "The license expired on " +
							                                      license.Expiration.ToString() + ". To continue using " +
							                                      LOBMDNPEIHNELMNAJEKLLILPNNECEJPNLECG
							                                     .OJPCNHFGCAOKANDJDIBONCOBPLAJHGBEGANJ() +
							                                      " Pro you must buy a new license");
						}
					}
					if (valid)
					{
						string hardwareId = DFPNLEHJAJOCNGCKGLEEGLJBEJAHOAHBJBML.IKJDOAIJLHBBPJJOGKLFIKCPIBEAKKPAHFOA();
						// A hardware mismatch returns false right away, skips the server query and
						// leaves LicensedTo unchanged.
						if (license.ProductFeatures.GABAOCNEKNCGIAKOHOOPLJLLDAPFJPPKELIN("uhid") != hardwareId)
						{
							result = false;
							return result;
						}
						// Any exception here, such as a timeout or a network error, is swallowed.
						// The result then stays true from the offline checks, but LicensedTo stays
						// unset.
						try
						{
							LicenseManager.TimeoutWebClient webClient =
								new LicenseManager.TimeoutWebClient();
							// The token hashes or encodes the hardware id, the "uacid" feature and
							// a fixed suffix together. It is sent as val, next to hd (the hardware
							// id) and act (the "uacid" value).
							string token = LOBMDNPEIHNELMNAJEKLLILPNNECEJPNLECG.JMLKKCNMDIKHPHDAFALLAPGBNBHMGIGKCBGK
							               (hardwareId + license.ProductFeatures.GABAOCNEKNCGIAKOHOOPLJLLDAPFJPPKELIN("uacid") +
							                "{LICENSE-CHECK-SALT}");
							string response = webClient.DownloadString(string.Concat(new string[]
							{
								checkUrl,
								hardwareId,
								"&act=",
								license.ProductFeatures.GABAOCNEKNCGIAKOHOOPLJLLDAPFJPPKELIN("uacid"),
								"&val=",
								token
							}));
							// Only the exact reply "4" rejects the license. Any other reply,
							// including an empty one, lets it through.
							if (response == "4")
							{
								result = false;
								return result;
							}
							// The customer name and email are URL-decoded and joined as "name -
							// email".
							LicenseManager.LicensedTo =
								HttpUtility.UrlDecode(license.Customer.Name) + " - " +
								HttpUtility.UrlDecode(license.Customer.Email);
							LicenseManager.Expiration =
								license.Expiration;
						}
						catch
						{
						}
					}
					result = valid;
				}
			}
			return result;
		}

		/// <summary>
		/// The instance constructor does nothing but the same CIKH… call; all the state lives in
		/// static members.
		/// </summary>
		public LicenseManager()
		{
			CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI.FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.FHDHCNPBDGBIPPDPBNLGPPFHAEJOALEEIOCK();
		}

		static LicenseManager()
		{
			// The static constructor runs before any static member is used, so syncRoot is
			// non-null before the first lock is taken.
			CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI.FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.FHDHCNPBDGBIPPDPBNLGPPFHAEJOALEEIOCK();
			LicenseManager.state =
				LicenseManager.LicenseState.Uninitialized;
			LicenseManager.syncRoot = new object();
			LicenseManager.Expiration = DateTime.MinValue;
		}

		/// <summary>
		/// Holds the lifecycle value. It is read under syncRoot in IsLicensed but written by
		/// CheckLicense without the lock.
		/// </summary>
		private static LicenseManager.LicenseState
			state;

		private static object syncRoot;

		/// <summary>
		/// Set only after a successful server query. It stays null when there is no license file,
		/// when the hardware does not match, or when the query throws.
		/// </summary>
		internal static string LicensedTo;

		/// <summary>
		/// Starts at DateTime.MinValue. VerifyLicense sets it to the license's date on any failure
		/// and after a successful server query.
		/// </summary>
		internal static DateTime Expiration;

		/// <summary>
		/// Raised by CheckLicense only on success, and it is raised again on every successful call.
		/// </summary>
		public static BPNJMGADNINLMIMIODPPJPKJGOKKFFJGOGME LicenseValidated;

		/// <summary>
		/// A WebClient that gives each request a time limit, so a server that does not answer
		/// cannot block VerifyLicense, which holds syncRoot, for the default timeout.
		/// </summary>
		private class TimeoutWebClient : WebClient
		{
			protected override WebRequest GetWebRequest(Uri address)
			{
				WebRequest webRequest = base.GetWebRequest(address);
				// The value is in milliseconds, so each request is given up after 4 seconds, and
				// VerifyLicense's catch then swallows the exception.
				webRequest.Timeout = 4000;
				return webRequest;
			}

			public TimeoutWebClient()
			{
				CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI.FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.FHDHCNPBDGBIPPDPBNLGPPFHAEJOALEEIOCK();
			}
		}
	}
}
