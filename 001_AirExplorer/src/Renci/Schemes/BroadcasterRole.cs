using System.Collections.Generic;
using System.Windows.Forms;
using Renci.Consumers;
using AirExplorer.Annotations;
using AirExplorer.Composer;
using AirExplorer.Expressions;
using AirExplorer.Listeners;

namespace Renci.Schemes
{
    /// <summary>
    /// Sharing dialog for Naver. It offers the "write" and "read" roles with localized labels.
    /// </summary>
    internal class BroadcasterRole : MockBaseExpression
    {
        public BroadcasterRole(PrototypeCode reference)
        {
            _RegPredicate.Add(new KeyValuePair<string, string>("write", AuthenticationInterpreterListener.CheckSetter("WRITER")));
            _RegPredicate.Add(new KeyValuePair<string, string>("read", AuthenticationInterpreterListener.CheckSetter("READER")));
            ListMock(reference);
        }

        /// <summary>
        /// Adds one row per permission with columns for name, email, localized role and an empty
        /// fourth column. Each row's Tag holds the permission.
        /// </summary>
        protected override void FillBatchDescriptor(List<GetterPredicate> setup)
        {
            foreach (GetterPredicate getterPredicate in setup)
            {
                ListViewItem value = new ListViewItem(new string[]
                {
                    getterPredicate.Name,
                    getterPredicate.Email,
                    ResetOrder(getterPredicate.Role),
                    ""
                })
                {
                    Tag = getterPredicate
                };
                indexerPredicate.Items.Add(value);
            }
        }

        /// <summary>
        /// Maps the API role keys write, read and owner to localized text. Any other value is shown
        /// unchanged.
        /// </summary>
        private string ResetOrder(string value)
        {
            if (value == "write")
            {
                return AuthenticationInterpreterListener.CheckSetter("WRITER");
            }
            if (value == "read")
            {
                return AuthenticationInterpreterListener.CheckSetter("READER");
            }
            if (!(value == "owner"))
            {
                return value;
            }
            return AuthenticationInterpreterListener.CheckSetter("OWNER");
        }
    }
}
