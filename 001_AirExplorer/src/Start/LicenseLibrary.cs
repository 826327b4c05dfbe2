using System.Collections.Generic;

// The licence library that the explorer window and the accounts dialog call to check license.xml
// (signature, expiry, machine id) is not in the tree and no registry serves it. This file holds
// only what compiles: it checks nothing, so every licence fails and the free edition stays in
// force. The licence issue replaces it with a working library.

namespace FileTransfer
{
    internal class ValidationIssue
    {
        public string Message { get; set; }
    }

    internal class LicenseFeatures
    {
        public string GetValue(string name) { return null; }
    }

    internal class License
    {
        public LicenseFeatures ProductFeatures { get; } = new LicenseFeatures();

        public static License Load(string text) { return new License(); }
    }

    internal class LicenseValidation
    {
        public LicenseValidation And() { return this; }

        public IEnumerable<ValidationIssue> AssertValidLicense()
        {
            yield return new ValidationIssue { Message = "no licence library" };
        }
    }

    internal static class LicenseCrypto
    {
        public static LicenseValidation Validate(License license) { return new LicenseValidation(); }

        public static LicenseValidation ExpirationDate(LicenseValidation validation) { return validation; }

        public static LicenseValidation Signature(LicenseValidation validation, string publicKey) { return validation; }
    }

    internal static class HardwareId
    {
        public static string GetId() { return null; }
    }
}

namespace Licensing
{
    internal class LicenseFeatures
    {
        public string Get(string name) { return null; }
    }

    internal class License
    {
        public LicenseFeatures ProductFeatures { get; } = new LicenseFeatures();

        public static License Load(string text) { return new License(); }
    }
}

namespace Licensing.Validation
{
    internal class ValidationFailure
    {
        public string Message { get; set; }
    }

    internal class LicenseValidation
    {
        public LicenseValidation And() { return this; }

        public IEnumerable<ValidationFailure> GetFailures()
        {
            yield return new ValidationFailure { Message = "no licence library" };
        }
    }

    internal static class LicenseValidator
    {
        public static LicenseValidation Validate(License license) { return new LicenseValidation(); }

        public static LicenseValidation CheckExpiration(LicenseValidation validation) { return validation; }

        public static LicenseValidation CheckSignature(LicenseValidation validation, string publicKey) { return validation; }
    }
}

namespace AirExplorer.Core
{
    internal static class MachineId
    {
        public static string GetHardwareId() { return null; }
    }
}
