/*
 * Represents a Windows account as an optional token-backed identity plus a security identifier,
 * and answers questions about its role. The string constructor tries several steps in order. First
 * it uses the current identity. Next, for names with a backslash, it looks the name up through
 * SpecificationModelConsumer. Then it builds a WindowsIdentity from names containing "@". Last, it
 * translates the name to a SID through NTAccount, and in that case only the SID is kept. Equality
 * and hashing use the SID alone, and Dispose releases the held identity.
 */
using AirExplorer.Services.EventAttributeService;
using System;
using System.Security.Principal;

namespace AirExplorer.Roles
{
    class InitializerObserver : IEquatable<InitializerObserver>,
        IDisposable
    {
        /// <summary>
        /// Null when the account was resolved only to a SID, so the admin and current-user checks
        /// then return false.
        /// </summary>
        private WindowsIdentity m_SetterObserver;
        /// <summary>
        /// Drives equality, hashing and the service-account checks; it stays null if every
        /// resolution step failed.
        /// </summary>
        private SecurityIdentifier producerObserver;

        public InitializerObserver(string setup = null)
        {
            WindowsIdentity id = WindowsIdentity.GetCurrent();
            // An empty string is treated like null, which selects the current process user.
            if (String.IsNullOrEmpty(setup))
            {
                setup = null;
            }
            if (setup == null || id.Name.Equals(setup, StringComparison.InvariantCultureIgnoreCase))
            {
                m_SetterObserver = id;
                producerObserver = m_SetterObserver.User;
            }
            else if (setup != null && setup.Contains(@"\"))
            {
                // Any failure in this lookup is swallowed so the later steps still get a chance.
                try
                {
                    using (SpecificationModelConsumer r = new SpecificationModelConsumer(null, null))
                    {
                        m_SetterObserver = new WindowsIdentity(r.ReadIssuer(setup));
                    }
                    producerObserver = m_SetterObserver.User;
                }
                catch
                {
                }
            }

            // Reached only when neither earlier branch produced an identity.
            if(m_SetterObserver == null)
            {
                if(setup != null && setup.Contains("@"))
                {
                    // This step has no try block, so an exception here reaches the caller of the
                    // constructor.
                    m_SetterObserver = new WindowsIdentity(setup);
                    producerObserver = m_SetterObserver.User;
                }
                if (m_SetterObserver == null && setup != null)
                {
                    // This last fallback yields only a SID, and a failed translation leaves both
                    // fields null.
                    NTAccount account = new NTAccount(setup);
                    try {
                        producerObserver = (SecurityIdentifier)account
                            .Translate(typeof(SecurityIdentifier)); }
                    catch { }
                }
            }
        }

        /// <summary>
        /// The reference may be null, in which case both fields stay null.
        /// </summary>
        internal InitializerObserver(WindowsIdentity reference)
        {
            this.m_SetterObserver = reference;
            this.producerObserver = reference?.User;
        }

        /// <summary>
        /// Returns user with current role
        /// </summary>
        public static InitializerObserver DefineInterpreter()
        {
            return new InitializerObserver(WindowsIdentity.GetCurrent());
        }

        /// <summary>
        /// Returns is in administrators role
        /// </summary>
        public bool InsertInterpreter()
        {
            // Requires a held identity, so an instance that holds only a SID reports false.
            if (m_SetterObserver != null)
            {
                WindowsPrincipal principal = new WindowsPrincipal(this.m_SetterObserver);
                return
                    principal.IsInRole(WindowsBuiltInRole.Administrator); 
            }
            return false;
        }

        public bool UpdateInterpreter()
        {
            // Compares the held identity's SID with the process user's SID, and gives false when
            // no identity is held.
            return m_SetterObserver?.User.Equals(WindowsIdentity.GetCurrent().User) ?? false;
        }

        public bool PopInterpreter()
        {
            try
            {
                // True for the LocalSystem, NetworkService or LocalService SID; any exception
                // gives false.
                return producerObserver != null ? producerObserver
                    .IsWellKnown(WellKnownSidType.LocalSystemSid)
                    || producerObserver.IsWellKnown(WellKnownSidType.NetworkServiceSid)
                || producerObserver.IsWellKnown(WellKnownSidType.LocalServiceSid) : false;
            }
            catch
            {

            }
            return false;
        }

        public bool ReflectInterpreter()
        {
            return producerObserver != null && producerObserver
                .IsWellKnown(WellKnownSidType.LocalSystemSid);
        }

        public string Name
        {
            // Prefers the identity's name; otherwise it translates the SID, and that translation
            // can throw if the SID does not map to an account.
            get { return m_SetterObserver?.Name 
                    ?? ((NTAccount)producerObserver?.Translate(typeof(NTAccount)))?.Value; }
        }

        public string VerifyInterpreter()
        {
            return producerObserver?.ToString();
        }

        public static InitializerObserver SelectInterpreter(string spec)
        {
            // The spec must be a SID in string form, such as "S-1-5-18", and it goes through the
            // account name so the string constructor can resolve it.
            SecurityIdentifier _id = new SecurityIdentifier(spec);
            NTAccount acc = (NTAccount)_id.Translate(typeof(NTAccount));
            InitializerObserver tk = new InitializerObserver(acc.Value);
            return tk;
        }

        #region - Dispose -

        public void Dispose()
        {
            m_SetterObserver?.Dispose();
        }

        #endregion

        #region - Object, Comparables -

        public override bool Equals(object item)
        {
            InitializerObserver tkI = item as InitializerObserver;
            if (tkI != null)
            {
                return Equals(tkI);
            }
            else
            {
                WindowsIdentity ID = item as WindowsIdentity;
                if (ID != null)
                {
                    return producerObserver?.Equals(ID.User) ?? false;
                }
                else
                {
                    // A string is resolved through the string constructor and compared by SID; if
                    // that throws, comparison falls back to reference equality.
                    try
                    {
                        string ac = item as string;
                        if (ac != null)
                            return Equals(new InitializerObserver(ac));
                    }
                    catch { }
                }
            }
            return base.Equals(item);
        }

        public bool Equals(InitializerObserver task)
        {
            if (task == null)
                return false;
            // Gives false when this SID is null, even when an instance is compared with itself.
            return producerObserver?.Equals(task.producerObserver) ?? false;
        }

        public override int GetHashCode()
        {
            // A null SID hashes to 0, which stays consistent with the SID-based Equals.
            return this.producerObserver?.GetHashCode() ?? 0;
        }

        #endregion
    }
}
