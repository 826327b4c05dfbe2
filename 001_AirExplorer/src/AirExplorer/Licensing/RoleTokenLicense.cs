using System;
using System.Windows.Forms;
using System.Collections.Generic;
using AirExplorer.Lists;
using Renci.Consumers;
using AirExplorer.Listeners;
using AirExplorer.Composer;
using AirExplorer.Annotations;
using AirExplorer.Expressions;

namespace AirExplorer.Licensing
{
    /// <summary>
    /// Collaborator dialog. The role keys editor, viewer and owner map to localized labels.
    /// </summary>
    class RoleTokenLicense : MockBaseExpression
    {
        public RoleTokenLicense(PrototypeCode key)
        {
            _RegPredicate.Add(new KeyValuePair<string, string>("editor", AuthenticationInterpreterListener.CheckSetter("EDITOR")));
            _RegPredicate.Add(new KeyValuePair<string, string>("viewer", AuthenticationInterpreterListener.CheckSetter("VIEWER")));
            _RegPredicate.Add(new KeyValuePair<string, string>("owner", AuthenticationInterpreterListener.CheckSetter("OWNER")));
            ListMock(key);
        }
        
        protected override void FillBatchDescriptor(List<GetterPredicate> first) 
        {
            foreach (GetterPredicate user in first)
            {
                ListViewItem item = new ListViewItem(new string[] { user.Name, user.Email, ReflectComposer(user.Role), "" });
                item.Tag = user;

                indexerPredicate.Items.Add(item);
            }
        }

        /// <summary>
        /// Unknown roles are shown as their raw tag.
        /// </summary>
        private string ReflectComposer(string res)
        {
            switch (res)
            {
                case "owner":
                    return AuthenticationInterpreterListener.CheckSetter("OWNER");

                case "editor":
                    return AuthenticationInterpreterListener.CheckSetter("EDITOR");

                case "viewer":
                    return AuthenticationInterpreterListener.CheckSetter("VIEWER");
            }
            return res;
        }

        protected override void CalcBatchInfo(object key, EventArgs result)
        {
            if (indexerPredicate.SelectedItems.Count == 0)
            {
                return;
            }
            
            ListViewItem item = indexerPredicate.SelectedItems[0];
            if (item.Tag != null)
            {
                GetterPredicate user = (GetterPredicate)item.Tag;

                // When the only listed member is the owner, the remove action uses CompareComposer
                // rather than removing that member. The dialog and the list are then refreshed.
                if (user.Role == "owner" && indexerPredicate.Items.Count == 1)
                {
                    ServerModelConsumer result2 = ((m_ConfigPredicate.SetupMap() as IdentifierParameter).CompareComposer(m_ConfigPredicate));
                    if (!(bool)result2)
                    {
                        MessageBox.Show("Could not remove collaborator, error: " + result2.SetMock(), AuthenticationInterpreterListener.InitProducer(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }

                    TestMock();
                    (m_ConfigPredicate as AccountTokenList).Refresh();

                    return;
                }

                ServerModelConsumer result3 = m_ConfigPredicate.SetupMap().AssetBatchDescriptor(m_ConfigPredicate, user);
                if (!(bool)result3)
                {
                    MessageBox.Show("Could not remove collaborator, error: " + result3.SetMock(), AuthenticationInterpreterListener.InitProducer(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }

                TestMock();

                return;
            }
        }
    }
}
