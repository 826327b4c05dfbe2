/*
 * Provides a borderless form with two tab controls side by side: a left pane, a right pane, and
 * between them a 40-pixel column holding a link toggle and two copy-direction arrow buttons. Each
 * real tab page stores its content panel in Tag: either a local-folder panel
 * (CollectionAnnotationClass) or an account panel (UtilsBaseRole). The last tab in each pane is an
 * add page whose Tag stays null. RateConfig builds new pages and inserts them just before that add
 * page, then wires the panel's callbacks to QueryConfig, LoginConfig, PushConfig and ConcatConfig.
 * CalcConfig recomputes which transfer buttons are usable whenever selection or panel state
 * changes. SearchConfig and PatchConfig save and restore each pane's pages through settings keys
 * prefixed "left" or "right".
 */
using AirExplorer.Annotations;
using AirExplorer.Classes;
using AirExplorer.Dictionaries;
using AirExplorer.Expressions;
using AirExplorer.Filter;
using AirExplorer.Items;
using AirExplorer.Listeners;
using AirExplorer.Properties;
using AirExplorer.Resolver;
using AirExplorer.Roles;
using AirExplorer.Serialization;
using AirExplorer.Services;
using KRBTabControl.Consumers;
using KRBTabControl.Instances;
using Renci;
using Renci.Common;
using Renci.Consumers;
using Renci.Instances;
using Renci.Schemes;
using Renci.Writers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace Renci.Writers
{
    internal class MerchantAdvisor : System.Windows.Forms.Form
    {
        /// <summary>
        /// Tick counter driven by ExcludeReader. It runs 0..19 and wraps to 0, and on counts 0, 5,
        /// 10 and 15 a status refresh is attempted.
        /// </summary>
        private int getterAdvisor = 0;
        /// <summary>
        /// Last mouse position pressed or released over either tab control, written by CallConfig
        /// and CollectReader.
        /// </summary>
        private System.Drawing.Point _AuthenticationAdvisor;
        /// <summary>
        /// Becomes true the first time RemoveReader builds the full account menu, so that
        /// RuleStrategy.PrintStatus is applied to the context menu just once per form.
        /// </summary>
        private bool _InvocationAdvisor = false;
        /// <summary>
        /// Control hosted through an ElementHost on the left add page. Its chosen item opens in the
        /// left pane via SetConfig.
        /// </summary>
        private IdentifierPredicate m_StructAdvisor;
        /// <summary>
        /// Right-pane counterpart of m_StructAdvisor. Its chosen item opens in the right pane via
        /// ValidateConfig.
        /// </summary>
        private IdentifierPredicate readerAdvisor;
        /// <summary>
        /// Owns the timer, context menu and tooltip created with it in DestroyConfig, and is
        /// disposed with them in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer m_ConfigAdvisor;
        /// <summary>
        /// Timer whose Tick runs ExcludeReader. It is enabled during DestroyConfig and stopped by
        /// NewConfig.
        /// </summary>
        private System.Windows.Forms.Timer regAdvisor;
        /// <summary>
        /// Horizontal split: Panel1 holds the three-column table, and Panel2 holds _IndexerAdvisor
        /// and starts collapsed.
        /// </summary>
        private System.Windows.Forms.SplitContainer comparatorAdvisor;
        private Renci.Common.SetterObject _IndexerAdvisor;
        /// <summary>
        /// Three-column layout: left pane in column 0, button strip in column 1, right pane in
        /// column 2. RegisterConfig and SelectConfig rewrite these column styles to switch between
        /// one and two panes.
        /// </summary>
        private System.Windows.Forms.TableLayoutPanel m_StubAdvisor;
        private System.Windows.Forms.Panel filterAdvisor;
        private System.Windows.Forms.Button m_ExporterAdvisor;
        private System.Windows.Forms.Button m_ValAdvisor;
        /// <summary>
        /// Left pane. Pages opened with a true side flag land here.
        /// </summary>
        private KRBTabControl.Consumers.AccountStrategyConsumer pageAdvisor;
        /// <summary>
        /// Right pane. Pages opened with a false side flag land here.
        /// </summary>
        private KRBTabControl.Consumers.AccountStrategyConsumer m_CreatorAdvisor;
        /// <summary>
        /// Add page of the left pane. Other pages are always inserted before it, so it stays last.
        /// </summary>
        private KRBTabControl.Instances.ClientComposerInstance m_CustomerAdvisor;
        /// <summary>
        /// Add page of the right pane, kept last in the same way as the left one.
        /// </summary>
        private KRBTabControl.Instances.ClientComposerInstance m_DecoratorAdvisor;
        /// <summary>
        /// Context menu shown on the add tab. RemoveReader clears and rebuilds its items before
        /// every show.
        /// </summary>
        private System.Windows.Forms.ContextMenuStrip m_ManagerAdvisor;
        private System.Windows.Forms.ToolStripMenuItem messageAdvisor;
        /// <summary>
        /// Link toggle. While checked, QueryConfig repeats a navigation in one pane on the selected
        /// panel of the other pane.
        /// </summary>
        private System.Windows.Forms.CheckBox _WriterAdvisor;
        private System.Windows.Forms.Label processAdvisor;
        private System.Windows.Forms.FlowLayoutPanel testsAdvisor;
        private System.Windows.Forms.FlowLayoutPanel initializerAdvisor;
        private System.Windows.Forms.Label m_SetterAdvisor;
        private System.Windows.Forms.ToolTip producerAdvisor;
        /// <summary>
        /// Constructs the form. DestroyConfig must run first because every later line dereferences
        /// controls it creates.
        /// </summary>
        public MerchantAdvisor()
        {
            DestroyConfig();
            pageAdvisor.ShowToolTips = true;
            getterAdvisor = 0;
            _InvocationAdvisor = false;
            // Registers this form with the shared object returned by
            // MessageModelConsumer.LogoutGetter(), which also supplies the image list and the
            // image indexes used below.
            Renci.Consumers.MessageModelConsumer.LogoutGetter().PrepareGetter(this);
            // Replaces the tab item size with what RuleStrategy.RegisterStatus returns for it.
            // CancelReader uses the same call to rescale button sizes.
            pageAdvisor.MapFacade(RuleStrategy.RegisterStatus(pageAdvisor.ReflectFacade(), pageAdvisor));
            pageAdvisor.ImageList = Renci.Consumers.MessageModelConsumer.LogoutGetter().QueryGetter();
            m_CreatorAdvisor.MapFacade(RuleStrategy.RegisterStatus(m_CreatorAdvisor.ReflectFacade(), m_CreatorAdvisor));
            m_CreatorAdvisor.ImageList = Renci.Consumers.MessageModelConsumer.LogoutGetter().QueryGetter();
            // Add pages show the image that LoginGetter maps to "+". Account pages use the index
            // for their provider name, so all tab icons share one image list.
            m_DecoratorAdvisor.ImageIndex = Renci.Consumers.MessageModelConsumer.LogoutGetter().LoginGetter("+");
            m_CustomerAdvisor.ImageIndex = Renci.Consumers.MessageModelConsumer.LogoutGetter().LoginGetter("+");
            _WriterAdvisor.Image = RuleStrategy.InsertStatus("cadenarota16x16.png", 16, this, null);
            m_ExporterAdvisor.Image = RuleStrategy.InsertStatus("flechaizquierda.png", 16, this, null);
            m_ValAdvisor.Image = RuleStrategy.InsertStatus("flechaderecha.png", 16, this, null);
            // Rescales each of the three buttons with RegisterStatus but caps them at 40x40,
            // keeping them inside the 40-pixel middle column.
            CancelReader(_WriterAdvisor, 40, 40);
            CancelReader(m_ValAdvisor, 40, 40);
            CancelReader(m_ExporterAdvisor, 40, 40);
            pageAdvisor.ShowToolTips = true;
            m_CreatorAdvisor.ShowToolTips = true;
            // InterruptReader creates m_StructAdvisor and readerAdvisor, and RunReader and
            // ReadReader call methods on both, so this order is required.
            InterruptReader();
            RunReader();
            ReadReader();
        }
        /// <summary>
        /// Replaces the label and flow panel of each add page with an ElementHost that takes the
        /// flow panel's size and anchor, and sets it 15 pixels higher than the panel. The left flow
        /// panel at (13,26) therefore gives a host at (13,11). The hidden controls remain only as
        /// layout references.
        /// </summary>
        private void InterruptReader()
        {
            m_SetterAdvisor.Visible = false;
            processAdvisor.Visible = false;
            initializerAdvisor.Visible = false;
            testsAdvisor.Visible = false;
            ElementHost elementHostLeft = new ElementHost();
            m_CustomerAdvisor.Controls.Add(elementHostLeft);
            elementHostLeft.Location = new System.Drawing.Point(initializerAdvisor.Location.X, initializerAdvisor.Location.Y - 15);
            elementHostLeft.Size = initializerAdvisor.Size;
            elementHostLeft.Anchor = initializerAdvisor.Anchor;
            // Tag carries this form into the hosted control.
            m_StructAdvisor = new IdentifierPredicate { Tag = this };
            elementHostLeft.Child = m_StructAdvisor;
            // Hands the hosted control a resolver wrapping SetConfig; the right host below gets
            // ValidateConfig. Only the target pane differs between the two sides.
            this.m_StructAdvisor.VisitServer(new PublisherListenerResolver(this.SetConfig));
            ElementHost elementHostRight = new ElementHost();
            m_DecoratorAdvisor.Controls.Add(elementHostRight);
            elementHostRight.Location = new System.Drawing.Point(testsAdvisor.Location.X, testsAdvisor.Location.Y - 15);
            elementHostRight.Size = testsAdvisor.Size;
            elementHostRight.Anchor = testsAdvisor.Anchor;
            readerAdvisor = new IdentifierPredicate { Tag = this };
            elementHostRight.Child = readerAdvisor;
            this.readerAdvisor.VisitServer(new PublisherListenerResolver(ValidateConfig));
        }
        /// <summary>
        /// Refreshes both hosted lists. It requires both DataContext values to be FactoryPredicate,
        /// because the as-cast yields null otherwise and the Refresh call throws.
        /// </summary>
        public void ComputeReader()
        {
            (this.m_StructAdvisor.DataContext as FactoryPredicate).Refresh();
            (this.readerAdvisor.DataContext as FactoryPredicate).Refresh();
        }
        /// <summary>
        /// Public so it can be called again to reapply colors and tab scroller style from the
        /// object returned by DicUtilsInstance.SearchIndexer().
        /// </summary>
        public void ReadReader()
        {
            m_CustomerAdvisor.BackColor = DicUtilsInstance.SearchIndexer().CalcIndexer().ConcatBatchProxy;
            m_DecoratorAdvisor.BackColor = DicUtilsInstance.SearchIndexer().CalcIndexer().ConcatBatchProxy;
            // PatchIndexer picks the tab scroller style for both panes: Office2010 when it returns
            // true, Auto_None otherwise. The same flag also suppresses the splitter line drawn in
            // VerifyConfig.
            if (!DicUtilsInstance.SearchIndexer().PatchIndexer())
            {
                this.pageAdvisor.CustomizeProduct(KRBTabControl.Consumers.AccountStrategyConsumer.UpDown32Style.Auto_None);
                this.m_CreatorAdvisor.CustomizeProduct(KRBTabControl.Consumers.AccountStrategyConsumer.UpDown32Style.Auto_None);
            }
            else
            {
                this.pageAdvisor.CustomizeProduct(KRBTabControl.Consumers.AccountStrategyConsumer.UpDown32Style.Office2010);
                this.m_CreatorAdvisor.CustomizeProduct(KRBTabControl.Consumers.AccountStrategyConsumer.UpDown32Style.Office2010);
            }
            m_ExporterAdvisor.BackColor = DicUtilsInstance.SearchIndexer().CalcIndexer().ConcatBatchProxy;
            // Passes each add page's child controls, including the ElementHost added by
            // InterruptReader, to PublishException.
            DicUtilsInstance.SearchIndexer().CalcIndexer().PublishException(m_CustomerAdvisor.Controls);
            DicUtilsInstance.SearchIndexer().CalcIndexer().PublishException(m_DecoratorAdvisor.Controls);
            m_StructAdvisor.CreateServer();
            readerAdvisor.CreateServer();
        }
        /// <summary>
        /// Rescales a control with RuleStrategy.RegisterStatus, limited to numcont by fieldHigh,
        /// and keeps it horizontally centred on its old position. If either scaled dimension
        /// exceeds its cap, both are replaced by the caps, so a scaled 44x30 becomes 40x40.
        /// </summary>
        private void CancelReader(Control item, int numcont, int fieldHigh)
        {
            var size = item.Size;
            var oldWidth = size.Width;
            var newSize = RuleStrategy.RegisterStatus(item.Size, this);

            if (newSize.Width > numcont || newSize.Height > fieldHigh)
            {
                newSize = new System.Drawing.Size(numcont, fieldHigh);
            }

            item.Size = newSize;
            size = item.Size;
            var newWidth = size.Width;

            // Shifts left by half the width change, using integer division. For example, width 26
            // growing to 40 moves X by -(40-26)/2 = -7; shrinking 50 to 40 moves it by +5.
            if (oldWidth != newWidth)
            {
                item.Location = new System.Drawing.Point(item.Location.X - (newWidth - oldWidth) / 2, item.Location.Y);
            }
        }
        /// <summary>
        /// Fills the hidden labels and the three button tooltips with text looked up by key through
        /// RuleListenerFilter.MoveTest().InterruptTest. It then lets each hosted list run
        /// FindServer.
        /// </summary>
        private void RunReader()
        {
            processAdvisor.Text = RuleListenerFilter.MoveTest().InterruptTest("CHOOSESERVICE");
            m_SetterAdvisor.Text = RuleListenerFilter.MoveTest().InterruptTest("CHOOSESERVICE");

            producerAdvisor.SetToolTip(m_ExporterAdvisor, RuleListenerFilter.MoveTest().InterruptTest("COPYTOLEFT"));
            producerAdvisor.SetToolTip(m_ValAdvisor, RuleListenerFilter.MoveTest().InterruptTest("COPYTORIGHT"));
            producerAdvisor.SetToolTip(_WriterAdvisor, RuleListenerFilter.MoveTest().InterruptTest("LINKBROWSING"));
            m_StructAdvisor.FindServer();
            readerAdvisor.FindServer();
        }
        /// <summary>
        /// Returns what the selected page's panel reports for the left pane (true) or the right
        /// pane (false). Account panels answer through SetVal, local panels through AddSetter, and
        /// the add page, whose Tag is null, yields null.
        /// </summary>
        private ExceptionDispatcherSerializer WriteReader(bool countconfig)
        {
            AccountStrategyConsumer tabAddControl = countconfig ? this.pageAdvisor : this.m_CreatorAdvisor;
            if (tabAddControl.SelectedTab.Tag is UtilsBaseRole)
            {
                return (tabAddControl.SelectedTab.Tag as UtilsBaseRole).SetVal();
            }
            else if (tabAddControl.SelectedTab.Tag is CollectionAnnotationClass)
            {
                return (tabAddControl.SelectedTab.Tag as CollectionAnnotationClass).AddSetter();
            }

            return null;
        }

        /// <summary>
        /// Left-pane form of WriteReader.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public ExceptionDispatcherSerializer CustomizeConfig()
        {
            return this.WriteReader(true);
        }

        /// <summary>
        /// Right-pane form of WriteReader.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public ExceptionDispatcherSerializer AwakeConfig()
        {
            return this.WriteReader(false);
        }

        /// <summary>
        /// Public way to open an account in a pane: ispool true means the left pane, and cfg is the
        /// starting path. It only reorders the arguments for RateConfig.
        /// </summary>
        public void CheckReader(SerializerPredicate res, string cfg, bool ispool)
        {
            this.RateConfig(res, ispool, cfg);
        }
        /// <summary>
        /// Timer tick handler. The refresh fires on counts 0, 5, 10 and 15, so once every five
        /// ticks, and PatchExporter receives true only at 15, once per 20 ticks. Interval is left
        /// at the Timer default of 100 ms, which gives a refresh every 500 ms and a true argument
        /// every 2 s.
        /// </summary>
        private void ExcludeReader(object item, EventArgs selection)
        {
            if (getterAdvisor == 0 || getterAdvisor == 5 || getterAdvisor == 10 || getterAdvisor == 15)
            {
                try
                {
                    // The form is expected three parents below a ReponseObserverSchema. Any
                    // exception here, including a null parent or a failed cast, is swallowed so
                    // the timer keeps counting.
                    _IndexerAdvisor.PatchExporter(getterAdvisor == 15);
                    (this.Parent.Parent.Parent as ReponseObserverSchema).CheckMerchant();
                }
                catch
                {
                }
            }

            // The counter advances on every tick whether or not the refresh ran or failed.
            getterAdvisor++;

            if (getterAdvisor == 20)
            {
                getterAdvisor = 0;
            }
        }
        /// <summary>
        /// Mouse-up handler shared by both panes. Releasing on the last tab (the add page) may open
        /// the account/bookmark menu. Releasing elsewhere with the middle button closes the page
        /// under the cursor.
        /// </summary>
        private void CollectReader(object asset, MouseEventArgs connection)
        {
            AccountStrategyConsumer tabPagesListControl = asset as AccountStrategyConsumer;
            // The rectangle of the last tab, which is always the add page because pages are
            // inserted before it.
            Rectangle recordvar3 = tabPagesListControl.GetTabRect(
             tabPagesListControl.OrderFacade().Count - 1);

            if (!recordvar3.Contains(connection.Location))
            {
                if (connection.Button == System.Windows.Forms.MouseButtons.Middle)
                {
                    // The loop stops before the last index, so the add page can never be closed
                    // this way. Tabs whose ImageIndex is 0 are skipped as well.
                    for (var dictVariable = 0; dictVariable < tabPagesListControl.OrderFacade().Count - 1; dictVariable++)
                    {
                        var _authenticationAdvisor = tabPagesListControl.GetTabRect(
                            dictVariable);

                        if (_authenticationAdvisor.Contains(connection.Location) &&
                            tabPagesListControl.OrderFacade()[dictVariable].ImageIndex != 0)
                        {
                            // Releases the panel's form callbacks through IncludeConfig before the
                            // page leaves the collection. The break matters because the collection
                            // just changed.
                            this.IncludeConfig(tabPagesListControl.OrderFacade()[dictVariable] as ClientComposerInstance);
                            tabPagesListControl.OrderFacade().Remove(tabPagesListControl.OrderFacade()[dictVariable]);
                            break;
                        }
                    }
                }
            }
            else if (StrategyCandidateProperty.AddAuthentication().
              _TokenizerTokenizer.ExcludeAuthentication("ShowContextOnNewTab"))
            {
                // Which control raised the event decides the target pane for every item built into
                // the menu.
                RemoveReader(tabPagesListControl == pageAdvisor,
                    connection.Button == System.Windows.Forms.MouseButtons.Right);
                m_ManagerAdvisor.Show(tabPagesListControl, connection.Location);
            }

            _AuthenticationAdvisor = connection.Location;
        }
        /// <summary>
        /// Rebuilds the add-tab menu from scratch. Handlers capture isLeft at build time, so
        /// clearing first stops items from an earlier build, possibly for the other pane, from
        /// lingering.
        /// </summary>
        private void RemoveReader(bool isLeft, bool isRightButton)
        {
            m_ManagerAdvisor.Items.Clear();

            // Full menu, in order: This PC, separator, bookmarks submenu, separator, accounts,
            // separator, edit accounts.
            if (!isRightButton)
            {
                var thisPcItem = new ToolStripMenuItem(StatusBaseExpression.
                    ConcatFilter(Environment.SpecialFolder.MyComputer));
                thisPcItem.Tag = null;
                thisPcItem.Image = Renci.Common.HelperAdvisor.VisitReader().
                    VerifyReader(".MYCOMPUTER",
                    CloudClient.ThumbSize.Small).ToBitmap();
                thisPcItem.Click += new EventHandler(delegate(object sender, EventArgs e)
                {
                    // A null account makes RateConfig open a local-folder page.
                    this.RateConfig(null, isLeft, null);
                });
                m_ManagerAdvisor.Items.Add(thisPcItem);
                m_ManagerAdvisor.Items.Add(new ToolStripSeparator());
                var bookmarksItem = new ToolStripMenuItem(RuleListenerFilter.MoveTest().
                    InterruptTest("BOOKMARKS"), RuleStrategy.InsertStatus("favoritos16x16.png",
                    16, this, null));
                // ResolveReader always returns at least the edit-bookmarks item, so this submenu
                // is never empty.
                var bookmarkItems = ResolveReader(isLeft);

                if (bookmarkItems.Count > 0)
                {
                    bookmarksItem.DropDownItems.AddRange(bookmarkItems.ToArray());
                }

                m_ManagerAdvisor.Items.Add(bookmarksItem);
                m_ManagerAdvisor.Items.Add(new ToolStripSeparator());
                var accountItems = new List<ToolStripItem>();

                // One entry per configured account, labelled "DisplayName - Provider". The tooltip
                // is Name alone when Description is null or empty, otherwise "Name - Description".
                foreach (SerializerPredicate serverbox in
                    SchemaCandidateProperty.InitParser().List )
                {
                    var _recordParam = new ToolStripMenuItem(serverbox.DisplayName + " - " + serverbox.Provider);
                    _recordParam.Tag = serverbox;
                    _recordParam.ToolTipText = serverbox.Name +
                        (string.IsNullOrEmpty(serverbox.Description) ? "" : " - " + serverbox.Description);
                    _recordParam.Click += new EventHandler(delegate(object sender, EventArgs e)
                    {
                        // Reads the account from the clicked item's Tag rather than from the loop
                        // variable.
                        this.RateConfig((sender as ToolStripMenuItem).Tag as SerializerPredicate, isLeft, null);
                    });
                    var imageIndex = Renci.Consumers.MessageModelConsumer.LogoutGetter().LoginGetter(serverbox.Provider);

                    // An account whose provider has no image index below 0 gets no menu entry at
                    // all. A bookmark without an image is still listed.
                    if (imageIndex >= 0)
                    {
                        var image = Renci.Consumers.MessageModelConsumer.LogoutGetter().QueryGetter().Images[imageIndex];
                        _recordParam.Image = image;
                        accountItems.Add(_recordParam);
                    }
                }

                if (accountItems.Count > 0)
                {
                    m_ManagerAdvisor.Items.AddRange(accountItems.ToArray());
                }

                var separator = new ToolStripSeparator();
                m_ManagerAdvisor.Items.Add(separator);
                var editAccountsItem = new ToolStripMenuItem(RuleListenerFilter.MoveTest().
                    InterruptTest("EDITACCOUNTS") + "...", RuleStrategy.InsertStatus("rename16x16.png",
                    16, this, null));
                // Opens the account editor on the object ContainerStrategy.DeleteStatus returns
                // for this form, passing false. DisableConfig passes true to the same call.
                editAccountsItem.Click += new System.EventHandler(delegate(object sender, EventArgs e)
                {
                    (ContainerStrategy.DeleteStatus(this) as ReponseObserverSchema).AddMerchant(false);
                });
                m_ManagerAdvisor.Items.Add(editAccountsItem);

                if (!_InvocationAdvisor)
                {
                    _InvocationAdvisor = true;
                    RuleStrategy.PrintStatus(m_ManagerAdvisor);
                }
            }
            else
            {
                // Right-button form: the bookmark items are placed directly in the menu, with no
                // submenu.
                var bookmarkItems = ResolveReader(isLeft);

                if (bookmarkItems.Count > 0)
                {
                    m_ManagerAdvisor.Items.AddRange(bookmarkItems.ToArray());
                }
            }
        }
        /// <summary>
        /// Builds one menu item per stored bookmark. Items with provider "Local" get the computer
        /// icon, others get their provider image when one exists. A separator follows only when
        /// there is at least one bookmark, and an edit-bookmarks item is always added last.
        /// </summary>
        private List<ToolStripItem> ResolveReader(bool isfirst)
        {
            List<ToolStripItem> listParam = new List<ToolStripItem>();


            foreach (ModelInstance instancech in ErrorInstance.ViewAttr().List)
            {
                var _procParam = new ToolStripMenuItem(instancech.DisplayName);
                _procParam.Tag = instancech;

                if (instancech.Provider == "Local")
                {
                    _procParam.Image = Renci.Common.HelperAdvisor.VisitReader().
                    VerifyReader(".MYCOMPUTER",
                    CloudClient.ThumbSize.Small).ToBitmap();
                }
                else
                {
                    var _assetParam = Renci.Consumers.MessageModelConsumer.LogoutGetter().
                        LoginGetter(instancech.Provider);

                    if (_assetParam >= 0)
                    {
                        var _mimeAdvisor = Renci.Consumers.MessageModelConsumer.LogoutGetter().QueryGetter().Images[_assetParam];
                        _procParam.Image = _mimeAdvisor;
                    }
                }

                _procParam.Click += new System.EventHandler(delegate(object sender, EventArgs e)
                {
                    // The click reads the bookmark back from the item's Tag and opens it in the
                    // pane captured as isfirst.
                    var bookmark = (sender as ToolStripItem).Tag as ModelInstance;
                    this.PrepareConfig(bookmark, isfirst);
                });
                listParam.Add(_procParam);
            }

            if (listParam.Count > 0)
            {
                listParam.Add(new ToolStripSeparator());
            }

            ToolStripMenuItem editBookmarksItem = new ToolStripMenuItem(RuleListenerFilter.MoveTest().
                InterruptTest("EDITBOOKMARKS"));
            editBookmarksItem.Image = RuleStrategy.InsertStatus("rename16x16.png", 16, this, null);
            editBookmarksItem.Click += new System.EventHandler(delegate(object sender, EventArgs e)
            {
                // The bookmark editor is shown modally and disposed when closed. The menu is
                // rebuilt on the next show, so edits appear then.
                using (HelperWrapperItem form = new HelperWrapperItem())
                {
                    form.ShowDialog();
                }
            });
            listParam.Add(editBookmarksItem);
            return listParam;
        }

        /// <summary>
        /// Left-pane handler registered with AwakeFacade. If the page in the event has ImageIndex 0
        /// and "ShowContextOnNewTab" is on, it calls ListProc(true) on the event data. Either way
        /// it then recomputes the transfer buttons.
        /// </summary>
        private void CountReader(object param, KRBTabControl.Consumers.AccountStrategyConsumer.PropertyAuthentication result)
        {
            if (result.AwakeProc().ImageIndex == 0 &&
              StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.
              ExcludeAuthentication("ShowContextOnNewTab"))
            {
                result.ListProc(true);
            }

            this.CalcConfig();
        }

        /// <summary>
        /// Right-pane twin of CountReader, with identical logic.
        /// </summary>
        private void RevertReader(object task, KRBTabControl.Consumers.AccountStrategyConsumer.PropertyAuthentication attr)
        {
            if (attr.AwakeProc().ImageIndex == 0 &&
              StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.
              ExcludeAuthentication("ShowContextOnNewTab"))
            {
                attr.ListProc(true);
            }

            this.CalcConfig();
        }
        /// <summary>
        /// Opens a page in the left pane (selectioninstall true) or the right pane. A null task
        /// gives a local-folder page and a non-null task gives an account page. third, when not
        /// empty, is the starting path and the page tooltip. validatesetup2 is passed on to the
        /// account panel, and UpdateConfig passes false when restoring.
        /// </summary>
        private void RateConfig(SerializerPredicate task, bool selectioninstall, string third, bool validatesetup2 = true)
        {
            ClientComposerInstance tabPage = null;

            if (task == null)
            {
                CollectionAnnotationClass localPanel = new CollectionAnnotationClass();
                localPanel.Location = new System.Drawing.Point(0, 0);
                tabPage = new ClientComposerInstance(StatusBaseExpression.ConcatFilter(Environment.SpecialFolder.MyComputer));
                tabPage.ImageIndex = Renci.Consumers.MessageModelConsumer.LogoutGetter().LoginGetter("local");
                // Keeps the font family and style but fixes the size at 8.25 points; account pages
                // do the same.
                tabPage.Font = new Font(tabPage.Font.FontFamily, 8.25f, tabPage.Font.Style);
                tabPage.Tag = localPanel;
                tabPage.Controls.Add(localPanel);

                localPanel.Dock = DockStyle.Fill;
                // Wires the four form callbacks: navigation reports go to QueryConfig, state
                // changes to LoginConfig, bookmark requests to PushConfig and close requests to
                // ConcatConfig. IncludeConfig is where they are released.
                localPanel.PublishSetter(this.QueryConfig);
                localPanel.ViewSetter(this.LoginConfig);
                localPanel.SortSetter(this.PushConfig);
                localPanel.InterruptSetter(this.ConcatConfig);
                if (!string.IsNullOrEmpty(third))
                {
                    localPanel.NewSetter(third);
                    tabPage.ToolTipText = third;
                }
            }
            else
            {
                // The flag starts from WriterModelConsumer.ValidateStruct(). Only in the nochecked
                // and checked_Trial states is it recomputed from the license file below.
                bool validatesetup = false;
                validatesetup = Renci.Consumers.WriterModelConsumer.ValidateStruct();

                if (Renci.Consumers.WriterModelConsumer.tagTokenizer == Renci.Consumers.WriterModelConsumer.ActivationStatus.nochecked ||
                    Renci.Consumers.WriterModelConsumer.tagTokenizer == Renci.Consumers.WriterModelConsumer.ActivationStatus.checked_Trial)
                {
                    // The assignment inside the condition is deliberate: the flag becomes whether
                    // the license file exists, so a missing file leaves it false.
                    if (validatesetup = System.IO.File.Exists(StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.CreateInvocation()))
                    {
                        var licenseText = System.IO.File.ReadAllText(StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.CreateInvocation());
                        // Fixed public key text, passed with the parsed license to the signature
                        // check below.
                        var publicKey = "MIIBKjCB4wYHKoZIzj0CATCB1wIBATAsBgcqhkjOPQEBAiEA/////wAAAAEAAAAAAAAAAAAAAAD///////////////8wWwQg/////wAAAAEAAAAAAAAAAAAAAAD///////////////wEIFrGNdiqOpPns+u9VXaYhrxlHQawzFOw9jvOPD4n0mBLAxUAxJ02CIbnBJNqZnjhE50mt4GffpAEIQNrF9Hy4SxCR/i85uVjpEDydwN9gS3rM6D0oTlF2JjClgIhAP////8AAAAA//////////+85vqtpxeehPO5ysL8YyVRAgEBA0IABN57je36nCXXbQJsj/oNMqLU0wVnhw2prFtEImm8btBfmUZUbJDflR7Hul/V5oeJBqP27UAG91VnsDIjrp0LJKc=";

                        try
                        {
                            var dataProvider = StructErrorDic.DeleteClass(licenseText);

                            // Every element yielded by the signature check clears the flag, so the
                            // license stays valid only when that enumeration is empty.
                            foreach (Renci.Instances.AttributeUtilsInstance keysPro in
                                ConsumerObserverSchema.
                                Signature(
                                ConsumerObserverSchema.PrepareValue(ConsumerObserverSchema.PushValue(dataProvider)).DeleteBatchCreator(), publicKey).CloneBatchCreator())
                            {
                                validatesetup = false;
                            }

                            // Even with a valid signature, the license's "uhid" feature must equal
                            // BridgeListenerFilter.Value().
                            if (validatesetup && dataProvider.ProductFeatures.CalcBatchReader("uhid") != BridgeListenerFilter.Value())
                            {
                                validatesetup = false;
                            }
                        }
                        catch
                        {
                            // Any exception while parsing or checking deletes the license file,
                            // ignoring delete failures, and treats the license as invalid.
                            try
                            {
                                File.Delete(
                                    StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.CreateInvocation());
                            }
                            catch
                            {
                            }

                            validatesetup = false;
                        }
                    }
                }

                // Without a valid license, an account page opens only when its provider has at
                // most one registered account and no other open page in either pane uses a
                // different account of the same provider.
                if (!validatesetup)
                {
                    var providerInUse = false;

                    try
                    {
                        foreach (ClientComposerInstance merchantfilter in pageAdvisor.OrderFacade())
                        {
                            if (merchantfilter.Tag is UtilsBaseRole)
                            {
                                var assetAttributeEvaluator = merchantfilter.Tag as UtilsBaseRole;

                                // Reopening the very same account object does not count as the
                                // provider being in use.
                                if (assetAttributeEvaluator != null &&
                                    assetAttributeEvaluator.CreateVal() != null &&
                                    assetAttributeEvaluator.CreateVal() != task &&
                                    assetAttributeEvaluator.CreateVal().Provider == task.Provider)
                                {
                                    providerInUse = true;
                                }
                            }
                        }

                        foreach (ClientComposerInstance proxyRequestMethod in m_CreatorAdvisor.OrderFacade())
                        {
                            if (proxyRequestMethod.Tag is UtilsBaseRole)
                            {
                                var role = proxyRequestMethod.Tag as UtilsBaseRole;

                                if (role != null && role.CreateVal() != null &&
                                    role.CreateVal() != task && role.CreateVal().Provider == task.Provider
                                    )
                                {
                                    providerInUse = true;
                                }
                            }
                        }
                    }
                    catch
                    {
                    }

                    // The single | evaluates both operands. When the limit is hit, a dialog shows
                    // the "ADDACCOUNTSPRO" text for the provider and no page is added.
                    if (SchemaCandidateProperty.InitParser().WriteException(task.Provider) > 1 | providerInUse)
                    {
                        ServiceRequest dialog = new ServiceRequest();
                        dialog.OrderSpecification(RuleListenerFilter.MoveTest().
                            ViewTest("ADDACCOUNTSPRO", task.Provider));
                        dialog.ShowDialog();
                        return;
                    }

                }

                var cloudPanel = new UtilsBaseRole();
                cloudPanel.Location = new System.Drawing.Point(0, 0);
                var title = task.DisplayName;
                // Long names are shortened to 22 characters. For example, a 30-character name
                // becomes its first 19 characters plus "...", while a name of 24 characters or
                // fewer is kept whole.
                if (title.Length > 24)
                {
                    title = title.Substring(0, 19) + "...";
                }
                tabPage = new ClientComposerInstance(title);
                tabPage.ImageIndex = Renci.Consumers.MessageModelConsumer.LogoutGetter().LoginGetter(task.Provider);
                tabPage.Font = new Font(tabPage.Font.FontFamily, 8.25f, tabPage.Font.Style);
                tabPage.Tag = cloudPanel;
                tabPage.Controls.Add(cloudPanel);

                if (!string.IsNullOrEmpty(third))
                {
                    tabPage.ToolTipText = third;
                }

                cloudPanel.Dock = DockStyle.Fill;
                // The account panel gets the account, the optional start path and the flag before
                // its callbacks are wired.
                cloudPanel.OrderExporter(task, third, validatesetup2);
                cloudPanel.SetupVal(this.QueryConfig);
                cloudPanel.ConnectVal(this.LoginConfig);
                cloudPanel.MapVal(this.PushConfig);
                cloudPanel.ListVal(this.ConcatConfig);
            }

            if (tabPage != null)
            {
                var tabAddControl = selectioninstall ? this.pageAdvisor : this.m_CreatorAdvisor;
                // Inserting at Count - 1 keeps the add page last. For example, [A, +] becomes [A,
                // new, +], and the new page is then selected.
                tabAddControl.OrderFacade().Insert(tabAddControl.OrderFacade().Count - 1, tabPage);
                tabAddControl.SelectedTab = tabPage;
            }
        }
        /// <summary>
        /// Close callback from a panel. It removes the first page in either pane whose Tag is the
        /// calling panel, searching the left pane first. Returning right after Remove means neither
        /// loop continues over the changed collection.
        /// </summary>
        private void ConcatConfig(object value)
        {
            foreach (ClientComposerInstance item1 in pageAdvisor.OrderFacade())
            {
                if (item1.Tag == value)
                {
                    pageAdvisor.OrderFacade().Remove(item1);
                    return;
                }
            }

            foreach (ClientComposerInstance item9 in m_CreatorAdvisor.OrderFacade())
            {
                if (item9.Tag == value)
                {
                    m_CreatorAdvisor.OrderFacade().Remove(item9);
                    return;
                }
            }
        }

        /// <summary>
        /// Bookmark callback from a panel. The bookmark opens in the left pane when the calling
        /// panel sits on a left-pane page, and in the right pane otherwise.
        /// </summary>
        private void PushConfig(object param, ModelInstance result)
        {
            var _assetAdvisor = false;
            foreach (ClientComposerInstance mContainer in pageAdvisor.OrderFacade())
            {
                if (mContainer.Tag == param)
                {
                    _assetAdvisor = true;
                }
            }
            PrepareConfig(result, _assetAdvisor);
        }
        /// <summary>
        /// Opens a bookmark. A "Local" bookmark opens a local page at its path. Otherwise VisitAttr
        /// resolves the account, and an unresolved account produces an "INVALIDBOOKMARK" message
        /// naming the account instead of a page.
        /// </summary>
        private void PrepareConfig(Renci.Common.ModelInstance bookmark, bool readord)
        {
            if (bookmark.Provider == "Local")
            {
                this.RateConfig(null, readord, bookmark.Path);
            }
            else
            {
                SerializerPredicate acc = bookmark.VisitAttr();
                if (acc != null)
                {
                    this.RateConfig(acc, readord, bookmark.Path);
                }
                else
                {
                    MessageBox.Show(RuleListenerFilter.MoveTest().
                        ViewTest("INVALIDBOOKMARK", bookmark.Account));
                }
            }
        }
        /// <summary>
        /// State-change callback. The argument is ignored and the button states are recomputed.
        /// </summary>
        private void LoginConfig(int offset_asset)
        {
            this.CalcConfig();
        }

        /// <summary>
        /// Navigation callback from a panel: v is the panel, caller is handed to the other pane
        /// when linking, and state becomes the source tab's tooltip. The source is the left pane
        /// when its selected tab holds v, otherwise the right pane.
        /// </summary>
        private void QueryConfig(object v, string caller, string state)
        {
            CalcConfig();

            AccountStrategyConsumer krbTabControlSource, krbTabControlDest;

            if (pageAdvisor.SelectedTab.Tag == v)
            {
                krbTabControlSource = pageAdvisor;
                krbTabControlDest = m_CreatorAdvisor;
            }
            else
            {
                krbTabControlSource = m_CreatorAdvisor;
                krbTabControlDest = pageAdvisor;
            }

            krbTabControlSource.SelectedTab.ToolTipText = state;

            // With the link toggle checked, the other pane's selected panel receives caller.
            // QueryConfig is detached around that call and reattached after it, so anything the
            // destination panel reports during the call does not run this handler.
            if (_WriterAdvisor.Checked)
            {
                if (krbTabControlDest.SelectedTab.Tag is UtilsBaseRole)
                {
                    (krbTabControlDest.SelectedTab.Tag as UtilsBaseRole).EnableVal(this.QueryConfig);
                    (krbTabControlDest.SelectedTab.Tag as UtilsBaseRole).WriteExporter(caller);
                    (krbTabControlDest.SelectedTab.Tag as UtilsBaseRole).SetupVal(this.QueryConfig);
                }
                else if (krbTabControlDest.SelectedTab.Tag is CollectionAnnotationClass)
                {
                    (krbTabControlDest.SelectedTab.Tag as CollectionAnnotationClass).TestSetter(this.QueryConfig);
                    (krbTabControlDest.SelectedTab.Tag as CollectionAnnotationClass).PrintSetter(caller);
                    (krbTabControlDest.SelectedTab.Tag as CollectionAnnotationClass).PublishSetter(this.QueryConfig);
                }
            }
        }

        /// <summary>
        /// Left-pane Selected handler; it recomputes the buttons for the new selection.
        /// </summary>
        private void RestartConfig(object key, TabControlEventArgs caller)
        {
            CalcConfig();
        }
        /// <summary>
        /// Right-pane Selected handler, the same as RestartConfig.
        /// </summary>
        private void AssetConfig(object value, TabControlEventArgs b)
        {
            CalcConfig();
        }
        /// <summary>
        /// Click handler of the right-to-left button: the right pane is the source and the left
        /// pane is the destination.
        /// </summary>
        private void LogoutConfig(object reference, EventArgs pol)
        {
            AccountStrategyConsumer tabAddControl = this.m_CreatorAdvisor;
            AccountStrategyConsumer tabRemoveControl = this.pageAdvisor;
            this.CompareConfig(tabAddControl, tabRemoveControl);
        }
        /// <summary>
        /// Click handler of the left-to-right button: the left pane is the source and the right
        /// pane is the destination.
        /// </summary>
        private void InstantiateConfig(object item, EventArgs cont)
        {
            AccountStrategyConsumer tabRemoveControl = this.pageAdvisor;
            AccountStrategyConsumer tabAddControl = this.m_CreatorAdvisor;
            this.CompareConfig(tabRemoveControl, tabAddControl);
        }
        /// <summary>
        /// Transfers from the selected panel of init to the selected panel of col, choosing one of
        /// four routes by panel types. If either selected tab is the add page, whose Tag is null,
        /// nothing happens.
        /// </summary>
        private void CompareConfig(AccountStrategyConsumer init, AccountStrategyConsumer col)
        {
            if (init.SelectedTab.Tag != null && init.SelectedTab.Tag is CollectionAnnotationClass)
            {
                CollectionAnnotationClass tab1right = init.SelectedTab.Tag as CollectionAnnotationClass;

                if (col.SelectedTab.Tag != null && col.SelectedTab.Tag is CollectionAnnotationClass)
                {
                    CollectionAnnotationClass tab2right =
                        col.SelectedTab.Tag as CollectionAnnotationClass;
                    InitializerAttributeService activeContainer = tab2right.InsertSetter();
                    var sourceDataContainerItems = tab1right.CloneSetter();

                    // Local to local: each selected source item contributes its OrderBatchCreator
                    // string, the destination folder supplies one more, and a
                    // ConfigValueAnnotation set to FO_COPY with this form's handle is run through
                    // LoginReader. An empty selection does nothing.
                    if (sourceDataContainerItems.Count != 0)
                    {
                        List<string> errorMessages = new List<string>();

                        foreach (var fils in sourceDataContainerItems)
                        {
                            errorMessages.Add(fils.OrderBatchCreator());
                        }

                        ConfigValueAnnotation dataObjects = new ConfigValueAnnotation()
                        {
                            identifierAdvisor = errorMessages.ToArray(),
                            _ObjectAdvisor = new string[] { activeContainer.OrderBatchCreator() },
                            _DatabaseAdvisor = ConfigValueAnnotation.FileOperations.FO_COPY,
                            singletonAdvisor = this.Handle,
                        };

                        dataObjects.LoginReader();
                    }
                }
                else if (col.SelectedTab.Tag != null && col.SelectedTab.Tag is UtilsBaseRole)
                {
                    UtilsBaseRole tab2right =
                        col.SelectedTab.Tag as UtilsBaseRole;
                    // Local to account: the account panel receives the local panel's selection.
                    tab2right.CheckExporter(tab1right.CloneSetter());
                }
            }
            else if (init.SelectedTab.Tag != null && init.SelectedTab.Tag is UtilsBaseRole)
            {
                UtilsBaseRole tab1right = init.SelectedTab.Tag as UtilsBaseRole;

                if (col.SelectedTab.Tag != null && col.SelectedTab.Tag is CollectionAnnotationClass)
                {
                    CollectionAnnotationClass tab2right =
                        col.SelectedTab.Tag as CollectionAnnotationClass;
                    InitializerAttributeService activeContainer = tab2right.InsertSetter();
                    // Account to local: the account panel is given the destination folder object.
                    tab1right.ExcludeExporter(activeContainer);
                }
                else if (col.SelectedTab.Tag != null && col.SelectedTab.Tag is UtilsBaseRole)
                {
                    UtilsBaseRole tab2right =
                        col.SelectedTab.Tag as UtilsBaseRole;
                    // Account to account: the destination panel receives what the source panel's
                    // RemoveExporter returns.
                    tab2right.ResolveExporter(tab1right.RemoveExporter());
                }
            }
        }

        private void CallConfig(object spec, MouseEventArgs reg)
        {
            _AuthenticationAdvisor = reg.Location;
        }
        /// <summary>
        /// Releases a page's panel from the form. It calls PublishExporter or LoginSetter first,
        /// then the release form of each callback registered in RateConfig, as QueryConfig's
        /// EnableVal/SetupVal pairing shows. Pages with any other Tag, including the add page, are
        /// left untouched.
        /// </summary>
        private void IncludeConfig(ClientComposerInstance page)
        {
            if (page.Tag is UtilsBaseRole)
            {
                UtilsBaseRole ctl = page.Tag as UtilsBaseRole;

                ctl.PublishExporter();
                ctl.EnableVal(this.QueryConfig);
                ctl.InvokeVal(this.LoginConfig);
                ctl.FlushVal(this.PushConfig);
                ctl.PublishVal(this.ConcatConfig);
            }
            else if (page.Tag is CollectionAnnotationClass)
            {
                CollectionAnnotationClass ctl = page.Tag as CollectionAnnotationClass;

                ctl.LoginSetter();
                ctl.TestSetter(this.QueryConfig);
                ctl.DeleteSetter(this.LoginConfig);
                ctl.GetSetter(this.PushConfig);
                ctl.ComputeSetter(this.ConcatConfig);
            }
        }
        /// <summary>
        /// Page-closing handler registered with ListFacade on both panes; it releases the closing
        /// page's panel.
        /// </summary>
        private void PrintConfig(object sender, KRBTabControl.Consumers.AccountStrategyConsumer.PropertyAuthentication result)
        {
            this.IncludeConfig(result.AwakeProc());
        }
        private bool InitConfig()
        {
            return (true);
        }
        /// <summary>
        /// Public teardown. It stops the timer first so ExcludeReader no longer runs, then releases
        /// every page's panel in both panes.
        /// </summary>
        public void NewConfig()
        {
            regAdvisor.Enabled = false;
            _IndexerAdvisor.RegisterExporter();

            foreach (ClientComposerInstance tPage in m_CreatorAdvisor.OrderFacade())
            {
                this.IncludeConfig(tPage);
            }

            foreach (ClientComposerInstance tPage in pageAdvisor.OrderFacade())
            {
                this.IncludeConfig(tPage);
            }
        }
        /// <summary>
        /// Switches to single-pane mode. Columns 1 and 2 collapse to 0 pixels and column 0 takes
        /// 100%, then each right-pane page with a panel is inserted before the left add page. When
        /// the left pane then holds one page plus its add page (Count 2), that page is selected.
        /// </summary>
        public void RegisterConfig()
        {
            m_StubAdvisor.ColumnStyles[2].Width = 0F;
            m_StubAdvisor.ColumnStyles[2].SizeType = SizeType.Absolute;
            m_StubAdvisor.ColumnStyles[1].Width = 0F;
            m_StubAdvisor.ColumnStyles[1].SizeType = SizeType.Absolute;
            m_StubAdvisor.ColumnStyles[0].Width = 100F;
            m_StubAdvisor.ColumnStyles[0].SizeType = SizeType.Percent;

            foreach (ClientComposerInstance tabPageTo in m_CreatorAdvisor.OrderFacade())
            {
                if (tabPageTo.Tag != null)
                {
                    pageAdvisor.OrderFacade().Insert(pageAdvisor.
                        OrderFacade().Count - 1, tabPageTo);
                }
            }

            if (pageAdvisor.OrderFacade().Count == 2)
            {
                pageAdvisor.SelectedIndex = 0;
            }
        }
        /// <summary>
        /// Restores two-pane mode: 50%, 40 pixels, 50%. When the left pane has more than one real
        /// page (Count &gt; 2), the page just before its add page goes into the right pane before
        /// the right add page. For example, left [A, B, +] sends B. If the right pane then has
        /// Count 2, B is selected.
        /// </summary>
        public void SelectConfig()
        {
            m_StubAdvisor.ColumnStyles[2].Width = 50F;
            m_StubAdvisor.ColumnStyles[2].SizeType = SizeType.Percent;
            m_StubAdvisor.ColumnStyles[1].Width = 40F;
            m_StubAdvisor.ColumnStyles[1].SizeType = SizeType.Absolute;
            m_StubAdvisor.ColumnStyles[0].Width = 50F;
            m_StubAdvisor.ColumnStyles[0].SizeType = SizeType.Percent;

            if (pageAdvisor.OrderFacade().Count > 2)
            {
                this.m_CreatorAdvisor.OrderFacade().Insert(
                    m_CreatorAdvisor.OrderFacade().Count -
                    1, pageAdvisor.OrderFacade()[pageAdvisor.OrderFacade().Count - 2]);

                if (m_CreatorAdvisor.OrderFacade().Count == 2)
                {
                    m_CreatorAdvisor.SelectedIndex = 0;
                }
            }
        }

        private void DefineConfig(object first, DragEventArgs ord)
        {
        }

        /// <summary>
        /// Drag-over handler for tabs in the left pane. A tab with a null Tag, which is the add
        /// page, refuses the drop and the handler returns. Any other tab accepts a move, and the
        /// tab index under the drag becomes selected if it is not already.
        /// </summary>
        private void CloneConfig(object instance, KRBTabControl.Consumers.AccountStrategyConsumer.PrototypeMapperWriter selection)
        {
            if (selection.CollectProc().Tag == null)
            {
                selection.SortProc().Effect = DragDropEffects.None;
                return;
            }
            else
            {
                selection.SortProc().Effect = DragDropEffects.Move;
            }

            if (pageAdvisor.SelectedIndex != selection.InterruptProc())
            {
                pageAdvisor.SelectedIndex = selection.InterruptProc();
            }
        }
        /// <summary>
        /// Writes one pane's pages (true means left) into four string arrays kept aligned by index:
        /// account name, provider, path and display name. Local pages store "local" in the first
        /// three. The add page has a null Tag and is skipped.
        /// </summary>
        private void InsertConfig(bool isinstance)
        {
            List<string> listParam = new List<string>();
            List<string> listSpecific = new List<string>();
            List<string> fieldAdvisor = new List<string>();
            List<string> aliases = new List<string>();
            string identifierAdvisor = isinstance ? "left" : "right";

            foreach (TabPage tab in (isinstance ? pageAdvisor : m_CreatorAdvisor).OrderFacade())
            {
                if (tab.Tag != null)
                {
                    // Account pages store the account's Name, Provider and DisplayName plus the
                    // path DestroyVal returns.
                    if (tab.Tag is UtilsBaseRole)
                    {
                        UtilsBaseRole ctl = tab.Tag as UtilsBaseRole;

                        listParam.Add(ctl.CreateVal().Name);
                        listSpecific.Add(ctl.CreateVal().Provider);
                        aliases.Add(ctl.CreateVal().DisplayName);
                        fieldAdvisor.Add(ctl.DestroyVal());
                    }
                    else
                    {
                        listParam.Add("local");
                        listSpecific.Add("local");
                        aliases.Add("local");
                        var acc = tab.Tag as CollectionAnnotationClass;

                        // A local page whose location string starts with two backslashes stores an
                        // empty path; any other local page stores InvokeSetter's value. Tags that
                        // are neither panel type would make acc null here.
                        if (acc.AddSetter() != null && acc.AddSetter().OrderBatchCreator() != null &&
                            acc.AddSetter().OrderBatchCreator().StartsWith(@"\\"))
                        {
                            fieldAdvisor.Add("");
                        }
                        else
                        {
                            fieldAdvisor.Add(acc.InvokeSetter());
                        }
                    }
                }
            }

            // Keys combine the side with a suffix, for example "leftPanelPages-accounts".
            // UpdateConfig reads the same four keys.
            StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer
                .InitInvocation(identifierAdvisor + "PanelPages-accounts", listParam.ToArray());
            StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer
                .InitInvocation(identifierAdvisor + "PanelPages-providers", listSpecific.ToArray());
            StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer
               .InitInvocation(identifierAdvisor + "PanelPages-path", fieldAdvisor.ToArray());
            StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer
               .InitInvocation(identifierAdvisor + "PanelPages-aliases", aliases.ToArray());
        }
        /// <summary>
        /// Saves both panes, then calls FillAuthentication on the settings object; PatchConfig is
        /// the matching restore.
        /// </summary>
        public void SearchConfig()
        {
            this.InsertConfig(true);
            this.InsertConfig(false);
            StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.FillAuthentication();
        }

        /// <summary>
        /// Rebuilds one pane from the four saved arrays. Nothing is restored unless accounts and
        /// providers exist and accounts, providers and paths have equal lengths. Aliases are
        /// optional per index.
        /// </summary>
        private void UpdateConfig(bool isparam)
        {
            string[] providers, accounts, paths;
            string identifierAdvisor = isparam ? "left" : "right";
            accounts = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.
                IncludeInvocation(identifierAdvisor + "PanelPages-accounts");
            providers = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.
                IncludeInvocation(identifierAdvisor + "PanelPages-providers");
            paths = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.
                IncludeInvocation(identifierAdvisor + "PanelPages-path");
            var aliases = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.
                IncludeInvocation(identifierAdvisor + "PanelPages-aliases");

            if (accounts != null && providers != null)
            {
                if (accounts.Length == providers.Length && providers.Length == paths.Length)
                {
                    for (var dictVariable = 0; dictVariable < accounts.Length; dictVariable++)
                    {
                        // Entry i with provider "local" reopens a local page at paths[i].
                        if (providers[dictVariable] == "local")
                        {
                            this.RateConfig(null, isparam, paths[dictVariable]);
                        }
                        else
                        {
                            SerializerPredicate account = null;

                            // Uses the alias in the lookup when the alias array covers index i;
                            // otherwise it looks up by provider and name alone. Accounts that no
                            // longer resolve are skipped silently.
                            if (aliases != null && dictVariable < aliases.Length)
                            {
                                account = SchemaCandidateProperty.InitParser().PushParser(providers[dictVariable], accounts[dictVariable],
                                    aliases[dictVariable]);
                            }
                            else
                            {
                                account = SchemaCandidateProperty.InitParser().ConcatParser(providers[dictVariable], accounts[dictVariable]);
                            }

                            if (account != null)
                            {
                                // Restored account pages pass false for validatesetup2 and still
                                // go through RateConfig's license and provider limit, which can
                                // show its dialog and skip the page.
                                this.RateConfig(account, isparam, paths[dictVariable], false);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Restores the left pane, then the right pane, each in saved tab order.
        /// </summary>
        public void PatchConfig()
        {
            this.UpdateConfig(true);
            this.UpdateConfig(false);
        }
        /// <summary>
        /// Check-state handler of the link toggle: unchecked shows the "cadenarota16x16.png" image
        /// and checked shows "link16x16.png".
        /// </summary>
        private void PopConfig(object item, EventArgs connection)
        {
            if (!_WriterAdvisor.Checked)
            {
                _WriterAdvisor.Image = RuleStrategy.InsertStatus("cadenarota16x16.png", 16, this, null);
            }
            else
            {
                _WriterAdvisor.Image = RuleStrategy.InsertStatus("link16x16.png", 16, this, null);
            }
        }
        /// <summary>
        /// Runs after every selection or panel change. When both panes show real pages, the link
        /// toggle is enabled and each arrow is decided by ReflectConfig. When either pane shows its
        /// add page, all three controls are disabled.
        /// </summary>
        private void CalcConfig()
        {
            if (pageAdvisor.SelectedTab.Tag != null && m_CreatorAdvisor.SelectedTab.Tag != null)
            {
                _WriterAdvisor.Enabled = true;
                // m_ValAdvisor is the left-to-right arrow, so it is judged with the left pane as
                // source; m_ExporterAdvisor is judged the other way round.
                this.ReflectConfig(this.pageAdvisor, this.m_CreatorAdvisor, this.m_ValAdvisor);
                this.ReflectConfig(this.m_CreatorAdvisor, this.pageAdvisor, this.m_ExporterAdvisor);
            }
            else
            {
                m_ValAdvisor.Enabled = false;
                m_ExporterAdvisor.Enabled = false;
                _WriterAdvisor.Enabled = false;
            }
        }
        /// <summary>
        /// Sets button temp from source pane res and destination pane result. A local source needs
        /// DefineSetter true, and an account source needs CollectExporter true. When the
        /// destination is a local panel, its InsertSetter must also be non-null. If no branch
        /// matches, the button keeps its previous state.
        /// </summary>
        private void ReflectConfig(AccountStrategyConsumer res, AccountStrategyConsumer result, System.Windows.Forms.Button temp)
        {
            if (res.SelectedTab.Tag != null && res.SelectedTab.Tag is CollectionAnnotationClass)
            {
                CollectionAnnotationClass tabPageLeft = res.SelectedTab.Tag as CollectionAnnotationClass;

                if (result.SelectedTab.Tag != null && result.SelectedTab.Tag is CollectionAnnotationClass)
                {
                    CollectionAnnotationClass tabPageRight =
                        result.SelectedTab.Tag as CollectionAnnotationClass;
                    InitializerAttributeService addSetterPtr = tabPageRight.InsertSetter();
                    temp.Enabled = addSetterPtr != null && tabPageLeft.DefineSetter();
                }
                else if (result.SelectedTab.Tag != null && result.SelectedTab.Tag is UtilsBaseRole)
                {
                    UtilsBaseRole tabPageRight =
                        result.SelectedTab.Tag as UtilsBaseRole;
                    temp.Enabled = tabPageLeft.DefineSetter();
                }
            }
            else if (res.SelectedTab.Tag != null && res.SelectedTab.Tag is UtilsBaseRole)
            {
                UtilsBaseRole tabPageLeft = res.SelectedTab.Tag as UtilsBaseRole;

                if (result.SelectedTab.Tag != null && result.SelectedTab.Tag is CollectionAnnotationClass)
                {
                    CollectionAnnotationClass tabPageRight =
                        result.SelectedTab.Tag as CollectionAnnotationClass;
                    InitializerAttributeService addSetterPtr = tabPageRight.InsertSetter();
                    temp.Enabled = addSetterPtr != null && tabPageLeft.CollectExporter();
                }
                else if (result.SelectedTab.Tag != null && result.SelectedTab.Tag is UtilsBaseRole)
                {
                    UtilsBaseRole tabPageLeft1 = res.SelectedTab.Tag as UtilsBaseRole;
                    UtilsBaseRole tabPageRight =
                        result.SelectedTab.Tag as UtilsBaseRole;
                    temp.Enabled = tabPageLeft1.CollectExporter();
                }
            }
        }

        /// <summary>
        /// Mouse-enter handler of the three middle controls: it draws a light blue border. It
        /// assumes the sender is either a CheckBox or a Button.
        /// </summary>
        private void CreateConfig(object item, EventArgs visitor)
        {
            if (item is System.Windows.Forms.CheckBox)
            {
                (item as System.Windows.Forms.CheckBox).FlatAppearance.BorderColor = Color.FromArgb(0xcc, 0xe8, 0xff);
            }
            else
            {
                (item as System.Windows.Forms.Button).FlatAppearance.BorderColor = Color.FromArgb(0xcc, 0xe8, 0xff);
            }
        }

        /// <summary>
        /// Mouse-leave handler that restores the white border set in DestroyConfig.
        /// </summary>
        private void FindConfig(object value, EventArgs selection)
        {
            if (value is System.Windows.Forms.CheckBox)
            {
                (value as System.Windows.Forms.CheckBox).FlatAppearance.BorderColor = Color.White;
            }
            else
            {
                (value as System.Windows.Forms.Button).FlatAppearance.BorderColor = Color.White;
            }
        }

        /// <summary>
        /// Paint handler of the split container. Unless PatchIndexer is true, it draws a horizontal
        /// light grey line at the splitter position, 5 pixels in from each side. At width 1036 and
        /// SplitterDistance 385, that is from (5,385) to (1031,385).
        /// </summary>
        private void VerifyConfig(object value, PaintEventArgs cfg)
        {
            if (DicUtilsInstance.SearchIndexer().PatchIndexer())
                return;

            SplitContainer sc = value as SplitContainer;

            if (sc != null)
            {
                var _mimeParam = 5;
                var _queryAdvisor = sc.Width - 5;
                var _servicesAdvisor = sc.SplitterDistance;
                var _orderAdvisor = sc.SplitterWidth;

                using (Pen p = new Pen(Color.FromArgb(0xff, 0xf7, 0xf7, 0xf7)))
                {
                    cfg.Graphics.DrawLine(p, _mimeParam, _servicesAdvisor, _queryAdvisor, _servicesAdvisor);
                }
            }
        }
        /// <summary>
        /// Disposes the component container, and with it the timer, context menu and tooltip, only
        /// when called with disposing true, then defers to the base form.
        /// </summary>
        protected override void Dispose(bool infostop)
        {
            if (infostop && m_ConfigAdvisor != null)
            {
                m_ConfigAdvisor.Dispose();
            }
            base.Dispose(infostop);
        }
        /// <summary>
        /// Creates and lays out every control with layout suspended, wires all event handlers, and
        /// resumes layout at the end. The constructor later overrides several values set here, such
        /// as images, texts and sizes.
        /// </summary>
        private void DestroyConfig()
        {
            this.m_ConfigAdvisor = new System.ComponentModel.Container();
            this.regAdvisor = new System.Windows.Forms.Timer(this.m_ConfigAdvisor);
            this.comparatorAdvisor = new System.Windows.Forms.SplitContainer();
            this.m_StubAdvisor = new System.Windows.Forms.TableLayoutPanel();
            this.m_CreatorAdvisor = new KRBTabControl.Consumers.AccountStrategyConsumer();
            this.m_DecoratorAdvisor = new KRBTabControl.Instances.ClientComposerInstance();
            this.testsAdvisor = new System.Windows.Forms.FlowLayoutPanel();
            this.processAdvisor = new System.Windows.Forms.Label();
            this.filterAdvisor = new System.Windows.Forms.Panel();
            this._WriterAdvisor = new System.Windows.Forms.CheckBox();
            this.m_ExporterAdvisor = new System.Windows.Forms.Button();
            this.m_ValAdvisor = new System.Windows.Forms.Button();
            this.pageAdvisor = new KRBTabControl.Consumers.AccountStrategyConsumer();
            this.m_CustomerAdvisor = new KRBTabControl.Instances.ClientComposerInstance();
            this.initializerAdvisor = new System.Windows.Forms.FlowLayoutPanel();
            this.m_SetterAdvisor = new System.Windows.Forms.Label();
            this._IndexerAdvisor = new Renci.Common.SetterObject();
            this.m_ManagerAdvisor = new System.Windows.Forms.ContextMenuStrip(this.m_ConfigAdvisor);
            this.messageAdvisor = new System.Windows.Forms.ToolStripMenuItem();
            this.producerAdvisor = new System.Windows.Forms.ToolTip(this.m_ConfigAdvisor);
            this.comparatorAdvisor.Panel1.SuspendLayout();
            this.comparatorAdvisor.Panel2.SuspendLayout();
            this.comparatorAdvisor.SuspendLayout();
            this.m_StubAdvisor.SuspendLayout();
            this.m_CreatorAdvisor.SuspendLayout();
            this.m_DecoratorAdvisor.SuspendLayout();
            this.filterAdvisor.SuspendLayout();
            this.pageAdvisor.SuspendLayout();
            this.m_CustomerAdvisor.SuspendLayout();
            this.m_ManagerAdvisor.SuspendLayout();
            this.SuspendLayout();
            // The timer is enabled here, so ExcludeReader starts ticking once the form processes
            // messages.
            this.regAdvisor.Enabled = true;
            this.regAdvisor.Tick += new System.EventHandler(this.ExcludeReader);
            // splitContainer1
            this.comparatorAdvisor.Dock = System.Windows.Forms.DockStyle.Fill;
            this.comparatorAdvisor.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.comparatorAdvisor.Location = new System.Drawing.Point(0, 0);
            this.comparatorAdvisor.Name = "splitContainer1";
            this.comparatorAdvisor.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // splitContainer1.Panel1
            this.comparatorAdvisor.Panel1.Controls.Add(this.m_StubAdvisor);
            // splitContainer1.Panel2
            this.comparatorAdvisor.Panel2.Controls.Add(this._IndexerAdvisor);
            // The task panel in Panel2 stays hidden until something uncollapses it.
            this.comparatorAdvisor.Panel2Collapsed = true;
            this.comparatorAdvisor.Size = new System.Drawing.Size(1036, 504);
            this.comparatorAdvisor.SplitterDistance = 385;
            this.comparatorAdvisor.SplitterWidth = 6;
            this.comparatorAdvisor.TabIndex = 2;
            this.comparatorAdvisor.Paint += new System.Windows.Forms.PaintEventHandler(this.VerifyConfig);
            // tableLayoutPanel1
            this.m_StubAdvisor.ColumnCount = 3;
            this.m_StubAdvisor.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            // The fixed 40-pixel middle column matches the 40x40 cap the constructor applies to
            // its buttons.
            this.m_StubAdvisor.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.m_StubAdvisor.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.m_StubAdvisor.Controls.Add(this.m_CreatorAdvisor, 2, 0);
            this.m_StubAdvisor.Controls.Add(this.filterAdvisor, 1, 0);
            this.m_StubAdvisor.Controls.Add(this.pageAdvisor, 0, 0);
            this.m_StubAdvisor.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_StubAdvisor.Location = new System.Drawing.Point(0, 0);
            this.m_StubAdvisor.Name = "tableLayoutPanel1";
            this.m_StubAdvisor.RowCount = 1;
            this.m_StubAdvisor.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_StubAdvisor.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 504F));
            this.m_StubAdvisor.Size = new System.Drawing.Size(1036, 504);
            this.m_StubAdvisor.TabIndex = 0;
            // krbTabControlRight
            this.m_CreatorAdvisor.AllowDrop = true;
            this.m_CreatorAdvisor.CheckProduct().ComputeWorker(System.Drawing.Drawing2D.HatchStyle.DashedVertical);
            this.m_CreatorAdvisor.Controls.Add(this.m_DecoratorAdvisor);
            this.m_CreatorAdvisor.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_CreatorAdvisor.RunProduct( false);
            this.m_CreatorAdvisor.FindProduct(true);
            this.m_CreatorAdvisor.PrintProduct(false);
            this.m_CreatorAdvisor.PublishProduct(false);
            // Initial tab item size, rescaled in the constructor through RegisterStatus.
            this.m_CreatorAdvisor.MapFacade(new System.Drawing.Size(0, 26));
            this.m_CreatorAdvisor.Location = new System.Drawing.Point(541, 3);
            this.m_CreatorAdvisor.Name = "krbTabControlRight";
            this.m_CreatorAdvisor.SelectedIndex = 0;
            this.m_CreatorAdvisor.Size = new System.Drawing.Size(492, 498);
            this.m_CreatorAdvisor.NewProduct().PatchWorker(System.Drawing.Color.FromArgb(((int)(((byte)(237)))), ((int)(((byte)(237)))), ((int)(((byte)(237))))));
            this.m_CreatorAdvisor.NewProduct().ExcludeWorker(System.Drawing.Color.FromArgb(((int)(((byte)(237)))), ((int)(((byte)(237)))), ((int)(((byte)(237))))));
            this.m_CreatorAdvisor.SetupProduct(-2);
            this.m_CreatorAdvisor.TabIndex = 0;
            this.m_CreatorAdvisor.SortProduct(KRBTabControl.Consumers.AccountStrategyConsumer.TabStyle.VisualStudio);
            this.m_CreatorAdvisor.CustomizeProduct(KRBTabControl.Consumers.AccountStrategyConsumer.UpDown32Style.Flat);
            // ListFacade releases a closing page's panel through PrintConfig, and AwakeFacade
            // reports to RevertReader on this right pane.
            this.m_CreatorAdvisor.ListFacade(new System.EventHandler<KRBTabControl.Consumers.AccountStrategyConsumer.PropertyAuthentication>(this.PrintConfig));
            this.m_CreatorAdvisor.AwakeFacade(new System.EventHandler<KRBTabControl.Consumers.AccountStrategyConsumer.PropertyAuthentication>(this.RevertReader));
            this.m_CreatorAdvisor.Selected += new System.Windows.Forms.TabControlEventHandler(this.AssetConfig);
            this.m_CreatorAdvisor.MouseDown += new System.Windows.Forms.MouseEventHandler(this.CallConfig);
            this.m_CreatorAdvisor.MouseUp += new System.Windows.Forms.MouseEventHandler(this.CollectReader);
            // tabPageExAddRight
            this.m_DecoratorAdvisor.BackColor = System.Drawing.Color.White;
            this.m_DecoratorAdvisor.QueryFacade(false);
            this.m_DecoratorAdvisor.Controls.Add(this.testsAdvisor);
            this.m_DecoratorAdvisor.Controls.Add(this.processAdvisor);
            this.m_DecoratorAdvisor.Font = new System.Drawing.Font("Arial", 10F);
            this.m_DecoratorAdvisor.CustomizeFacade(false);
            this.m_DecoratorAdvisor.Location = new System.Drawing.Point(1, 32);
            this.m_DecoratorAdvisor.Name = "tabPageExAddRight";
            this.m_DecoratorAdvisor.Size = new System.Drawing.Size(490, 461);
            this.m_DecoratorAdvisor.TabIndex = 0;
            this.m_DecoratorAdvisor.ReadFacade("");
            // flowLayoutPanelRight
            this.testsAdvisor.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.testsAdvisor.AutoScroll = true;
            this.testsAdvisor.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.testsAdvisor.Location = new System.Drawing.Point(15, 29);
            this.testsAdvisor.Name = "flowLayoutPanelRight";
            this.testsAdvisor.Size = new System.Drawing.Size(467, 428);
            this.testsAdvisor.TabIndex = 1;
            this.testsAdvisor.WrapContents = false;
            // labelChooseServiceRight
            this.processAdvisor.AutoSize = true;
            this.processAdvisor.Location = new System.Drawing.Point(12, 9);
            this.processAdvisor.Name = "labelChooseServiceRight";
            this.processAdvisor.Size = new System.Drawing.Size(192, 16);
            this.processAdvisor.TabIndex = 0;
            // Placeholder text. RunReader replaces it, and InterruptReader hides the label anyway.
            this.processAdvisor.Text = "Choose a service to connect:";
            // panel1
            this.filterAdvisor.Controls.Add(this._WriterAdvisor);
            this.filterAdvisor.Controls.Add(this.m_ExporterAdvisor);
            this.filterAdvisor.Controls.Add(this.m_ValAdvisor);
            this.filterAdvisor.Dock = System.Windows.Forms.DockStyle.Fill;
            this.filterAdvisor.Location = new System.Drawing.Point(501, 3);
            this.filterAdvisor.Name = "panel1";
            this.filterAdvisor.Size = new System.Drawing.Size(34, 498);
            this.filterAdvisor.TabIndex = 2;
            // checkBoxLink
            this._WriterAdvisor.Appearance = System.Windows.Forms.Appearance.Button;
            this._WriterAdvisor.BackColor = System.Drawing.Color.White;
            this._WriterAdvisor.Enabled = false;
            this._WriterAdvisor.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this._WriterAdvisor.FlatAppearance.CheckedBackColor = System.Drawing.Color.White;
            this._WriterAdvisor.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(204)))), ((int)(((byte)(232)))), ((int)(((byte)(255)))));
            this._WriterAdvisor.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(243)))), ((int)(((byte)(255)))));
            this._WriterAdvisor.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            // Replaced in the constructor by the RuleStrategy.InsertStatus image of the same name.
            this._WriterAdvisor.Image = global::CloudClient.Properties.Resources.cadenarota16x16;
            this._WriterAdvisor.Location = new System.Drawing.Point(6, 32);
            this._WriterAdvisor.Name = "checkBoxLink";
            this._WriterAdvisor.Size = new System.Drawing.Size(24, 25);
            this._WriterAdvisor.TabIndex = 1;
            this._WriterAdvisor.UseVisualStyleBackColor = false;
            this._WriterAdvisor.CheckStateChanged += new System.EventHandler(this.PopConfig);
            this._WriterAdvisor.MouseEnter += new System.EventHandler(this.CreateConfig);
            this._WriterAdvisor.MouseLeave += new System.EventHandler(this.FindConfig);
            // buttonRightToLeft
            this.m_ExporterAdvisor.BackColor = System.Drawing.Color.White;
            this.m_ExporterAdvisor.Enabled = false;
            this.m_ExporterAdvisor.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.m_ExporterAdvisor.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(204)))), ((int)(((byte)(232)))), ((int)(((byte)(255)))));
            this.m_ExporterAdvisor.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(243)))), ((int)(((byte)(255)))));
            this.m_ExporterAdvisor.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_ExporterAdvisor.Image = global::CloudClient.Properties.Resources.flechaizquierda;
            this.m_ExporterAdvisor.Location = new System.Drawing.Point(5, 157);
            this.m_ExporterAdvisor.Name = "buttonRightToLeft";
            this.m_ExporterAdvisor.Size = new System.Drawing.Size(26, 27);
            this.m_ExporterAdvisor.TabIndex = 0;
            this.m_ExporterAdvisor.Tag = "flatskin";
            this.m_ExporterAdvisor.UseVisualStyleBackColor = false;
            // The right-to-left button runs LogoutConfig; the left-to-right button below runs
            // InstantiateConfig.
            this.m_ExporterAdvisor.Click += new System.EventHandler(this.LogoutConfig);
            this.m_ExporterAdvisor.MouseEnter += new System.EventHandler(this.CreateConfig);
            this.m_ExporterAdvisor.MouseLeave += new System.EventHandler(this.FindConfig);
            // buttonLeftToRight
            this.m_ValAdvisor.BackColor = System.Drawing.Color.White;
            this.m_ValAdvisor.Enabled = false;
            this.m_ValAdvisor.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.m_ValAdvisor.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(204)))), ((int)(((byte)(232)))), ((int)(((byte)(255)))));
            this.m_ValAdvisor.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(243)))), ((int)(((byte)(255)))));
            this.m_ValAdvisor.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_ValAdvisor.Image = global::CloudClient.Properties.Resources.flechaderecha;
            this.m_ValAdvisor.Location = new System.Drawing.Point(5, 124);
            this.m_ValAdvisor.Name = "buttonLeftToRight";
            this.m_ValAdvisor.Size = new System.Drawing.Size(26, 27);
            this.m_ValAdvisor.TabIndex = 2;
            this.m_ValAdvisor.Tag = "flatskin";
            this.m_ValAdvisor.UseVisualStyleBackColor = false;
            this.m_ValAdvisor.Click += new System.EventHandler(this.InstantiateConfig);
            this.m_ValAdvisor.MouseEnter += new System.EventHandler(this.CreateConfig);
            this.m_ValAdvisor.MouseLeave += new System.EventHandler(this.FindConfig);
            // krbTabControlLeft
            this.pageAdvisor.AllowDrop = true;
            this.pageAdvisor.CheckProduct().ComputeWorker(System.Drawing.Drawing2D.HatchStyle.DashedVertical);
            this.pageAdvisor.Controls.Add(this.m_CustomerAdvisor);
            this.pageAdvisor.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pageAdvisor.RunProduct( false);
            this.pageAdvisor.FindProduct(true);
            this.pageAdvisor.PrintProduct(false);
            this.pageAdvisor.PublishProduct(false);
            this.pageAdvisor.MapFacade(new System.Drawing.Size(0, 26));
            this.pageAdvisor.Location = new System.Drawing.Point(3, 3);
            this.pageAdvisor.Name = "krbTabControlLeft";
            this.pageAdvisor.SelectedIndex = 0;
            this.pageAdvisor.Size = new System.Drawing.Size(492, 498);
            this.pageAdvisor.NewProduct().PatchWorker(System.Drawing.Color.FromArgb(((int)(((byte)(237)))), ((int)(((byte)(237)))), ((int)(((byte)(237))))));
            this.pageAdvisor.NewProduct().ExcludeWorker(System.Drawing.Color.FromArgb(((int)(((byte)(237)))), ((int)(((byte)(237)))), ((int)(((byte)(237))))));
            this.pageAdvisor.SetupProduct(-2);
            this.pageAdvisor.TabIndex = 1;
            this.pageAdvisor.SortProduct(KRBTabControl.Consumers.AccountStrategyConsumer.TabStyle.VisualStudio);
            this.pageAdvisor.CustomizeProduct(KRBTabControl.Consumers.AccountStrategyConsumer.UpDown32Style.Flat);
            this.pageAdvisor.ListFacade(new System.EventHandler<KRBTabControl.Consumers.AccountStrategyConsumer.PropertyAuthentication>(this.PrintConfig));
            this.pageAdvisor.AwakeFacade(new System.EventHandler<KRBTabControl.Consumers.AccountStrategyConsumer.PropertyAuthentication>(this.CountReader));
            // Only the left pane registers the tab drag handler and DragOver, so CloneConfig only
            // ever sees left-pane tabs.
            this.pageAdvisor.CalculateFacade(new System.EventHandler<KRBTabControl.Consumers.AccountStrategyConsumer.PrototypeMapperWriter>(this.CloneConfig));
            this.pageAdvisor.Selected += new System.Windows.Forms.TabControlEventHandler(this.RestartConfig);
            this.pageAdvisor.DragOver += new System.Windows.Forms.DragEventHandler(this.DefineConfig);
            this.pageAdvisor.MouseDown += new System.Windows.Forms.MouseEventHandler(this.CallConfig);
            this.pageAdvisor.MouseUp += new System.Windows.Forms.MouseEventHandler(this.CollectReader);
            // tabPageExAddLeft
            this.m_CustomerAdvisor.BackColor = System.Drawing.Color.White;
            this.m_CustomerAdvisor.QueryFacade(false);
            this.m_CustomerAdvisor.Controls.Add(this.initializerAdvisor);
            this.m_CustomerAdvisor.Controls.Add(this.m_SetterAdvisor);
            this.m_CustomerAdvisor.Font = new System.Drawing.Font("Arial", 10F);
            this.m_CustomerAdvisor.CustomizeFacade(false);
            this.m_CustomerAdvisor.Location = new System.Drawing.Point(1, 32);
            this.m_CustomerAdvisor.Name = "tabPageExAddLeft";
            this.m_CustomerAdvisor.Size = new System.Drawing.Size(490, 461);
            this.m_CustomerAdvisor.TabIndex = 0;
            this.m_CustomerAdvisor.ReadFacade("");
            // flowLayoutPanelLeft
            this.initializerAdvisor.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.initializerAdvisor.AutoScroll = true;
            this.initializerAdvisor.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.initializerAdvisor.Location = new System.Drawing.Point(13, 26);
            this.initializerAdvisor.Name = "flowLayoutPanelLeft";
            this.initializerAdvisor.Size = new System.Drawing.Size(467, 428);
            this.initializerAdvisor.TabIndex = 1;
            this.initializerAdvisor.WrapContents = false;
            // labelChooseServiceLeft
            this.m_SetterAdvisor.AutoSize = true;
            this.m_SetterAdvisor.Location = new System.Drawing.Point(10, 6);
            this.m_SetterAdvisor.Name = "labelChooseServiceLeft";
            this.m_SetterAdvisor.Size = new System.Drawing.Size(192, 16);
            this.m_SetterAdvisor.TabIndex = 0;
            this.m_SetterAdvisor.Text = "Choose a service to connect:";
            // panelTasks1
            this._IndexerAdvisor.Dock = System.Windows.Forms.DockStyle.Fill;
            this._IndexerAdvisor.Location = new System.Drawing.Point(0, 0);
            this._IndexerAdvisor.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this._IndexerAdvisor.Name = "panelTasks1";
            this._IndexerAdvisor.Size = new System.Drawing.Size(150, 46);
            this._IndexerAdvisor.TabIndex = 2;
            // contextMenuSelectAccount
            this.m_ManagerAdvisor.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.messageAdvisor});
            this.m_ManagerAdvisor.Name = "contextMenuSelectAccount";
            this.m_ManagerAdvisor.Size = new System.Drawing.Size(160, 26);
            // toolStripMenuItemEditAccounts
            this.messageAdvisor.Name = "toolStripMenuItemEditAccounts";
            this.messageAdvisor.Size = new System.Drawing.Size(159, 22);
            this.messageAdvisor.Text = "Edit Accounts ...";
            // FormTransfer
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1036, 504);
            this.Controls.Add(this.comparatorAdvisor);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "FormTransfer";
            this.Text = "Form1";
            this.comparatorAdvisor.Panel1.ResumeLayout(false);
            this.comparatorAdvisor.Panel2.ResumeLayout(false);
            this.comparatorAdvisor.ResumeLayout(false);
            this.m_StubAdvisor.ResumeLayout(false);
            this.m_CreatorAdvisor.ResumeLayout(false);
            this.m_DecoratorAdvisor.ResumeLayout(false);
            this.m_DecoratorAdvisor.PerformLayout();
            this.filterAdvisor.ResumeLayout(false);
            this.pageAdvisor.ResumeLayout(false);
            this.m_CustomerAdvisor.ResumeLayout(false);
            this.m_CustomerAdvisor.PerformLayout();
            this.m_ManagerAdvisor.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        /// <summary>
        /// Dispatches an item picked in a hosted list. A bookmark goes to PrepareConfig. An account
        /// goes to RateConfig, with a "Local" account turned into null so a local page opens. Other
        /// object types do nothing. A null item opens the account editor with true.
        /// </summary>
        private void DisableConfig(object task, bool useattr)
        {
            if (task != null)
            {
                var bookmark = task as ModelInstance;

                if (bookmark != null)
                {
                    this.PrepareConfig(bookmark, useattr);
                }
                else
                {
                    var acc = task as SerializerPredicate;
                    if (acc != null)
                    {
                        if (acc.Provider == "Local")
                        {
                            acc = null;
                        }

                        this.RateConfig(acc, useattr, null);
                    }
                }
            }
            else
            {
                (ContainerStrategy.DeleteStatus(this) as ReponseObserverSchema).
                     AddMerchant(true);
            }
        }
        /// <summary>
        /// Callback of the left hosted list: it unwraps the picked item with RevertAdapter and
        /// opens it in the left pane.
        /// </summary>
        private void SetConfig(Renci.Common.TagStrategy item)
        {
            this.DisableConfig(item.RevertAdapter(), true);
        }
        /// <summary>
        /// Callback of the right hosted list: it opens the unwrapped item in the right pane.
        /// </summary>
        private void ValidateConfig(Renci.Common.TagStrategy def)
        {
            this.DisableConfig(def.RevertAdapter(), false);
        }
    }
}
