using AirExplorer.Annotations;
using AirExplorer.Expressions;
using AirExplorer.Listeners;
using AirExplorer.Properties;
using System.Collections.Generic;
using System.Windows.Forms;

namespace AirExplorer.Properties
{
    /// <summary>
    /// Sharing dialog listing who has access and with which role.
    /// </summary>
    class MethodCandidateProperty : MockBaseExpression
    {
        public MethodCandidateProperty(PrototypeCode first)
        {
            // Maps API role keys to their display text.
            _RegPredicate.Add(new KeyValuePair<string, string>("organizer", AuthenticationInterpreterListener.CheckSetter("ORGANIZER")));
            _RegPredicate.Add(new KeyValuePair<string, string>("owner", AuthenticationInterpreterListener.CheckSetter("OWNER")));
            _RegPredicate.Add(new KeyValuePair<string, string>("writer", AuthenticationInterpreterListener.CheckSetter("WRITER")));
            _RegPredicate.Add(new KeyValuePair<string, string>("commenter", AuthenticationInterpreterListener.CheckSetter("COMMENTER")));
            _RegPredicate.Add(new KeyValuePair<string, string>("reader", AuthenticationInterpreterListener.CheckSetter("READER")));

            this.ListMock(first);
        }

        protected override void FillBatchDescriptor(List<AirExplorer.Composer.GetterPredicate> task)
        {
            foreach (AirExplorer.Composer.GetterPredicate actor in task)
            {
                ListViewItem lvi = new ListViewItem(new string[] { actor.Name, actor.Email, ForgotProperty(actor.Role), "" });
                lvi.Tag = actor;
                this.indexerPredicate.Items.Add(lvi);
            }
        }

        /// <summary>
        /// Gives the display text for a known role; an unknown role is shown as given.
        /// </summary>
        private string ForgotProperty(string last)
        {
            switch (last)
            {
                case "owner":
                    return AuthenticationInterpreterListener.CheckSetter("OWNER");
                case "organizer":
                    return AuthenticationInterpreterListener.CheckSetter("ORGANIZER");
                case "writer":
                    return AuthenticationInterpreterListener.CheckSetter("WRITER");
                case "commenter":
                    return AuthenticationInterpreterListener.CheckSetter("COMMENTER");
                case "reader":
                    return AuthenticationInterpreterListener.CheckSetter("READER");
                default:
                    return last;
            }
        }
    }
}
