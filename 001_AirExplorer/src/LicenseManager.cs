using System;
using System.Collections.Generic;
using System.Net;
using System.Web;
using System.IO;
using System.Windows.Forms;

class LicenseManager
{
    #region Members

    private static LicenseState licenseState = LicenseState.NotChecked;
    private static object syncRoot = new object();

    #endregion

    #region Properties

    internal static string customerInfo;
    internal static DateTime licenseExpiration = DateTime.MinValue;
    public static LicenseCheckCallback validationCallback;

    #endregion Properties

    #region Methods

    public static bool IsLicensed()
    {
        lock (syncRoot)
        {
            return licenseState == LicenseState.Licensed;
        }
    }

    public static void CheckLicenseState()
    {
        licenseState = LicenseState.Unlicensed;
        if (VerifyLicenseOnline())
        {
            licenseState = LicenseState.Licensed;
            if (validationCallback != null)
                validationCallback();
        }
        else
        {
            licenseState = LicenseState.Pending;
        }
    }

    internal static bool TryGetLicenseExpiry(out bool expired, out DateTime expiration)
    {
        expired = false;
        expiration = DateTime.MinValue;

        if (!System.IO.File.Exists(Path.Combine(SettingsProvider.XiC8eqUno9().ADr8QcJ5GA.nptOde53gx(), "license.xml")))
            return true;

        string fileLicense = System.IO.File.ReadAllText(Path.Combine(SettingsProvider.XiC8eqUno9().ADr8QcJ5GA.nptOde53gx(), "license.xml"));
        string publicKey = "MIIBKjCB4wYHKoZIzj0CATCB1wIBATAsBgcqhkjOPQEBAiEA/////wAAAAEAAAAAAAAAAAAAAAD///////////////8wWwQg/////wAAAAEAAAAAAAAAAAAAAAD///////////////wEIFrGNdiqOpPns+u9VXaYhrxlHQawzFOw9jvOPD4n0mBLAxUAxJ02CIbnBJNqZnjhE50mt4GffpAEIQNrF9Hy4SxCR/i85uVjpEDydwN9gS3rM6D0oTlF2JjClgIhAP////8AAAAA//////////+85vqtpxeehPO5ysL8YyVRAgEBA0IABN57je36nCXXbQJsj/oNMqLU0wVnhw2prFtEImm8btBfmUZUbJDflR7Hul/V5oeJBqP27UAG91VnsDIjrp0LJKc=";
        License license = License.nRFvroWcIx(fileLicense);
        IEnumerable<ValidationIssue> validationErrors = LicenseCrypto.aRhoFPT6ML(LicenseCrypto.fBRodHhYP8(LicenseCrypto.CtjoDkIpY0(license)).HXekprD6W0(), publicKey).ay5kTbJtM8();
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
        return valid;
    }

    internal static bool TryValidateLicense(out bool expired, out DateTime expiration)
    {
        expired = false;
        expiration = DateTime.MinValue;

        if (!System.IO.File.Exists(Path.Combine(SettingsProvider.XiC8eqUno9().ADr8QcJ5GA.nptOde53gx(), "license.xml")))
            return true;

        string fileLicense = System.IO.File.ReadAllText(Path.Combine(SettingsProvider.XiC8eqUno9().ADr8QcJ5GA.nptOde53gx(), "license.xml"));
        string publicKey = "MIIBKjCB4wYHKoZIzj0CATCB1wIBATAsBgcqhkjOPQEBAiEA/////wAAAAEAAAAAAAAAAAAAAAD///////////////8wWwQg/////wAAAAEAAAAAAAAAAAAAAAD///////////////wEIFrGNdiqOpPns+u9VXaYhrxlHQawzFOw9jvOPD4n0mBLAxUAxJ02CIbnBJNqZnjhE50mt4GffpAEIQNrF9Hy4SxCR/i85uVjpEDydwN9gS3rM6D0oTlF2JjClgIhAP////8AAAAA//////////+85vqtpxeehPO5ysL8YyVRAgEBA0IABN57je36nCXXbQJsj/oNMqLU0wVnhw2prFtEImm8btBfmUZUbJDflR7Hul/V5oeJBqP27UAG91VnsDIjrp0LJKc=";
        License license = License.nRFvroWcIx(fileLicense);
        IEnumerable<ValidationIssue> validationErrors = LicenseCrypto.aRhoFPT6ML(LicenseCrypto.fBRodHhYP8(LicenseCrypto.CtjoDkIpY0(license)).HXekprD6W0(), publicKey).ay5kTbJtM8();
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

        if (valid)
        {
            string hardwareId = HardwareId.YvxqQhm4I1();
            if (license.ProductFeatures.lAVJzdiA0d("uhid") != hardwareId)
                valid = false;
        }
        
        return valid;
    }

