using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using Renci.Consumers;
using Renci.Common;
using AirExplorer.Filter;
using AirExplorer.Properties;
using KRBTabControl.Instances;
using AirExplorer.Lists;
using KRBTabControl.Consumers;
using Renci.Extensions;

namespace AirExplorer.Composer
{
    // FormSearch is the search window: it holds one search tab per cloud account
    // plus a '+' tab at the far right that opens a new search tab.
    internal class InterpreterClassComp : Form
    {
        private System.ComponentModel.IContainer components = null;
        private AccountStrategyConsumer krbTabControl1;

        public InterpreterClassComp()
        {
            // Set sub-items
            InitializeComponent();
            // The tab item size is replaced with one from the shared strategy helper, which
            // overrides the fixed height set in InitializeComponent.
            krbTabControl1.MapFacade(RuleStrategy.RegisterStatus(krbTabControl1.ReflectFacade(), krbTabControl1));
            // All tabs share the app-wide icon list, so icon indexes from LoginGetter are valid
            // for every page.
            krbTabControl1.ImageList = MessageModelConsumer.LogoutGetter().QueryGetter();
            // The first search tab is appended before the '+' tab exists; later tabs are inserted
            // in front of the '+' tab.
            CreateNewTabPage(false);
            // The '+' tab must stay last, because inserting at Count - 1 and the close checks both
            // rely on that position.
            AddRightTabPage();
        }

        // Create and add a new tab associated with the specified cloud account
        public void EnableTest(AccountTokenList client)
        {
            CreateNewTabPage(true, client);
        }

        // Create a new search tab page for the given client
        private void CreateNewTabPage(bool insertTab, AccountTokenList client = null)
        {
            // A null client makes a search over all accounts, which gets the "ALL" icon.
            CallbackStrategy search = new CallbackStrategy(client)
            {
                Location = new Point(0, 0)
            };
            ClientComposerInstance page = new ClientComposerInstance(RuleListenerFilter.MoveTest().InterruptTest("SEARCH"));
            // Note - reduce font size for better display effect
            page.Font = new Font(page.Font.FontFamily, 8.25F, page.Font.Style);
            page.Tag = search;
            page.Controls.Add(search);
            search.Dock = DockStyle.Fill;
            if (client == null)
            {
                // LoginGetter returns -1 when a key has no icon, and that leaves the tab without
                // an image.
                page.ImageIndex = MessageModelConsumer.LogoutGetter().LoginGetter("ALL");
            }
            else
            {
                page.ImageIndex = MessageModelConsumer.LogoutGetter().LoginGetter(client.SetupMap().Name);
                page.ReadFacade(client.Name);
            }
            if (insertTab)
            {
                // Count - 1 places the new tab just left of the '+' tab.
                krbTabControl1.OrderFacade().Insert(krbTabControl1.OrderFacade().Count - 1, page);
            }
            else
            {
                krbTabControl1.OrderFacade().Add(page);
            }

            krbTabControl1.SelectedTab = page;
            search.ChangeWorker += Completed;
        }

        // Update the title and icon of the tab whose search control reported a connected client
        private void Completed(object sender, CallbackStrategy.ClassMapper e)
        {
            foreach (ClientComposerInstance page in krbTabControl1.OrderFacade())
            {
                CallbackStrategy search = page.Tag as CallbackStrategy;
                // Only the page whose Tag is the sending search control is updated, so pages whose
                // searches are still running keep their titles.
                if (sender == search)
                {
                    page.ReadFacade(e.Text);
                    page.ImageIndex = MessageModelConsumer.LogoutGetter().LoginGetter(e.RegisterPolicy());
                }
            }
        }

        // Add the tab that allows creating new tabs ('+' tab) at the far-right
        private void AddRightTabPage()
        {
            ClientComposerInstance page = new ClientComposerInstance("");
            page.QueryFacade(false);
            page.CustomizeFacade(false);
            page.ImageIndex = MessageModelConsumer.LogoutGetter().LoginGetter("+");
            krbTabControl1.OrderFacade().Add(page);
        }

