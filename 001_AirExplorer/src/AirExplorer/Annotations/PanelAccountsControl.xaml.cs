/*
 * A user control lists cloud accounts grouped into categories and keeps them in a PoolTokenList
 * set as its DataContext. It can add, remove, open, import and export accounts, and add or remove
 * categories. The DataContext object is the shared state: DefineServer stores the current
 * selection in SelectedAccounts, and the remove, open and export handlers read it. After each
 * change, FindResolver is called to update the list. QueryServer fills the labels and context-menu
 * headers with localized text, and RestartServer swaps the color dictionary for a light or dark
 * theme. Adding an account and exporting or importing accounts each check
 * WriterModelConsumer.ValidateStruct first, and a ServiceRequest form is shown when that check
 * fails.
 */
using AirExplorer.Containers;
using AirExplorer.Contracts;
using AirExplorer.Expanders;
using AirExplorer.Filter;
using AirExplorer.Items;
using AirExplorer.Listeners;
using AirExplorer.Lists;
using AirExplorer.Properties;
using AirExplorer.Roles;
using Odyssey.BaseData;
using Renci.Communicator;
using Renci.Consumers;
using Renci.Enums;
using Renci.Instances;
using Renci.Schemes;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Application = System.Windows.Application;
using Brushes = System.Windows.Media.Brushes;
using MessageBox = System.Windows.MessageBox;
using Renci.Contracts;
using AirExplorer.Kernels;

namespace AirExplorer.Annotations
{
    public partial class ComparatorValueAnnotation : UserControl
    {
        public ComparatorValueAnnotation()
        {
            InitializeComponent();
            // The XAML bindings and every handler below read this PoolTokenList through
            // DataContext, cast with "as", so it must stay a PoolTokenList.
            DataContext = new PoolTokenList();
            var itemContextMenu = listviewAccounts.Resources["ItemContextMenu"];
        }

        /// <summary>
        /// Looks up each label by key through RuleListenerFilter.MoveTest().InterruptTest and
        /// assigns the text to controls, resource keys and context-menu headers.
        /// </summary>
        public void QueryServer()
        {
            textAddCategory.Text = RuleListenerFilter.MoveTest().InterruptTest("ADDCATEGORY");
            textAddCloudAccount.Text = RuleListenerFilter.MoveTest().InterruptTest("ADDACCOUNT");
            textExport.Text = RuleListenerFilter.MoveTest().InterruptTest("EXPORT");
            textImport.Text = RuleListenerFilter.MoveTest().InterruptTest("IMPORT");
            // These keys are added with Add, not set by indexer, so a second call on the same
            // instance would add keys that already exist, which a ResourceDictionary rejects with
            // an exception.
            Resources.Add("SEARCH", RuleListenerFilter.MoveTest().InterruptTest("SEARCH"));
            Resources.Add("SIZE", RuleListenerFilter.MoveTest().InterruptTest("SIZE"));
            Resources.Add("SPACEFREE", RuleListenerFilter.MoveTest().InterruptTest("SPACEFREE"));
            Resources.Add("REMOVE", RuleListenerFilter.MoveTest().InterruptTest("REMOVE"));
            Resources.Add("OPENONLEFT", RuleListenerFilter.MoveTest().InterruptTest("OPENONLEFT"));
            Resources.Add("OPENONRIGHT", RuleListenerFilter.MoveTest().InterruptTest("OPENONRIGHT"));

            var contextMenu = listviewAccounts.Resources["ItemContextMenu"] as ContextMenu;

            // The context menu is a resource of the list view, so it is read from
            // listviewAccounts.Resources rather than from the control's own resources.
            foreach (System.Windows.Controls.MenuItem item in contextMenu.Items)
            {
                // Items are matched by their x:Name, and any item whose name is not listed keeps
                // the header it already has.
                switch (item.Name)
                {
                    case "contextMenuRemove": item.Header = RuleListenerFilter.MoveTest().InterruptTest("REMOVE"); break;
                    case "contextMenuOpenOnLeft": item.Header = RuleListenerFilter.MoveTest().InterruptTest("OPENONLEFT"); break;
                    case "contextMenuOpenOnRoght": item.Header = RuleListenerFilter.MoveTest().InterruptTest("OPENONRIGHT"); break;
                    case "contextMenuExport": item.Header = RuleListenerFilter.MoveTest().InterruptTest("EXPORT"); break;
                }
            }

            panelDetails.CountResolver();
        }
        /// <summary>
        /// Finds the nested dictionaries styles, then wpficons, then colors, and replaces the
        /// colors dictionary with one loaded from the chosen theme file.
        /// </summary>
        public void RestartServer()
        {
            string themeFileName = "colors";

            // PatchIndexer returning true selects the dark file, for example colorsblack.xaml
            // instead of colors.xaml.
            if (DicUtilsInstance.SearchIndexer().PatchIndexer())
            {
                themeFileName = "colorsblack";
            }

            // The "?? false" treats a dictionary with no Source as a non-match instead of throwing
            // on a null Source.
            var dyn = Resources.MergedDictionaries.FirstOrDefault(r => r.Source?.ToString().Contains("styles") ?? false);
            var resources = dyn.MergedDictionaries.FirstOrDefault(r => r.Source?.ToString().Contains("wpficons") ?? false);
            // Both theme file names contain "colors", so this lookup finds whichever color
            // dictionary is loaded now, light or dark.
            var color = resources.MergedDictionaries.FirstOrDefault(r => r.Source?.ToString().Contains("colors") ?? false);
            if (dyn != null)
            {
                resources.MergedDictionaries.Remove(color);

                var colorDictionary = new ResourceDictionary()
                {
                    Source = new Uri("pack://application:,,,/PanelAccountsManager/" + themeFileName + ".xaml", UriKind.RelativeOrAbsolute)
                };

                resources.MergedDictionaries.Add(colorDictionary);

                // Removing and re-adding the outer dictionary makes this control's Resources raise
                // a change, so DynamicResource references pick up the new colors.
                Resources.MergedDictionaries.Remove(dyn);
                Resources.MergedDictionaries.Add(dyn);
            }
        }

