/*
 * Builds a machine identifier from WMI properties of the processor, the BIOS and the base board.
 * The text is MD5-hashed and the hash is written as uppercase hex in hyphenated groups. Value
 * computes the identifier on its first call and caches it in a static field. PushMerchant reads
 * one property from the first instance of a WMI class whose property can be read, and the
 * Prepare/Login/Restart helpers chain those reads for each hardware part.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Management;

namespace AirExplorer.Filter
{
    internal class BridgeListenerFilter
    {
        private static string _ImporterDatabase = string.Empty;

        public static string Value() {
            lock (_ImporterDatabase) {
                // Only the first call queries WMI. Later calls return the cached hash, because a
                // formatted MD5 is never empty.
                if (string.IsNullOrEmpty(_ImporterDatabase)) {
                    // The labels, their order and the newlines all feed the hash. Changing any of
                    // them, or any source property, changes the resulting identifier on every
                    // machine.
                    _ImporterDatabase = RevertParser("CPU >> " + PrepareMerchant() + "\nBIOS >> " + LoginMerchant() + "\nBASE >> " + RestartMerchant());
                }
            }

            return _ImporterDatabase;
        }

        private static string RevertParser(string input) {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            // ASCIIEncoding turns every non-ASCII character into '?', so values that differ only
            // in such characters hash the same.
            byte[] bytes = new ASCIIEncoding().GetBytes(input);

            return RateMerchant(md5.ComputeHash(bytes));
        }

        /// <summary>
        /// Writes two uppercase hex digits per byte, high nibble first, and adds a hyphen after
        /// every second byte. Example: 0x3A gives hi=3 and lo=10, so "3A"; a 16-byte MD5 gives 32
        /// digits in 8 groups of 4.
        /// </summary>
        private static string RateMerchant(byte[] reference) {
            string fragment = string.Empty;

            for (int i = 0; i < reference.Length; i++) {
                byte bit16 = reference[i];
                int hi = (bit16 >> 4) & 0xF;
                int lo = bit16 & 0xF;

                if (hi > 9)
                    fragment += ((char)(hi - 10 + (int)('A'))).ToString();
                else
                    fragment += hi.ToString();

                if (lo > 9)
                    fragment += ((char)(lo - 10 + (int)('A'))).ToString();
                else
                    fragment += lo.ToString();

                // A hyphen follows bytes at indexes 1, 3, …, 13 but not the last byte at index 15,
                // so 16 bytes yield 7 hyphens and no trailing one.
                if (((i + 1) != reference.Length) && (((i + 1) % 2) == 0)) {
                    fragment += "-";
                }
            }

            return fragment;
        }

        private static string ConcatMerchant(string last, string ivk, string template) {
            string tep = "";
            ManagementClass mc = new ManagementClass(last);
            foreach (ManagementObject mo in mc.GetInstances()) {
                if (mo[template].ToString() == "True") {
                    if (tep == "") {
                        try {
                            tep = mo[ivk].ToString();
                            break;
                        } catch {
                        }
                    }
                }
            }

            return tep;
        }

        /// <summary>
        /// Returns the cfg property of the first instance whose value can be read, or "" if there
        /// is none. A null property makes ToString throw, and the catch moves on to the next
        /// instance.
        /// </summary>
        private static string PushMerchant(string res, string cfg) {
            string file = "";

            ManagementClass mc = new ManagementClass(res);
            foreach (ManagementObject mo in mc.GetInstances()) {
                if (file == "") {
                    try {
                        file = mo[cfg].ToString();
                        break;
                    } catch {
                    }
                }
            }

            return file;
        }

        /// <summary>
        /// Fallback chain: UniqueId, then ProcessorId, then Name (or Manufacturer if Name is empty)
        /// with MaxClockSpeed appended. Example: with no ids, Name "X" and speed 3000 give "X3000".
        /// </summary>
        private static string PrepareMerchant() {
            string value = PushMerchant("Win32_Processor", "UniqueId");
            if (value == "") {
                value = PushMerchant("Win32_Processor", "ProcessorId");

                if (value == "") {
                    value = PushMerchant("Win32_Processor", "Name");

                    if (value == "") {
                        value = PushMerchant("Win32_Processor", "Manufacturer");
                    }

                    value += PushMerchant("Win32_Processor", "MaxClockSpeed");
                }
            }

            return value;
        }

        private static string LoginMerchant() {
            // The values are joined with no separator, so a property that comes back empty simply
            // disappears from the string.
            return PushMerchant("Win32_BIOS", "Manufacturer") +
                PushMerchant("Win32_BIOS", "SMBIOSBIOSVersion") +
                PushMerchant("Win32_BIOS", "IdentificationCode") +
                PushMerchant("Win32_BIOS", "SerialNumber") +
                PushMerchant("Win32_BIOS", "ReleaseDate") +
                PushMerchant("Win32_BIOS", "Version");
        }

        private static string QueryMerchant() {
            return PushMerchant("Win32_DiskDrive", "Model") +
                PushMerchant("Win32_DiskDrive", "Manufacturer") +
                PushMerchant("Win32_DiskDrive", "Signature") +
                PushMerchant("Win32_DiskDrive", "TotalHeads");
        }

        private static string RestartMerchant() {
            return PushMerchant("Win32_BaseBoard", "Model") +
                PushMerchant("Win32_BaseBoard", "Manufacturer") +
                PushMerchant("Win32_BaseBoard", "Name") +
                PushMerchant("Win32_BaseBoard", "SerialNumber");
        }

        private static string AssetMerchant() {
            return PushMerchant("Win32_VideoController", "DriverVersion") + PushMerchant("Win32_VideoController", "Name");
        }

        private static string LogoutMerchant() {
            return ConcatMerchant("Win32_NetworkAdapterConfiguration", "MACAddress", "IPEnabled");
        }
    }
}