        // Detach and shut down the search controls of all tabs
        internal void ChangeTest()
        {
            foreach (ClientComposerInstance page in krbTabControl1.OrderFacade())
            {
                CallbackStrategy search = page.Tag as CallbackStrategy;
                search?.RemoveAdapter(Completed);
                search?.RunAdapter();
            }
        }

        // Selecting the '+' tab cancels the selection and opens a new search tab instead
        private void krbTabControl1_Selected(object sender, KRBTabControl.Consumers.AccountStrategyConsumer.PropertyAuthentication e)
        {
            // Only the '+' tab has no Tag, so this test recognises it; cancelling keeps the
            // selection from landing on that empty page.
            if (e.AwakeProc().Tag == null)
            {
                e.ListProc(true);
                CreateNewTabPage(true);
            }
        }

        // Keep the last search tab open; otherwise shut down the page being closed
        private void krbTabControl1_Deselecting(object sender, KRBTabControl.Consumers.AccountStrategyConsumer.PropertyAuthentication e)
        {
            // Two pages means one search tab plus '+', and the last search tab is never shut down.
            if ((krbTabControl1.OrderFacade().Count <= 2))
            {
                e.ListProc(true);
                return;
            }
            CallbackStrategy search = e.AwakeProc().Tag as CallbackStrategy;
            TryClosePage(search);
        }

        // Provide a 'Close Tab' function - middle click to close tab
        private void krbTabControl1_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Middle) return;
            // The loop stops before the last index so the '+' tab can never be middle-clicked
            // closed.
            for (int i = 0; i < krbTabControl1.OrderFacade().Count - 1; i++)
            {
                // Requiring more than two pages keeps at least one search tab open.
                if (krbTabControl1.GetTabRect(i).Contains(e.Location) && krbTabControl1.OrderFacade().Count > 2)
                {
                    // The search control is shut down before its page is removed from the
                    // collection.
                    CallbackStrategy search = krbTabControl1.OrderFacade()[i].Tag as CallbackStrategy;
                    TryClosePage(search);
                    krbTabControl1.OrderFacade().Remove(krbTabControl1.OrderFacade()[i]);
                    break;
                }
            }
        }

        // Detach and shut down the search control of a page
        private void TryClosePage(CallbackStrategy search)
        {
            // Null is tolerated because the '+' page carries no search control.
            search?.RemoveAdapter(Completed);
            search?.RunAdapter();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            krbTabControl1 = new AccountStrategyConsumer();
            SuspendLayout();
            // krbTabControl1
            krbTabControl1.AllowDrop = true;
            krbTabControl1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            krbTabControl1.CheckProduct().ComputeWorker(HatchStyle.DashedVertical);
            krbTabControl1.RunProduct(false);
            krbTabControl1.FindProduct(true);
            krbTabControl1.PrintProduct(false);
            krbTabControl1.PublishProduct(false);
            krbTabControl1.MapFacade(new Size(0, 26));
            krbTabControl1.Location = new Point(5, 3);
            krbTabControl1.Name = "krbTabControl1";
            krbTabControl1.Size = new Size(823, 449);
            krbTabControl1.NewProduct().PatchWorker(Color.FromArgb(237, 237, 237));
            krbTabControl1.NewProduct().ExcludeWorker(Color.FromArgb(237, 237, 237));
            krbTabControl1.SetupProduct(-2);
            krbTabControl1.TabIndex = 2;
            krbTabControl1.SortProduct(AccountStrategyConsumer.TabStyle.VS2010);
            krbTabControl1.CustomizeProduct(AccountStrategyConsumer.UpDown32Style.OfficeBlue);
            krbTabControl1.ListFacade(krbTabControl1_Deselecting);
            krbTabControl1.AwakeFacade(krbTabControl1_Selected);
            krbTabControl1.MouseUp += new MouseEventHandler(krbTabControl1_MouseUp);
            // InterpreterClassComp
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.White;
            ClientSize = new Size(840, 464);
            Controls.Add(krbTabControl1);
            FormBorderStyle = FormBorderStyle.None;
            Name = "FormSearch";
            Text = "FormSearch";
            ResumeLayout(false);
        }
    }
}