        private void AssetServer(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }


        /// <summary>
        /// Starts the same add-account flow as the routed handler, passing this control as sender
        /// and no event args, since the handler uses neither.
        /// </summary>
        public void LogoutServer()
        {
            InstantiateServer(this, null);
        }

        /// <summary>
        /// Shows the connection dialog, gets a provider name from it, and adds a verified account
        /// for that provider.
        /// </summary>
        private void InstantiateServer(object sender, RoutedEventArgs e)
        {
            var cloudConnectionForm = new ProxySystem();
            cloudConnectionForm.ShowDialog();

            // The provider name is read before Dispose, which releases the form. A null name means
            // no provider was chosen, and the method then returns.
            var providerName = cloudConnectionForm.LogoutSpecification();
            cloudConnectionForm.Dispose();

            if (providerName == null) return;

            // WriteException is called with the provider name, and its result is the count checked
            // below. The license gate applies only when this count is above zero.
            var accountCount = AirExplorer.Properties.SchemaCandidateProperty.InitParser().WriteException(providerName);

            // For example, a provider with 1 existing account when ValidateStruct returns false
            // shows the registration form with the ADDACCOUNTSPRO message. With 0 accounts, the
            // add goes ahead in either case.
            if (accountCount > 0 && !WriterModelConsumer.ValidateStruct())
            {
                var registrationForm = new ServiceRequest();
                registrationForm.OrderSpecification(RuleListenerFilter.MoveTest().ViewTest("ADDACCOUNTSPRO", providerName));

                registrationForm.ShowDialog();
            }
            else
            {
                var cloudConnection = PredicateCandidateProperty.PublishConfig().SortConfig().DefineStruct(providerName);
                if (cloudConnection != null)
                {
                    // DisableBatchCreator returns null when the account cannot be verified, and
                    // that case falls through to the ACCOUNTNOTVERIFIED error box.
                    var cloudKey = cloudConnection.DisableBatchCreator();

                    if (cloudKey != null)
                    {
                        if (accountCount > 0 && !CompareServer())
                        {
                            return;
                        }

                        // The new account starts with its Name as its DisplayName.
                        cloudKey.DisplayName = cloudKey.Name;

                        // CollectException is called right after Add on the same parser instance.
                        AirExplorer.Properties.SchemaCandidateProperty.InitParser().Add(cloudKey);
                        AirExplorer.Properties.SchemaCandidateProperty.InitParser().CollectException();

                        (DataContext as PoolTokenList).FindResolver(cloudKey);

                        // FindResolver may set a selection. If one exists, the list scrolls so the
                        // selected row is visible.
                        if (listviewAccounts.SelectedItem != null)
                        {
                            this.listviewAccounts.ScrollIntoView(this.listviewAccounts.SelectedItem);
                        }
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show(RuleListenerFilter.MoveTest().InterruptTest("ACCOUNTNOTVERIFIED"), RuleListenerFilter.MoveTest().InterruptTest("CLOUDACCOUNTS"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    }
                }
            }
        }

        private bool CompareServer()
        {
            return true;
        }

        /// <summary>
        /// Asks for confirmation once for each selected account, shown as "DisplayName(Provider)".
        /// The list is updated only when Remove reports success.
        /// </summary>
        private void CallServer(object sender, RoutedEventArgs e)
        {
            foreach (var account in (DataContext as PoolTokenList).SelectedAccounts)
            {
                if (System.Windows.Forms.MessageBox.Show(RuleListenerFilter.MoveTest().ViewTest("REMOVEACCOUNTSURE", account.DisplayName + "(" + account.Provider + ")"), RuleListenerFilter.MoveTest().InterruptTest("ACCOUNTS"), System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
                {
                    if (SchemaCandidateProperty.InitParser().Remove(account.PublishResolver()))
                        (DataContext as PoolTokenList).FindResolver(null);
                }
            }
        }

        /// <summary>
        /// Opens each selected account with openOnLeft set to true. PrintServer does the same with
        /// false.
        /// </summary>
        private void IncludeServer(object sender, RoutedEventArgs e)
        {
            foreach (var account in (DataContext as PoolTokenList).SelectedAccounts)
            {
                InitServer(account, true);
            }
        }

        private void PrintServer(object sender, RoutedEventArgs e)
        {
            foreach (var account in (DataContext as PoolTokenList).SelectedAccounts)
            {
                InitServer(account, false);
            }
        }

        /// <summary>
        /// Opens one account through the ReponseObserverSchema that ContainerStrategy.DeleteStatus
        /// returns for the host Form held in Tag. FlushMerchant is called after VisitMerchant.
        /// </summary>
        private void InitServer(Renci.Instances.MappingUtilsInstance item, bool openOnLeft)
        {
            // A null account is ignored, so callers can pass a button's DataContext cast with
            // "as".
            if (item == null) return;

            var pop = ContainerStrategy.DeleteStatus(Tag as System.Windows.Forms.Form) as ReponseObserverSchema;
            // The account is turned into a SerializerPredicate by PublishResolver, and an empty
            // string is passed as the second argument.
            pop.VisitMerchant(item.PublishResolver(), "", openOnLeft);

            pop.FlushMerchant();
        }

        /// <summary>
        /// Imports accounts from a file the user picks. The import needs ValidateStruct to pass and
        /// needs a password that is not empty.
        /// </summary>
        private void NewServer(object sender, RoutedEventArgs e)
        {
            if (!WriterModelConsumer.ValidateStruct())
            {
                var registrationForm = new ServiceRequest();
                registrationForm.ShowDialog();
            }
            else
            {
                System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
                // A WinForms filter is made of "description|pattern" pairs, so this gives an
                // .airexp entry and an all-files entry.
                ofd.Filter = RuleListenerFilter.MoveTest().InterruptTest("AIRACCOUNTS") + " (*.airexp)|*.airexp|" + RuleListenerFilter.MoveTest().InterruptTest("ALL") + " (*.*)|*.*";
                if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    var xpassword = "";

                    // The password is returned through ref. Cancel stops the import, and any other
                    // result goes on to the empty check.
                    if (ProcessorWrapperItem.ComputeSpecification(RuleListenerFilter.MoveTest().InterruptTest("IMPORTPASSWORD"), RuleListenerFilter.MoveTest().InterruptTest("IMPORTPASSWORDENTER"), ref xpassword, true) == System.Windows.Forms.DialogResult.Cancel)
                    {
                        return;
                    }

                    if (string.IsNullOrEmpty(xpassword))
                    {
                        MessageBox.Show(RuleListenerFilter.MoveTest().InterruptTest("IMPORTPASSWORDNEED"), FacadeIdentifier.CalcStub(), MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    // The list is updated, and a success message shown, only when CountException
                    // returns true for this file and password.
                    if (SchemaCandidateProperty.InitParser().CountException(ofd.FileName, xpassword))
                    {
                        (DataContext as PoolTokenList).FindResolver(null);
                        MessageBox.Show(RuleListenerFilter.MoveTest().InterruptTest("SUCCESSIMPORT"), FacadeIdentifier.CalcStub(), MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
        }

        /// <summary>
        /// Asks for a category name and adds it only when the name is not blank after trimming.
        /// </summary>
        private void RegisterServer(object sender, System.Windows.RoutedEventArgs e)
        {
            string result = "";

            if (ContainerStrategy.ViewStatus(RuleListenerFilter.MoveTest().InterruptTest("ADDCATEGORY"), RuleListenerFilter.MoveTest().InterruptTest("CATEGORYNAME"), ref result, false))
            {
                // A name of only spaces, such as "   ", is dropped. The name passed on is
                // untrimmed, so " Work " arrives with its spaces.
                if (string.IsNullOrEmpty(result.Trim()))
                {
                    return;
                }

                (DataContext as PoolTokenList).VerifyResolver(result);
            }
        }

        private void SelectServer(object sender, System.Windows.RoutedEventArgs e)
        {
            // The category comes from the DataContext of the clicked button, which makes this
            // handler work for any row of a category template.
            var category = (sender as System.Windows.Controls.Button).DataContext as PropertyExpressionContainer;
            if (ContainerStrategy.ShowMessage(RuleListenerFilter.MoveTest().ViewTest("REMOVECATEGORY", category.Name), RuleListenerFilter.MoveTest().InterruptTest("CATEGORY"), System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
            {
                (DataContext as PoolTokenList).DestroyResolver(category);
            }
        }

        /// <summary>
        /// Copies the ListView's SelectedItems into a new list on each selection change. The other
        /// handlers then loop over that copy through SelectedAccounts.
        /// </summary>
        private void DefineServer(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            List<Renci.Instances.MappingUtilsInstance> accounts = new List<Renci.Instances.MappingUtilsInstance>();

            foreach (Renci.Instances.MappingUtilsInstance item in (sender as ListView).SelectedItems)
                accounts.Add(item);

            (DataContext as PoolTokenList).SelectedAccounts = accounts;
        }

        /// <summary>
        /// Exports only the selected accounts, each converted by PublishResolver.
        /// </summary>
        private void CloneServer(object sender, RoutedEventArgs e)
        {
            List<AirExplorer.Items.SerializerPredicate> temp = new List<AirExplorer.Items.SerializerPredicate>();

            foreach (Renci.Instances.MappingUtilsInstance item in (DataContext as PoolTokenList).SelectedAccounts)
                temp.Add(item.PublishResolver());

            SearchServer(temp);
        }

        /// <summary>
        /// Passes null to SearchServer in place of the selected-accounts list that CloneServer
        /// builds.
        /// </summary>
        private void InsertServer(object sender, RoutedEventArgs e)
        {
            SearchServer(null);
        }

        /// <summary>
        /// Exports to a file the user picks. Like the import, it needs ValidateStruct to pass and a
        /// password that is not empty.
        /// </summary>
        private void SearchServer(List<AirExplorer.Items.SerializerPredicate> info)
        {
            if (!WriterModelConsumer.ValidateStruct())
            {
                var registrationForm = new ServiceRequest();
                registrationForm.ShowDialog();
            }
            else
            {
                System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog();
                // The save dialog starts with "accounts.airexp" as its file name.
                sfd.FileName = "accounts.airexp";
                sfd.Filter = RuleListenerFilter.MoveTest().InterruptTest("AIRACCOUNTS") + " (*.airexp)| *.airexp| " + RuleListenerFilter.MoveTest().InterruptTest("ALL") + " (*.*)|*.*";
                if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    var xpassword = "";

                    // Cancel ends the export without writing, and an empty password ends it with
                    // the EXPORTPASSWORDNEEDED message.
                    if (ProcessorWrapperItem.ComputeSpecification(RuleListenerFilter.MoveTest().InterruptTest("EXPORTPASSWORD"), RuleListenerFilter.MoveTest().InterruptTest("EXPORTPASSWORDCONFIGURE"), ref xpassword, true) == System.Windows.Forms.DialogResult.Cancel)
                    {
                        return;
                    }

                    if (string.IsNullOrEmpty(xpassword))
                    {
                        System.Windows.Forms.MessageBox.Show(RuleListenerFilter.MoveTest().InterruptTest("EXPORTPASSWORDNEEDED"));
                        return;
                    }

                    // The file name, the password and the account list, or null, are all passed to
                    // ResolveException.
                    AirExplorer.Properties.SchemaCandidateProperty.InitParser().ResolveException(sfd.FileName, xpassword, info);
                }
            }
        }

        /// <summary>
        /// Clears the search box by setting its text to an empty string.
        /// </summary>
        private void UpdateServer(object sender, RoutedEventArgs e)
        {
            textBoxSearch.Text = "";
        }

        /// <summary>
        /// Runs the same add-account flow as InstantiateServer, but takes the provider from the
        /// selected filter instead of from the connection dialog.
        /// </summary>
        private void PatchServer(object sender, RoutedEventArgs e)
        {
            // With no filter selected, the null-conditional gives null, and the method returns at
            // once.
            string providerName = (DataContext as PoolTokenList).SelectedFilter?.Name;

            if (providerName == null) return;

            var accountCount = AirExplorer.Properties.SchemaCandidateProperty.InitParser().WriteException(providerName);

            if (accountCount > 0 && !WriterModelConsumer.ValidateStruct())
            {
                var registrationForm = new ServiceRequest();
                registrationForm.OrderSpecification(RuleListenerFilter.MoveTest().ViewTest("ADDACCOUNTSPRO", providerName));

                registrationForm.ShowDialog();
            }
            else
            {
                var cloudConnection = PredicateCandidateProperty.PublishConfig().SortConfig().DefineStruct(providerName);
                if (cloudConnection != null)
                {
                    var cloudKey = cloudConnection.DisableBatchCreator();

                    if (cloudKey != null)
                    {
                        if (accountCount > 0 && !CompareServer())
                        {
                            return;
                        }

                        cloudKey.DisplayName = cloudKey.Name;

                        AirExplorer.Properties.SchemaCandidateProperty.InitParser().Add(cloudKey);
                        AirExplorer.Properties.SchemaCandidateProperty.InitParser().CollectException();

                        (DataContext as PoolTokenList).FindResolver(cloudKey);

                        if (listviewAccounts.SelectedItem != null)
                        {
                            this.listviewAccounts.ScrollIntoView(this.listviewAccounts.SelectedItem);
                        }
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show(RuleListenerFilter.MoveTest().InterruptTest("ACCOUNTNOTVERIFIED"), RuleListenerFilter.MoveTest().InterruptTest("CLOUDACCOUNTS"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the single account bound to the clicked button after a Yes/No confirmation. The
        /// list is updated only when Remove returns true.
        /// </summary>
        private void PopServer(object sender, RoutedEventArgs e)
        {
            var account = (sender as System.Windows.Controls.Button).DataContext as Renci.Instances.MappingUtilsInstance;

            if (System.Windows.Forms.MessageBox.Show(RuleListenerFilter.MoveTest().ViewTest("REMOVEACCOUNTSURE", account.DisplayName + "(" + account.Provider + ")"), RuleListenerFilter.MoveTest().InterruptTest("ACCOUNTS"), System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
            {
                if (SchemaCandidateProperty.InitParser().Remove(account.PublishResolver()))
                    (DataContext as PoolTokenList).FindResolver(null);
            }
        }

        /// <summary>
        /// Opens the clicked row's account with openOnLeft set to false, and ReflectServer does the
        /// same with true.
        /// </summary>
        private void CalcServer(object sender, RoutedEventArgs e)
        {
            var account = (sender as System.Windows.Controls.Button).DataContext as Renci.Instances.MappingUtilsInstance;
            InitServer(account, false);
        }

        private void ReflectServer(object sender, RoutedEventArgs e)
        {
            var account = (sender as System.Windows.Controls.Button).DataContext as Renci.Instances.MappingUtilsInstance;
            InitServer(account, true);
        }

    }
}
