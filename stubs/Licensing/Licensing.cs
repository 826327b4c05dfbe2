// Stand-in. Replacement of the licence library the program's licence checks call (LicenseManager, the explorer
// window, the accounts dialog). Written from those callers only: it reads license.xml (Expiration,
// Customer Name/Email, ProductFeatures Feature name=value, Signature), checks the expiry and the ECDSA
// signature (SHA-256, over the License element without its Signature) against the public key the
// caller passes, and gives this machine's id. It holds no key and creates no licence.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;

public class Customer
{
    public string Name { get; set; }

    public string Email { get; set; }
}

public class LicenseFeatures
{
    readonly Dictionary<string, string> values = new Dictionary<string, string>();

    internal LicenseFeatures(XElement element)
    {
        if (element != null)
        {
            foreach (XElement feature in element.Elements("Feature"))
            {
                values[(string)feature.Attribute("name")] = feature.Value;
            }
        }
    }

    public string GetValue(string name)
    {
        string value;
        return values.TryGetValue(name, out value) ? value : null;
    }
}

public class License
{
    readonly XElement element;

    License(XElement element)
    {
        this.element = element;
        ProductFeatures = new LicenseFeatures(element.Element("ProductFeatures"));
        XElement customer = element.Element("Customer");
        Customer = new Customer { Name = customer == null ? null : (string)customer.Element("Name"), Email = customer == null ? null : (string)customer.Element("Email") };
        string expiration = (string)element.Element("Expiration");
        Expiration = expiration == null ? DateTime.MaxValue : DateTime.Parse(expiration, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
    }

    public DateTime Expiration { get; private set; }

    public Customer Customer { get; private set; }

    public LicenseFeatures ProductFeatures { get; private set; }

    public static License Load(string xml)
    {
        return new License(XElement.Parse(xml));
    }

    /// <summary>
    /// Whether the Signature element signs the rest of the licence with the key (base64 DER public key).
    /// </summary>
    internal bool VerifySignature(string publicKey)
    {
        XElement signature = element.Element("Signature");
        if (signature == null)
        {
            return false;
        }
        XElement signed = new XElement(element);
        signed.Element("Signature").Remove();
        try
        {
            ISigner signer = SignerUtilities.GetSigner("SHA-256withECDSA");
            signer.Init(false, PublicKeyFactory.CreateKey(Convert.FromBase64String(publicKey)));
            byte[] data = Encoding.UTF8.GetBytes(signed.ToString(SaveOptions.DisableFormatting));
            signer.BlockUpdate(data, 0, data.Length);
            return signer.VerifySignature(Convert.FromBase64String(signature.Value.Trim()));
        }
        catch (FormatException)
        {
            return false;
        }
    }
}

public class ValidationIssue
{
    public string Message { get; set; }
}

public class ExpiredIssue : ValidationIssue
{
}

public class InvalidSignatureIssue : ValidationIssue
{
}

/// <summary>
/// The checks asked for a licence, run by AssertValidLicense.
/// </summary>
public class LicenseValidation
{
    internal readonly License License;

    internal readonly List<Func<License, ValidationIssue>> Checks = new List<Func<License, ValidationIssue>>();

    internal LicenseValidation(License license)
    {
        License = license;
    }

    public LicenseValidation And()
    {
        return this;
    }

    public IEnumerable<ValidationIssue> AssertValidLicense()
    {
        return Checks.Select(check => check(License)).Where(issue => issue != null).ToList();
    }
}

public static class LicenseCrypto
{
    public static LicenseValidation Validate(License license)
    {
        return new LicenseValidation(license);
    }

    public static LicenseValidation ExpirationDate(LicenseValidation validation)
    {
        validation.Checks.Add(license => license.Expiration < DateTime.UtcNow ? new ExpiredIssue { Message = "Licence expired on " + license.Expiration } : null);
        return validation;
    }

    public static LicenseValidation Signature(LicenseValidation validation, string publicKey)
    {
        validation.Checks.Add(license => license.VerifySignature(publicKey) ? null : new InvalidSignatureIssue { Message = "Licence signature is not valid" });
        return validation;
    }
}

public static class HardwareId
{
    /// <summary>
    /// This machine's id: a hash of the machine name, the processor count and the system version.
    /// </summary>
    public static string GetId()
    {
        string text = Environment.MachineName + "|" + Environment.ProcessorCount + "|" + Environment.OSVersion.VersionString;
        using (SHA1 sha = SHA1.Create())
        {
            return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "").Substring(0, 24);
        }
    }
}
