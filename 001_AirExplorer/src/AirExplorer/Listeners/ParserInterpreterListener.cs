/*
 * Builds and drives a BreadcrumbBar that shows a path of AccountTokenList items under a root named
 * after the provider. Two buttons sit before the path and two after it, one named ButtonRefresh
 * and one named ButtonFavorites. Clicks on the buttons and changes of path are passed on to the
 * four delegate fields. Callers attach and detach handlers on those fields through paired methods
 * that use compare-exchange loops. PopGetter keeps the ButtonFavorites icon and tooltip in line
 * with whether the current provider, account and path are stored, and CalcGetter rebuilds every
 * icon after a theme change.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Collections.Generic;
using System.Windows;
using Odyssey.Controls;
using AirExplorer.Filter;
using CloudClient.Properties;
using Renci.Commands;
using Renci.Common;
using Renci.Windows;
using AirExplorer.Services;
using Renci.Instances;
using Renci.Consumers;
using Renci.Writers;
using AirExplorer.Lists;
using AirExplorer.Classes;
using AirExplorer.Expressions;

namespace AirExplorer.Listeners
{
    /// <summary>
    /// Callers place the bar returned by FindGetter in their layout and subscribe to the delegate
    /// fields through the Combine/Remove method pairs.
    /// </summary>
    class ParserInterpreterListener
    {
        /// <summary>
        /// Returns the bar itself; CalcGetter also calls it to skip theming when the bar is null.
        /// </summary>
        public BreadcrumbBar FindGetter()
        {
            return _UtilsTokenizer;
        }

        public string Path
        {
            get
            {
                return _UtilsTokenizer.Path;
            }

            set
            {
                // InsertGetter is detached so that PathChanged raised by the assignments below
                // does not reach it or its subscribers; it is attached again at the end of the
                // setter.
                _UtilsTokenizer.PathChanged -= InsertGetter;

                _UtilsTokenizer.Path = value;

                // When the display path does not match the path just set, the root's children are
                // replaced with the entries of the provider's ResolveMap, and the path is assigned
                // again against the new children.
                if (_UtilsTokenizer.GetDisplayPath() != _UtilsTokenizer.Path)
                {
                    _UtilsTokenizer.RootItem.Items.Clear();
                    // ResolveMap() is called again for the bound check and for each index, up to
                    // three calls per pass; the Contains check keeps an entry from being added
                    // twice.
                    for (int i = 0; i < baseTokenizer.Provider.ResolveMap().Count; i++)
                    {
                        if (!_UtilsTokenizer.RootItem.Items.Contains(baseTokenizer.Provider.ResolveMap()[i]))
                        {
                            _UtilsTokenizer.RootItem.Items.Add(baseTokenizer.Provider.ResolveMap()[i]);

                        }
                    }
                    _UtilsTokenizer.Path = value;
                }

                // Updates the ButtonFavorites icon for the new path, since InsertGetter was
                // detached and cannot do it here.
                PopGetter();

                _UtilsTokenizer.PathChanged += InsertGetter;
            }
        }


        /// <summary>
        /// Reports whether _ObserverTokenizer, the button whose click raises m_ValueTokenizer, is
        /// enabled.
        /// </summary>
        public bool SetGetter()
        {
            return _ObserverTokenizer.IsEnabled;
        }

    
        /// <summary>
        /// Enables or disables _ObserverTokenizer and sets its image to full opacity or 0.3 to
        /// match; the constructor passes false, so the button starts disabled.
        /// </summary>
        public void ValidateGetter(bool isspec)
        {
            _ObserverTokenizer.IsEnabled = isspec;
            m_DispatcherTokenizer.Opacity = isspec ? 1f : 0.3f;

        }


        /// <summary>
        /// Reports whether _ModelTokenizer, the button whose click raises classTokenizer, is
        /// enabled.
        /// </summary>
        public bool VisitGetter()
        {
            return _ModelTokenizer.IsEnabled;
        }


        /// <summary>
        /// Same as ValidateGetter, but for _ModelTokenizer and its image errorTokenizer.
        /// </summary>
        public void AwakeGetter(bool inforeguired)
        {
            _ModelTokenizer.IsEnabled = inforeguired;
            errorTokenizer.Opacity = inforeguired ? 1f : 0.3f;
        }


        /// <summary>
        /// Adds spec to m_InterpreterTokenizer without a lock: it reads the field, builds the
        /// combined delegate, and stores it only if the field still holds what was read; otherwise
        /// it retries with the newly seen value.
        /// </summary>
        public void StopGetter(WrapperTokenizer spec)
        {
            WrapperTokenizer wrapperTokenizer = m_InterpreterTokenizer;
            WrapperTokenizer wrapperTokenizer2;
            do
            {
                wrapperTokenizer2 = wrapperTokenizer;
                // Delegates are immutable, so Combine returns a new list and a concurrent reader
                // keeps the old one intact; combining with a null field yields spec itself.
                WrapperTokenizer value = (WrapperTokenizer)Delegate.Combine(wrapperTokenizer2, spec);
                wrapperTokenizer = System.Threading.Interlocked.CompareExchange(ref m_InterpreterTokenizer, value, wrapperTokenizer2);
            }
            while (wrapperTokenizer != wrapperTokenizer2);
        }

   
        /// <summary>
        /// Removes task from m_InterpreterTokenizer with the same retry loop; removing a handler
        /// that is not present leaves the list as it was, and removing the last one leaves null.
        /// </summary>
        public void StartGetter(WrapperTokenizer task)
        {
            WrapperTokenizer wrapperTokenizer = m_InterpreterTokenizer;
            WrapperTokenizer wrapperTokenizer2;
            do
            {
                wrapperTokenizer2 = wrapperTokenizer;
                WrapperTokenizer value = (WrapperTokenizer)Delegate.Remove(wrapperTokenizer2, task);
                wrapperTokenizer = System.Threading.Interlocked.CompareExchange(ref m_InterpreterTokenizer, value, wrapperTokenizer2);
            }
            while (wrapperTokenizer != wrapperTokenizer2);
        }



        /// <summary>
        /// Adds a handler to _CandidateTokenizer, raised by DefineGetter when ButtonRefresh is
        /// clicked.
        /// </summary>
        public void PostGetter(BridgeObserverWriter def)
        {
            BridgeObserverWriter bridgeObserverWriter = _CandidateTokenizer;
            BridgeObserverWriter bridgeObserverWriter2;
            do
            {
                bridgeObserverWriter2 = bridgeObserverWriter;
                BridgeObserverWriter value = (BridgeObserverWriter)Delegate.Combine(bridgeObserverWriter2, def);
                bridgeObserverWriter = System.Threading.Interlocked.CompareExchange(ref _CandidateTokenizer, value, bridgeObserverWriter2);
            }
            while (bridgeObserverWriter != bridgeObserverWriter2);
        }

   
        /// <summary>
        /// Removes a handler from _CandidateTokenizer with the same compare-exchange retry.
        /// </summary>
        public void ResetGetter(BridgeObserverWriter init)
        {
            BridgeObserverWriter bridgeObserverWriter = _CandidateTokenizer;
            BridgeObserverWriter bridgeObserverWriter2;
            do
            {
                bridgeObserverWriter2 = bridgeObserverWriter;
                BridgeObserverWriter value = (BridgeObserverWriter)Delegate.Remove(bridgeObserverWriter2, init);
                bridgeObserverWriter = System.Threading.Interlocked.CompareExchange(ref _CandidateTokenizer, value, bridgeObserverWriter2);
            }
            while (bridgeObserverWriter != bridgeObserverWriter2);
        }


        /// <summary>
        /// Adds a handler to classTokenizer, raised by CreateGetter when _ModelTokenizer is
        /// clicked.
        /// </summary>
        public void EnableGetter(BridgeObserverWriter first)
        {
            BridgeObserverWriter bridgeObserverWriter = classTokenizer;
            BridgeObserverWriter bridgeObserverWriter2;
            do
            {
                bridgeObserverWriter2 = bridgeObserverWriter;
                BridgeObserverWriter value = (BridgeObserverWriter)Delegate.Combine(bridgeObserverWriter2, first);
                bridgeObserverWriter = System.Threading.Interlocked.CompareExchange<BridgeObserverWriter>(ref classTokenizer, value, bridgeObserverWriter2);
            }
            while (bridgeObserverWriter != bridgeObserverWriter2);
        }

     
        /// <summary>
        /// Removes a handler from classTokenizer with the same retry loop.
        /// </summary>
        public void OrderGetter(BridgeObserverWriter task)
        {
            BridgeObserverWriter bridgeObserverWriter = classTokenizer;
            BridgeObserverWriter bridgeObserverWriter2;
            do
            {
                bridgeObserverWriter2 = bridgeObserverWriter;
                BridgeObserverWriter value = (BridgeObserverWriter)Delegate.Remove(bridgeObserverWriter2, task);
                bridgeObserverWriter = System.Threading.Interlocked.CompareExchange<BridgeObserverWriter>(ref classTokenizer, value, bridgeObserverWriter2);
            }
            while (bridgeObserverWriter != bridgeObserverWriter2);
        }


        /// <summary>
        /// Adds a handler to m_ValueTokenizer, raised by ReflectGetter when _ObserverTokenizer is
        /// clicked.
        /// </summary>
        public void InvokeGetter(BridgeObserverWriter asset)
        {
            BridgeObserverWriter bridgeObserverWriter = m_ValueTokenizer;
            BridgeObserverWriter bridgeObserverWriter2;
            do
            {
                bridgeObserverWriter2 = bridgeObserverWriter;
                BridgeObserverWriter value = (BridgeObserverWriter)Delegate.Combine(bridgeObserverWriter2, asset);
                bridgeObserverWriter = System.Threading.Interlocked.CompareExchange(ref m_ValueTokenizer, value, bridgeObserverWriter2);
            }
            while (bridgeObserverWriter != bridgeObserverWriter2);
        }

 
        /// <summary>
        /// Removes a handler from m_ValueTokenizer with the same retry loop.
        /// </summary>
        public void ChangeGetter(BridgeObserverWriter first)
        {
            BridgeObserverWriter bridgeObserverWriter = m_ValueTokenizer;
            BridgeObserverWriter bridgeObserverWriter2;
            do
            {
                bridgeObserverWriter2 = bridgeObserverWriter;
                BridgeObserverWriter value = (BridgeObserverWriter)Delegate.Remove(bridgeObserverWriter2, first);
                bridgeObserverWriter = System.Threading.Interlocked.CompareExchange(ref m_ValueTokenizer, value, bridgeObserverWriter2);
            }
            while (bridgeObserverWriter != bridgeObserverWriter2);
        }


        /// <summary>
        /// Sets the bar's path directly, bypassing the Path setter: InsertGetter stays attached,
        /// the root is not rebuilt, and PopGetter runs only if InsertGetter does.
        /// </summary>
        public void NewGetter(string instance)
        {
            _UtilsTokenizer.Path = instance;
        }


        /// <summary>
        /// value[0] becomes the root's Tag, so value must hold at least one item. role is kept in
        /// baseTokenizer, whose Provider and Account feed the root header, item icons and bookmark
        /// lookups.
        /// </summary>
        public ParserInterpreterListener(List<AccountTokenList> value, string second, DefinitionTokenizer role)
        {
            // Fallback image that SelectGetter gives any item that has none.
            annotationTokenizer = new InitializerAttributeService(System.IO.Path.GetTempPath(), null).ImageSrc;

            baseTokenizer = role;

            // Template for AccountTokenList items: a horizontal StackPanel with one TextBlock
            // bound one-time to Name; it is sealed before the bar receives it.
            DataTemplate dataTemplate = new DataTemplate();
            dataTemplate.DataType = typeof(AccountTokenList);

            FrameworkElementFactory frameworkElementFactory = new FrameworkElementFactory(typeof(StackPanel));
            frameworkElementFactory.Name = "myComboFactory";
            frameworkElementFactory.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);

            FrameworkElementFactory frameworkElementFactory2 = new FrameworkElementFactory(typeof(TextBlock));
            Binding binding = new Binding("Name");
            binding.Mode = BindingMode.OneTime;
            frameworkElementFactory2.SetBinding(TextBlock.TextProperty, binding);

            frameworkElementFactory.AppendChild(frameworkElementFactory2);

            dataTemplate.VisualTree = frameworkElementFactory;
            dataTemplate.Seal();

            BreadcrumbItem breadcrumbItem = new BreadcrumbItem();
            _UtilsTokenizer = new BreadcrumbBar();
            _UtilsTokenizer.BorderThickness = new Thickness(0, 0, 0, 0);

            breadcrumbItem.Header = baseTokenizer.Provider.Name;
            breadcrumbItem.Tag = value[0];
            // Root icon at size 16, built the same way SearchGetter builds icons for the other
            // items.
            breadcrumbItem.Image = (ImageSource)FacadeIdentifier.RunIndexer((System.Drawing.Bitmap)RuleStrategy.SearchStatus(baseTokenizer.Provider, 16));

            for (int i = 0; i < value.Count; i++)
            {
                breadcrumbItem.Items.Add(value[i]);
            }

            _UtilsTokenizer.Root = breadcrumbItem;

            _UtilsTokenizer.TraceBinding = new Binding("Name");

            // Handlers are wired before Path is set below, so InsertGetter can already fire during
            // construction. m_InterpreterTokenizer is still null then, and PopGetter returns early
            // because tokenTokenizer does not exist yet.
            _UtilsTokenizer.PopulateItems += SearchGetter;
            _UtilsTokenizer.BreadcrumbItemDropDownOpened += CloneGetter;
            _UtilsTokenizer.PathChanged += InsertGetter;
            _UtilsTokenizer.ApplyProperties += SelectGetter;

            _UtilsTokenizer.BreadcrumbItemTemplate = dataTemplate;
            _UtilsTokenizer.Path = second;

            _UtilsTokenizer.SeparatorString = "/";


            // Image for ButtonRefresh, drawn by PatchStub from path data with a value taken from
            // the DicUtilsInstance chain.
            Image content = new Image();
            content.Source = (ImageSource)FacadeIdentifier.PatchStub(DicUtilsInstance.SearchIndexer().CalcIndexer().ListBatchProxy(), "M17.65,6.35C16.2,4.9 14.21,4 12,4A8,8 0 0,0 4,12A8,8 0 0,0 12,20C15.73,20 18.84,17.45 19.73,14H17.65C16.83,16.33 14.61,18 12,18A6,6 0 0,1 6,12A6,6 0 0,1 12,6C13.66,6 15.14,6.69 16.22,7.78L13,11H20V4L17.65,6.35Z");
            content.Stretch = Stretch.None;

            m_AttributeTokenizer = new Button();
            m_AttributeTokenizer.Content = content;
            m_AttributeTokenizer.Name = "ButtonRefresh";

            m_AttributeTokenizer.Click += DefineGetter;

            _UtilsTokenizer.Buttons.Add(m_AttributeTokenizer);

            m_ExpressionTokenizer = new Image();
            m_ExpressionTokenizer.Stretch = Stretch.None;
            m_ExpressionTokenizer.Source = (ImageSource)FacadeIdentifier.PatchStub(DicUtilsInstance.SearchIndexer().CalcIndexer().ListBatchProxy(), "M12,15.39L8.24,17.66L9.23,13.38L5.91,10.5L10.29,10.13L12,6.09L13.71,10.13L18.09,10.5L14.77,13.38L15.76,17.66M22,9.24L14.81,8.63L12,2L9.19,8.63L2,9.24L7.45,13.97L5.82,21L12,17.27L18.18,21L16.54,13.97L22,9.24Z");

            FacadeIdentifier.RunIndexer(Resources.star_border_16);

            _ListenerTokenizer = new Image();
            _ListenerTokenizer.Stretch = Stretch.None;
            _ListenerTokenizer.Source = (ImageSource)FacadeIdentifier.PatchStub(DicUtilsInstance.SearchIndexer().CalcIndexer().ListBatchProxy(), "M12,17.27L18.18,21L16.54,13.97L22,9.24L14.81,8.62L12,2L9.19,8.62L2,9.24L7.45,13.97L5.82,21L12,17.27Z");

            // ButtonFavorites starts with m_ExpressionTokenizer and the ADDTOBOOKMARKS tooltip;
            // PopGetter swaps both when the path is stored.
            tokenTokenizer = new Button();
            tokenTokenizer.Content = m_ExpressionTokenizer;
            tokenTokenizer.Name = "ButtonFavorites";
            tokenTokenizer.ToolTip = RuleListenerFilter.MoveTest().InterruptTest("ADDTOBOOKMARKS");
            tokenTokenizer.Click += RegisterGetter;

            m_DispatcherTokenizer = new Image();

            // These images read ComputeBatchProxy as a property, while the ButtonRefresh and
            // ButtonFavorites images call ListBatchProxy().
            m_DispatcherTokenizer.Source = (ImageSource)FacadeIdentifier.PatchStub(DicUtilsInstance.SearchIndexer().CalcIndexer().ComputeBatchProxy, "M4,11V13H16L10.5,18.5L11.92,19.92L19.84,12L11.92,4.08L10.5,5.5L16,11H4Z");

            m_DispatcherTokenizer.Stretch = Stretch.None;

            _ObserverTokenizer = new Button();
            _ObserverTokenizer.Content = m_DispatcherTokenizer;
            _ObserverTokenizer.Click += ReflectGetter;

            errorTokenizer = new Image();

            errorTokenizer.Source = (ImageSource)FacadeIdentifier.PatchStub(DicUtilsInstance.SearchIndexer().CalcIndexer().ComputeBatchProxy, "M20,11V13H8L13.5,18.5L12.08,19.92L4.16,12L12.08,4.08L13.5,5.5L8,11H20Z");

            errorTokenizer.Stretch = Stretch.None;

            _ModelTokenizer = new Button();
            _ModelTokenizer.Content = errorTokenizer;
            _ModelTokenizer.Click += CreateGetter;

            // Both buttons before the path start disabled and dimmed until the host enables them.
            ValidateGetter(false);
            AwakeGetter(false);

            _UtilsTokenizer.Buttons.Add(tokenTokenizer);
            // _ModelTokenizer is added before _ObserverTokenizer, which sets their order in
            // ButtonsBefore.
            _UtilsTokenizer.ButtonsBefore.Add(_ModelTokenizer);
            _UtilsTokenizer.ButtonsBefore.Add(_ObserverTokenizer);

            // Now that tokenTokenizer exists, sets the ButtonFavorites state for the initial path.
            PopGetter();




        }


        /// <summary>
        /// Looks up the model for the current provider, account and path through FlushAttr and
        /// shows it in a dialog. OK passes the dialog's CalculateList() to ChangeAttr; any other
        /// result passes the model to ListAttr. After either branch, PopGetter refreshes
        /// ButtonFavorites and the dialog is disposed.
        /// </summary>
        private void RegisterGetter(object param, RoutedEventArgs cust)
        {
            ModelInstance modelMgr = ErrorInstance.ViewAttr().FlushAttr(baseTokenizer.Provider.Name, baseTokenizer.Account.Name, _UtilsTokenizer.Path);

            MockModelConsumer MockModelConsumer = new MockModelConsumer(modelMgr);

            if (MockModelConsumer.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                ErrorInstance.ViewAttr().ChangeAttr(MockModelConsumer.CalculateList());
            }
            else
            {
                ErrorInstance.ViewAttr().ListAttr(modelMgr);
            }

            PopGetter();

            MockModelConsumer.Dispose();
        }


        /// <summary>
        /// Gives items that come without an image the shared fallback image.
        /// </summary>
        private void SelectGetter(object task, ApplyPropertiesEventArgs attr)
        {
            if (attr.Image == null)
            {
                attr.Image = annotationTokenizer;
            }
        }


        /// <summary>
        /// Starts the progress animation, then raises _CandidateTokenizer if any handler is
        /// attached.
        /// </summary>
        private void DefineGetter(object ident, RoutedEventArgs vis)
        {
            UpdateGetter();

            if (_CandidateTokenizer != null)
            {
                _CandidateTokenizer();
            }
        }


        private void CloneGetter(object ident, BreadcrumbItemEventArgs col)
        {
            BreadcrumbItem breadcrumbItem = col.Item;
            // Items carry their AccountTokenList in Tag when set, as the root does, and otherwise
            // in Data.
            AccountTokenList accountTokenList = breadcrumbItem.Tag != null ? (AccountTokenList)breadcrumbItem.Tag : (AccountTokenList)breadcrumbItem.Data;

            // Repopulates the drop-down only when its child count differs from DestroyMap's count;
            // when DestroyMap is null the existing children stay.
            if (accountTokenList.DestroyMap() != null && accountTokenList.DestroyMap().Count != breadcrumbItem.Items.Count)
            {
                breadcrumbItem.Items.Clear();
                SearchGetter(ident, col);
            }
        }


        /// <summary>
        /// Returns early when nothing is selected. Otherwise it raises m_InterpreterTokenizer with
        /// the selected item, null and true, then updates ButtonFavorites.
        /// </summary>
        private void InsertGetter(object res, System.Windows.RoutedPropertyChangedEventArgs<string> vis)
        {
            if (_UtilsTokenizer.SelectedBreadcrumb == null)
            {
                return;
            }

            AccountTokenList accountTokenList = _UtilsTokenizer.SelectedBreadcrumb.Tag != null ? (AccountTokenList)_UtilsTokenizer.SelectedBreadcrumb.Tag : (AccountTokenList)_UtilsTokenizer.SelectedBreadcrumb.Data;

            if (m_InterpreterTokenizer != null)
            {
                m_InterpreterTokenizer(accountTokenList, null, true);
            }

            PopGetter();
        }



        private void SearchGetter(object param, BreadcrumbItemEventArgs cfg)
        {
            BreadcrumbItem breadcrumbItem = cfg.Item;

            // The root is marked handled without change, so it keeps the children set by the
            // constructor or the Path setter.
            if (breadcrumbItem.IsRoot)
            {
                cfg.Handled = true;
                return;
            }

            breadcrumbItem.Image = (ImageSource)FacadeIdentifier.RunIndexer((System.Drawing.Bitmap)RuleStrategy.SearchStatus(baseTokenizer.Provider, 16));

            AccountTokenList accountTokenList = breadcrumbItem.Tag != null ? (AccountTokenList)breadcrumbItem.Tag : (AccountTokenList)breadcrumbItem.Data;

            // When DestroyMap is null, Refresh is tried; if Refresh returns false, the method
            // returns without setting Handled.
            if (accountTokenList.DestroyMap() == null && !accountTokenList.Refresh())
            {
                return;
            }

            try
            {
                // The copy is made before Items.Clear, so if reading DestroyMap throws, the
                // existing children stay. The empty catch swallows any failure, and Handled is set
                // either way.
                List<AccountTokenList> list = new List<AccountTokenList>(accountTokenList.DestroyMap());

                breadcrumbItem.Items.Clear();

                foreach (AccountTokenList item in list)
                {
                    breadcrumbItem.Items.Add(item);
                }
            }
            catch
            {
            }

            cfg.Handled = true;
        }


        /// <summary>
        /// Animates ProgressValue to 100 over 2500 ms, decelerating through the last 80%.
        /// SnapshotAndReplace starts the new animation from the current value of any running one.
        /// </summary>
        public void UpdateGetter()
        {
            System.Windows.Media.Animation.DoubleAnimation doubleAnimation = new System.Windows.Media.Animation.DoubleAnimation(100, new Duration(new TimeSpan(0, 0, 0, 0, 2500)));
            doubleAnimation.DecelerationRatio = 0.8f;
            _UtilsTokenizer.BeginAnimation(BreadcrumbBar.ProgressValueProperty, doubleAnimation, System.Windows.Media.Animation.HandoffBehavior.SnapshotAndReplace);
        }


        /// <summary>
        /// Passing null removes the running animation, so ProgressValue goes back to its base
        /// value.
        /// </summary>
        public void PatchGetter()
        {
            this._UtilsTokenizer.BeginAnimation(BreadcrumbBar.ProgressValueProperty, null);
        }


        private void PopGetter()
        {
            // Guards the calls made before the constructor has created ButtonFavorites.
            if (tokenTokenizer == null)
            {
                return;
            }

            bool flag;
            // MapAttr reports whether the current provider, account and path are stored. The
            // Content checks skip reassignment when the right image is already shown, so the
            // tooltip is only set on a change.
            if ((flag = ErrorInstance.ViewAttr().MapAttr(baseTokenizer.Provider.Name, baseTokenizer.Account.Name, _UtilsTokenizer.Path)) && tokenTokenizer.Content != _ListenerTokenizer)
            {
                tokenTokenizer.Content = _ListenerTokenizer;
                this.tokenTokenizer.ToolTip = RuleListenerFilter.MoveTest().InterruptTest("EDITBOOKMARK");
            }
            else if (!flag && tokenTokenizer.Content != m_ExpressionTokenizer)
            {
                tokenTokenizer.Content = m_ExpressionTokenizer;
                this.tokenTokenizer.ToolTip = RuleListenerFilter.MoveTest().InterruptTest("ADDTOBOOKMARKS");
            }
        }


        /// <summary>
        /// Applies the five brushes to the bar, then creates each icon again so PatchStub runs
        /// again with the current DicUtilsInstance values.
        /// </summary>
        public void CalcGetter(Brush first, Brush connection, Brush filter, Brush task2, Brush key3)
        {
            if (FindGetter() == null)
            {
                return;
            }

            FindGetter().ApplyTheme(first, connection, filter, task2, key3);

            m_ExpressionTokenizer = new Image();
            m_ExpressionTokenizer.Stretch = Stretch.None;
            m_ExpressionTokenizer.Source = (ImageSource)FacadeIdentifier.PatchStub(DicUtilsInstance.SearchIndexer().CalcIndexer().ListBatchProxy(), "M12,15.39L8.24,17.66L9.23,13.38L5.91,10.5L10.29,10.13L12,6.09L13.71,10.13L18.09,10.5L14.77,13.38L15.76,17.66M22,9.24L14.81,8.63L12,2L9.19,8.63L2,9.24L7.45,13.97L5.82,21L12,17.27L18.18,21L16.54,13.97L22,9.24Z");
            FacadeIdentifier.RunIndexer(Resources.star_border_16);
            _ListenerTokenizer = new Image();
            _ListenerTokenizer.Stretch = Stretch.None;
            _ListenerTokenizer.Source = (ImageSource)FacadeIdentifier.PatchStub(DicUtilsInstance.SearchIndexer().CalcIndexer().ListBatchProxy(), "M12,17.27L18.18,21L16.54,13.97L22,9.24L14.81,8.62L12,2L9.19,8.62L2,9.24L7.45,13.97L5.82,21L12,17.27Z");

            // The new star images differ from ButtonFavorites' current Content, so PopGetter
            // always assigns one of them here.
            PopGetter();

            Image content = new Image();
            content.Source = (ImageSource)FacadeIdentifier.PatchStub(DicUtilsInstance.SearchIndexer().CalcIndexer().ListBatchProxy(), "M17.65,6.35C16.2,4.9 14.21,4 12,4A8,8 0 0,0 4,12A8,8 0 0,0 12,20C15.73,20 18.84,17.45 19.73,14H17.65C16.83,16.33 14.61,18 12,18A6,6 0 0,1 6,12A6,6 0 0,1 12,6C13.66,6 15.14,6.69 16.22,7.78L13,11H20V4L17.65,6.35Z");
            content.Stretch = Stretch.None;
            m_AttributeTokenizer.Content = content;

            m_DispatcherTokenizer = new Image();
            m_DispatcherTokenizer.Source = (ImageSource)FacadeIdentifier.PatchStub(DicUtilsInstance.SearchIndexer().CalcIndexer().ComputeBatchProxy, "M4,11V13H16L10.5,18.5L11.92,19.92L19.84,12L11.92,4.08L10.5,5.5L16,11H4Z");
            m_DispatcherTokenizer.Stretch = Stretch.None;
            _ObserverTokenizer.Content = m_DispatcherTokenizer;

            // New images start at full opacity, so the dimming is reapplied from each button's
            // enabled state.
            m_DispatcherTokenizer.Opacity = SetGetter() ? 1f : 0.3f;

            errorTokenizer = new Image();
            errorTokenizer.Source = (ImageSource)FacadeIdentifier.PatchStub(DicUtilsInstance.SearchIndexer().CalcIndexer().ComputeBatchProxy, "M20,11V13H8L13.5,18.5L12.08,19.92L4.16,12L12.08,4.08L13.5,5.5L8,11H20Z");
            errorTokenizer.Stretch = Stretch.None;
            _ModelTokenizer.Content = errorTokenizer;

            errorTokenizer.Opacity = VisitGetter() ? 1f : 0.3f;
        }


        /// <summary>
        /// Raised by a click on _ObserverTokenizer; does nothing when no handler is attached.
        /// </summary>
        private void ReflectGetter(object setup, RoutedEventArgs reg)
        {
            if (m_ValueTokenizer != null)
            {
                m_ValueTokenizer();
            }
        }


        /// <summary>
        /// Raised by a click on _ModelTokenizer; does nothing when no handler is attached.
        /// </summary>
        private void CreateGetter(object value, RoutedEventArgs cfg)
        {
            if (classTokenizer != null)
            {
                classTokenizer();
            }
        }


        /// <summary>
        /// The bar this class builds; every path, item and button change goes through it.
        /// </summary>
        private BreadcrumbBar _UtilsTokenizer;

        /// <summary>
        /// Button before the path whose click raises m_ValueTokenizer; its enabled state is read by
        /// SetGetter.
        /// </summary>
        private Button _ObserverTokenizer;

        /// <summary>
        /// Button before the path whose click raises classTokenizer; its enabled state is read by
        /// VisitGetter.
        /// </summary>
        private Button _ModelTokenizer;

        /// <summary>
        /// ButtonFavorites; its Content switches between m_ExpressionTokenizer and
        /// _ListenerTokenizer.
        /// </summary>
        private Button tokenTokenizer;

        /// <summary>
        /// ButtonRefresh; CalcGetter replaces only its Content.
        /// </summary>
        private Button m_AttributeTokenizer;

        /// <summary>
        /// ButtonFavorites image while MapAttr is false.
        /// </summary>
        private Image m_ExpressionTokenizer;

        /// <summary>
        /// ButtonFavorites image while MapAttr is true.
        /// </summary>
        private Image _ListenerTokenizer;

        private Image errorTokenizer;

        private Image m_DispatcherTokenizer;

        /// <summary>
        /// Fallback item image set in the constructor.
        /// </summary>
        private ImageSource annotationTokenizer;

        /// <summary>
        /// Supplies the provider and account used for the header, icons, ResolveMap and bookmark
        /// calls.
        /// </summary>
        private DefinitionTokenizer baseTokenizer;

        /// <summary>
        /// Called with the selected item, null and true on each path change.
        /// </summary>
        private WrapperTokenizer m_InterpreterTokenizer;

        /// <summary>
        /// Raised after ButtonRefresh starts the progress animation.
        /// </summary>
        private BridgeObserverWriter _CandidateTokenizer;

        private BridgeObserverWriter classTokenizer;

        private BridgeObserverWriter m_ValueTokenizer;
    }
}
