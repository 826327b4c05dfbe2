using System.IO;
using System.Security.Cryptography;

namespace Renci.Instances
{
    /// <summary>
    /// Class DescriptorUtilsInstance.
    /// </summary>
    internal class DescriptorUtilsInstance
    {
        /// <summary>
        /// The m context instance
        /// </summary>
        private static AirExplorer.Structs.CallbackClassStruct _ContextInstance;

        /// <summary>
        /// Validates the exception.
        /// </summary>
        /// <param name="key">The key.</param>
        public static void ValidateException(AirExplorer.Structs.CallbackClassStruct key)
        {
            // Lock-free subscribe. Delegates are immutable, so Combine builds a new list from the
            // snapshot. The loop retries until no other thread has replaced the field in between.
            AirExplorer.Structs.CallbackClassStruct load = _ContextInstance, source, proc;

            do
            {
                source = load;

                proc = (AirExplorer.Structs.CallbackClassStruct)System.Delegate.Combine(source, key);

                // Stores proc only if the field still holds source. It returns the value it found,
                // so a mismatch means another thread won, and the loop retries with that value.
                load = System.Threading.Interlocked.CompareExchange(ref _ContextInstance, proc, source);

            }
            while (!ReferenceEquals(load, source));
        }

        /// <summary>
        /// Customizes the exception.
        /// </summary>
        /// <param name="setup">The setup.</param>
        public static void CustomizeException(AirExplorer.Structs.CallbackClassStruct setup)
        {
            // Same compare-and-retry pattern for removal. Removing the last handler leaves the
            // field null, and hashing then runs without the log callback.
            AirExplorer.Structs.CallbackClassStruct load = _ContextInstance, source, ident;

            do
            {
                source = load;

                ident =
                    (AirExplorer.Structs.CallbackClassStruct)System.Delegate.Remove(source, setup);

                load = System.Threading.Interlocked.CompareExchange(ref _ContextInstance, ident, source);

            }
            while (!ReferenceEquals(load, source));
        }

        /// <summary>
        /// Verifies the exception.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <returns>System.String.</returns>
        public static string VerifyException(string instance)
        {
            // Every failure returns null instead of throwing, including a missing file, denied
            // access or an exception from the log callback. Callers must treat null as "no hash".
            try
            {
                using (MD5 md5 = MD5.Create())
                {
                    // FileShare.ReadWrite lets a file be hashed while another process holds it
                    // open for writing.
                    using (FileStream stream = new FileStream(instance, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        if (_ContextInstance != null)
                            _ContextInstance(AirExplorer.Licensing.BridgeTokenLicense.LogImportance.Normal, "Hashing " + instance);

                        // The 16-byte MD5 digest becomes 47 characters such as "9E-10-..." from
                        // BitConverter, then 32 lowercase hex characters once the dashes are
                        // removed.
                        return System.BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLower();
                    }
                }
            }
            catch
            {

                return null;
            }
        }

        /// <summary>
        /// Destroys the exception.
        /// </summary>
        /// <param name="init">The initialize.</param>
        /// <returns>System.String.</returns>
        public static string DestroyException(string init)
        {
            try
            {
                using (SHA1 sha1 = SHA1.Create())
                {
                    using (FileStream stream = new FileStream(init, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        if (_ContextInstance != null)
                            _ContextInstance(AirExplorer.Licensing.BridgeTokenLicense.LogImportance.Normal, "Hashing " + init);
                        // 20-byte SHA-1 digest, 40 lowercase hex characters.
                        return System.BitConverter.ToString(sha1.ComputeHash(stream)).Replace("-", "").ToLower();
                    }
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Disables the exception.
        /// </summary>
        /// <param name="init">The initialize.</param>
        /// <returns>System.String.</returns>
        public static string DisableException(string init)
        {
            try
            {
                using (SHA256 sha256 = SHA256.Create())
                {
                    using (FileStream stream = new FileStream(init, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        if (_ContextInstance != null)
                            _ContextInstance(AirExplorer.Licensing.BridgeTokenLicense.LogImportance.Normal, "Hashing " + init);
                        // 32-byte SHA-256 digest, 64 lowercase hex characters.
                        return System.BitConverter.ToString(sha256.ComputeHash(stream)).Replace("-", "").ToLower();
                    }
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Sets the exception.
        /// </summary>
        /// <param name="path">The file path.</param>
        /// <returns>System.String.</returns>
        public static string SetException(string path)
        {
            try
            {
                using (AirExplorer.Expressions.ProcessBaseExpression md5 = new AirExplorer.Expressions.ProcessBaseExpression())
                {
                    using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        if (_ContextInstance != null)
                            _ContextInstance(AirExplorer.Licensing.BridgeTokenLicense.LogImportance.Normal, "Hashing " + path);
                        // Same formatting and null-on-failure contract as the three methods above.
                        return System.BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLower();
                    }
                }
            }
            catch
            {
                return null;
            }
        }
    }
}