    private static bool VerifyLicenseOnline()
    {
        string publicKey = "MIIBKjCB4wYHKoZIzj0CATCB1wIBATAsBgcqhkjOPQEBAiEA/////wAAAAEAAAAAAAAAAAAAAAD///////////////8wWwQg/////wAAAAEAAAAAAAAAAAAAAAD///////////////wEIFrGNdiqOpPns+u9VXaYhrxlHQawzFOw9jvOPD4n0mBLAxUAxJ02CIbnBJNqZnjhE50mt4GffpAEIQNrF9Hy4SxCR/i85uVjpEDydwN9gS3rM6D0oTlF2JjClgIhAP////8AAAAA//////////+85vqtpxeehPO5ysL8YyVRAgEBA0IABN57je36nCXXbQJsj/oNMqLU0wVnhw2prFtEImm8btBfmUZUbJDflR7Hul/V5oeJBqP27UAG91VnsDIjrp0LJKc=";
        string serviceUrl = "http://licensing.example/store/checklic.php?hd=";
        lock (syncRoot)
        {
            if (!System.IO.File.Exists(Path.Combine(SettingsProvider.XiC8eqUno9().ADr8QcJ5GA.nptOde53gx(), "license.xml")))
                return true;

            string fileLicense = System.IO.File.ReadAllText(Path.Combine(SettingsProvider.XiC8eqUno9().ADr8QcJ5GA.nptOde53gx(), "license.xml"));
            License license = License.nRFvroWcIx(fileLicense);
            IEnumerable<ValidationIssue> validationErrors = LicenseCrypto.aRhoFPT6ML(LicenseCrypto.fBRodHhYP8(LicenseCrypto.CtjoDkIpY0(license)).HXekprD6W0(), publicKey).ay5kTbJtM8();
            bool valid = true;
            foreach (var validationError in validationErrors)
            {
                valid = false;
                licenseExpiration = license.Expiration;

                if (validationError is ExpiredIssue)
                {
                    CloudClient.Export.Log.Instance.DoLog(CloudClient.Export.Log.LogImportance.Status, "The license expired on " + license.Expiration.ToString() + ". " +
                        "To continue using " + Common.Utilities.CommonUtilities.AppName() + " Pro you must buy a new license");
                }

            }
            if (valid)
            {
                string hardwareId = HardwareId.YvxqQhm4I1();
                if (license.ProductFeatures.lAVJzdiA0d("uhid") != hardwareId)
                    return false;

                try
                {
                    TimeoutWebClient webClient = new TimeoutWebClient();
                    string val = Common.Utilities.CommonUtilities.ComputeMd5Hash(hardwareId + license.ProductFeatures.lAVJzdiA0d("uacid") + "{LICENSE-CHECK-SALT}");
                    string check = webClient.DownloadString(serviceUrl + hardwareId + "&act=" + license.ProductFeatures.lAVJzdiA0d("uacid") + "&val=" + val);
                    if (check == "4")
                        return false;

                    customerInfo = HttpUtility.UrlDecode(license.Customer.Name) + " - " + HttpUtility.UrlDecode(license.Customer.Email);
                    licenseExpiration = license.Expiration;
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
            result.Timeout = 4000;
            return result;
        }

        #endregion Methods
    }

    #endregion Classes
}
