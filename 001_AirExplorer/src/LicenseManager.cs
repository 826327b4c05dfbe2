/*
 * Decides whether the program runs as the paid edition by reading license.xml from the data folder
 * and checking it against an embedded public key and an expiry date. The online path also ties the
 * license to this machine's hardware id and asks a licensing service about it. CheckLicenseState
 * drives that path through VerifyLicenseOnline, records the outcome in the shared licenseState and
 * raises LicenseActivated on success, while IsLicensed and GetEdition only read that state.
 * CheckLicense and TryValidateLicense repeat the offline part and report expiry through out
 * parameters. LicensedTo, ActivationCode and ExpirationDate are filled as side effects of the
 * online check.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Web;
using System.IO;
using System.Windows.Forms;

internal class LicenseChecker
{
    #region Members

    /// <summary>
    /// Starts as NotChecked, so IsLicensed returns false until CheckLicenseState has run and set
    /// Licensed.
    /// </summary>
    private static LicenseState licenseState = LicenseState.NotChecked;
    /// <summary>
    /// Guards the read in IsLicensed and the whole body of VerifyLicenseOnline, so an edition query
    /// waits while an online check, including its web request, is running.
    /// </summary>
    private static object syncRoot = new object();

    #endregion

    #region Properties

    public static string LicensedTo;
    public static string ActivationCode;
    public static DateTime ExpirationDate = DateTime.MinValue;
    /// <summary>
    /// Invoked with no arguments from CheckLicenseState, and only after a successful online check;
    /// a null value means no listener is called.
    /// </summary>
    public static LicenseActivatedHandler LicenseActivated;

    #endregion Properties

    #region Methods

    public static bool IsLicensed()
    {
        lock (syncRoot)
        {
            return licenseState == LicenseState.Licensed;
        }
    }

    public static string GetEdition()
    {
        // Every state other than Licensed, including NotChecked and Pending, yields the free
        // edition.
        return IsLicensed() ? "Pro" : "Free";
    }

    public static void CheckLicenseState()
    {
        // Set before the online check so that, while it runs, the state cannot still read Licensed
        // from an earlier check.
        licenseState = LicenseState.Unlicensed;
        if (VerifyLicenseOnline())
        {
            licenseState = LicenseState.Licensed;
            if (LicenseActivated != null)
                LicenseActivated();
        }
        else
        {
            // Pending records a failed check; IsLicensed treats it the same as Unlicensed.
            licenseState = LicenseState.Pending;
        }
    }

    /// <summary>
    /// Checks the license file offline, covering signature and expiry only, with no hardware or
    /// server check. It returns true when no license file exists, so a true result is not proof of
    /// a paid license.
    /// </summary>
    internal static bool CheckLicense(out bool expired, out DateTime expiration)
    {
        expired = false;
        expiration = DateTime.MinValue;

        if (!System.IO.File.Exists(Path.Combine(AppConfiguration.AppSettings.GetInstance().configStore.GetDataFolder(), "license.xml")))
            return true;

        string fileLicense = System.IO.File.ReadAllText(Path.Combine(AppConfiguration.AppSettings.GetInstance().configStore.GetDataFolder(), "license.xml"));
        string publicKey = "MIIBKjCB4wYHKoZIzj0CATCB1wIBATAsBgcqhkjOPQEBAiEA/////wAAAAEAAAAAAAAAAAAAAAD///////////////8wWwQg/////wAAAAEAAAAAAAAAAAAAAAD///////////////wEIFrGNdiqOpPns+u9VXaYhrxlHQawzFOw9jvOPD4n0mBLAxUAxJ02CIbnBJNqZnjhE50mt4GffpAEIQNrF9Hy4SxCR/i85uVjpEDydwN9gS3rM6D0oTlF2JjClgIhAP////8AAAAA//////////+85vqtpxeehPO5ysL8YyVRAgEBA0IABN57je36nCXXbQJsj/oNMqLU0wVnhw2prFtEImm8btBfmUZUbJDflR7Hul/V5oeJBqP27UAG91VnsDIjrp0LJKc=";
        License license = License.Load(fileLicense);
        // Chains the expiry check and the signature check against publicKey and collects every
        // failing one; an empty result means the license passed both.
        IEnumerable<ValidationIssue> validationErrors = LicenseCrypto.Signature(LicenseCrypto.ExpirationDate(LicenseCrypto.Validate(license)).And(), publicKey).AssertValidLicense();
        bool valid = true;
        // Any issue makes the result false, but only an ExpiredIssue fills the out parameters, so
        // a bad signature gives false with expired still false.
        foreach (var validationError in validationErrors)
        {
            valid = false;

            if (validationError is ExpiredIssue)
            {
                expired = true;
                expiration = license.Expiration;
            }

        }
        return valid;
    }

    /// <summary>
    /// Runs the same offline checks as CheckLicense plus a hardware match: a validly signed,
    /// unexpired license still fails if its uhid feature differs from HardwareId.GetId(). It also
    /// returns true when no license file exists.
    /// </summary>
    internal static bool TryValidateLicense(out bool expired, out DateTime expiration)
    {
        expired = false;
        expiration = DateTime.MinValue;

        if (!System.IO.File.Exists(Path.Combine(AppConfiguration.AppSettings.GetInstance().configStore.GetDataFolder(), "license.xml")))
            return true;

        string fileLicense = System.IO.File.ReadAllText(Path.Combine(AppConfiguration.AppSettings.GetInstance().configStore.GetDataFolder(), "license.xml"));
        string publicKey = "MIIBKjCB4wYHKoZIzj0CATCB1wIBATAsBgcqhkjOPQEBAiEA/////wAAAAEAAAAAAAAAAAAAAAD///////////////8wWwQg/////wAAAAEAAAAAAAAAAAAAAAD///////////////wEIFrGNdiqOpPns+u9VXaYhrxlHQawzFOw9jvOPD4n0mBLAxUAxJ02CIbnBJNqZnjhE50mt4GffpAEIQNrF9Hy4SxCR/i85uVjpEDydwN9gS3rM6D0oTlF2JjClgIhAP////8AAAAA//////////+85vqtpxeehPO5ysL8YyVRAgEBA0IABN57je36nCXXbQJsj/oNMqLU0wVnhw2prFtEImm8btBfmUZUbJDflR7Hul/V5oeJBqP27UAG91VnsDIjrp0LJKc=";
        License license = License.Load(fileLicense);
        IEnumerable<ValidationIssue> validationErrors = LicenseCrypto.Signature(LicenseCrypto.ExpirationDate(LicenseCrypto.Validate(license)).And(), publicKey).AssertValidLicense();
        bool valid = true;
        foreach (var validationError in validationErrors)
        {
            valid = false;

            if (validationError is ExpiredIssue)
            {
                expired = true;
                expiration = license.Expiration;
            }

        }

        // The hardware comparison runs only after signature and expiry pass, so an expired license
        // is reported as expired rather than as a hardware mismatch.
        if (valid)
        {
            string hardwareId = HardwareId.GetId();
            if (license.ProductFeatures.GetValue("uhid") != hardwareId)
                valid = false;
        }
        
        return valid;
    }

    /// <summary>
    /// Full check used by CheckLicenseState. Unlike the offline methods it returns false when the
    /// file is missing; otherwise it checks signature, expiry and hardware, then asks the licensing
    /// service about this hardware id and activation code.
    /// </summary>
    private static bool VerifyLicenseOnline()
    {
        string publicKey = "MIIBKjCB4wYHKoZIzj0CATCB1wIBATAsBgcqhkjOPQEBAiEA/////wAAAAEAAAAAAAAAAAAAAAD///////////////8wWwQg/////wAAAAEAAAAAAAAAAAAAAAD///////////////wEIFrGNdiqOpPns+u9VXaYhrxlHQawzFOw9jvOPD4n0mBLAxUAxJ02CIbnBJNqZnjhE50mt4GffpAEIQNrF9Hy4SxCR/i85uVjpEDydwN9gS3rM6D0oTlF2JjClgIhAP////8AAAAA//////////+85vqtpxeehPO5ysL8YyVRAgEBA0IABN57je36nCXXbQJsj/oNMqLU0wVnhw2prFtEImm8btBfmUZUbJDflR7Hul/V5oeJBqP27UAG91VnsDIjrp0LJKc=";
        string serviceUrl = "http://licensing.example/store/checklic.php?hd=";
        lock (syncRoot)
        {
            // No licence file: nothing to check with the server, so not licensed.
            if (!System.IO.File.Exists(Path.Combine(AppConfiguration.AppSettings.GetInstance().configStore.GetDataFolder(), "license.xml")))
                return false;

            string fileLicense = System.IO.File.ReadAllText(Path.Combine(AppConfiguration.AppSettings.GetInstance().configStore.GetDataFolder(), "license.xml"));
            License license = License.Load(fileLicense);
            IEnumerable<ValidationIssue> validationErrors = LicenseCrypto.Signature(LicenseCrypto.ExpirationDate(LicenseCrypto.Validate(license)).And(), publicKey).AssertValidLicense();
            bool valid = true;
            foreach (var validationError in validationErrors)
            {
                valid = false;
                // Set for every issue, not only expiry, so ExpirationDate holds the file's date
                // even when only the signature fails.
                ExpirationDate = license.Expiration;

                if (validationError is ExpiredIssue)
                {
                    CloudClient.Export.Log.Instance.DoLog(CloudClient.Export.Log.LogImportance.Status, "The license expired on " + license.Expiration.ToString() + ". " +
                        "To continue using " + AppInfo.GetProductName() + " Pro you must buy a new license");
                }

            }
            if (valid)
            {
                string hardwareId = HardwareId.GetId();
                if (license.ProductFeatures.GetValue("uhid") != hardwareId)
                    return false;

                // If anything in this block throws, the empty catch leaves valid true, so the
                // method still returns true while ActivationCode and LicensedTo keep their earlier
                // values.
                try
                {
                    TimeoutWebClient webClient = new TimeoutWebClient();
                    // The val parameter is an MD5 hash of the hardware id, the activation code and
                    // a fixed suffix, sent alongside both values.
                    string val = AppInfo.ComputeMd5Hash(hardwareId + license.ProductFeatures.GetValue("uacid") + "{LICENSE-CHECK-SALT}");
                    string check = webClient.DownloadString(serviceUrl + hardwareId + "&act=" + license.ProductFeatures.GetValue("uacid") + "&val=" + val);
                    // Only a reply of "4" rejects the license; any other reply goes on to store
                    // the customer details.
                    if (check == "4")
                        return false;

                    ActivationCode = license.ProductFeatures.GetValue("uacid");
                    LicensedTo = HttpUtility.UrlDecode(license.Customer.Name) + " - " + HttpUtility.UrlDecode(license.Customer.Email);
                    ExpirationDate = license.Expiration;
                }
                catch
                {
                }
            }
            return valid;
        }
    }

    #endregion Methods

    #region Classes

    /// <summary>
    /// NotChecked is the starting value; Pending and Unlicensed both count as not licensed.
    /// </summary>
    private enum LicenseState
    {
        Unlicensed = 0,
        Pending = 1,
        Licensed = 2,
        NotChecked = 3
    }

    private class TimeoutWebClient : WebClient
    {
        #region Methods

        protected override WebRequest GetWebRequest(Uri uri)
        {
            WebRequest result = base.GetWebRequest(uri);
            // Limits each request to 4000 ms, which also bounds how long VerifyLicenseOnline holds
            // syncRoot while it waits for the service.
            result.Timeout = 4000;
            return result;
        }

        #endregion Methods
    }

    #endregion Classes
}
