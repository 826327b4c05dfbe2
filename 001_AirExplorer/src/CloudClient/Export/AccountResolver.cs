using System;
using System.Windows.Forms;

namespace CloudClient.Export
{
    /// <summary>
    /// Runs the plug-ins' dialogs (logins, prompts) on the program's UI thread.
    /// </summary>
    internal class AccountResolver
    {
        private static readonly AccountResolver instance = new AccountResolver();

        public static AccountResolver Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Runs del on the thread of the program's first open window and waits for its result;
        /// with no window open it runs on the calling thread.
        /// </summary>
        public object Invoke(Delegate del)
        {
            Form owner = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
            if (owner != null && owner.InvokeRequired)
            {
                return owner.Invoke(del);
            }
            return del.DynamicInvoke();
        }
    }
}
