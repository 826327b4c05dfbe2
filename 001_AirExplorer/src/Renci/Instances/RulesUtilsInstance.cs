/*
 * Wraps a breadcrumb bar in a navigation strip with refresh, bookmark and two enabled-or-dimmed
 * side buttons, and exposes the bar's path and button states to callers. The constructor builds
 * the root breadcrumb from the first entry of the supplied schema's SetTests() list and wires the
 * bar's populate, drop-down, path-change and path-conversion events. Path changes are forwarded to
 * subscribers of productCollection with the selected item, while button clicks call the three
 * BridgeObserverWriter delegate fields. The Initializer pairs add and remove those subscribers,
 * and ComputeTests re-themes the bar and rebuilds every icon.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Odyssey.Controls;
using Renci.Instances;

using CloudClient.Properties;
using Renci.Common;
using Renci.Consumers;
using Renci.Schemes;
using Renci.Writers;
using AirExplorer.Expressions;
using AirExplorer.Services;
using AirExplorer.Filter;
using AirExplorer.Listeners;
#endregion

namespace Renci.Instances
{
    internal class RulesUtilsInstance
    {
      	private BreadcrumbBar poolCollection;
		
		/// <summary>
		/// Hands out the live bar so a host can place it in its layout; ComputeTests also reaches
		/// the bar through this method.
		/// </summary>
		public Odyssey.Controls.BreadcrumbBar RunTests()
		{
			return poolCollection;
		}
		
		/// <summary>
		/// The setter detaches MoveTests while it works and attaches it again at the end, so the
		/// constructor's subscription stays a single one.
		/// </summary>
		public string Path
		{
			get
			{
				return poolCollection.Path;
			}
			set
			{
				poolCollection.PathChanged-=new RoutedPropertyChangedEventHandler<string>(MoveTests);
				poolCollection.Path = value;
				string path = poolCollection.Path as string;
				string path2 = poolCollection.GetDisplayPath() as string;
				try
				{
					// Strips everything up to and including the first backslash so the path can be
					// compared with the display path, e.g. "R\\a\\b" gives IndexOf 1 and
					// Remove(0,2) yields "a\\b"; with no backslash IndexOf is -1 and nothing is
					// removed, and any exception is swallowed.
					path = path.Remove(0,path.IndexOf('\\')+1);
				}
				catch{}
				// When the two forms disagree, the root's children are rebuilt from the first
				// schema entry and the path is assigned again so the bar can resolve it against
				// the fresh items.
				if(path2 != path)
				{
					int i;
					ProxyObserverSchema ths = _ObserverSchema;
					poolCollection.RootItem.Items.Clear();
					for (i = 0; i < ths.SetTests()[0].ResetTests().Count; i++)
		            {
						BreadcrumbItem item = new BreadcrumbItem();
				        item.Header = ths.SetTests()[0].ResetTests()[i].Name;
				        item.Tag = ths.SetTests()[0].ResetTests()[i];
				        item.Image = ths.SetTests()[0].ResetTests()[i].ImageSrc;
				        poolCollection.RootItem.Items.Add(item);
		            }
					poolCollection.Path = value;
				}
				// Refreshes the bookmark button for the new path before path-change events are
				// observed again.
				InterruptTests();
				poolCollection.PathChanged+=new RoutedPropertyChangedEventHandler<string>(MoveTests);
			}
		}
		
		public bool CollectTests()
		{
			return accountCollection.IsEnabled;
		}
		
		/// <summary>
		/// Enables or disables the button that raises _UtilsSchema, dimming its icon to 0.3 opacity
		/// when disabled.
		/// </summary>
		public void RemoveTests(bool usefirst)
		{
			accountCollection.IsEnabled = usefirst;
			m_TagCollection.Opacity = usefirst ? 1: 0.3;
		}

		public bool CountTests()
		{
			return publisherCollection.IsEnabled;
		}
		
		/// <summary>
		/// Same as RemoveTests, but for the button that raises factorySchema.
		/// </summary>
		public void RevertTests(bool overrideitem)
		{
			publisherCollection.IsEnabled = overrideitem;
			m_FacadeCollection.Opacity = overrideitem ? 1: 0.3;
		}
		
		/// <summary>
		/// Adds a handler to productCollection without locking: the loop combines onto a snapshot
		/// and retries if another thread swapped the field meanwhile, so concurrent adds are not
		/// lost. Combining onto a null field yields just the new handler.
		/// </summary>
		public void ConcatInitializer(Renci.Common.ExporterSchema i)
		{
		    Renci.Common.ExporterSchema m_DFC;
		    Renci.Common.ExporterSchema current = productCollection;
		    do
		    {
		        m_DFC = current;
		        Renci.Common.ExporterSchema m_DFC_2 = (Renci.Common.ExporterSchema)System.Delegate.Combine(m_DFC, i);
		        current = System.Threading.Interlocked.CompareExchange(ref productCollection, m_DFC_2, m_DFC);
		    } while (current != m_DFC);
		}
		
		/// <summary>
		/// Removes a handler with the same retry loop; removing the last handler leaves the field
		/// null, which the invokers check for.
		/// </summary>
		public void PushInitializer(Renci.Common.ExporterSchema init)
		{
		    Renci.Common.ExporterSchema m_DFC;
		    Renci.Common.ExporterSchema current = productCollection;
		    do
		    {
		        m_DFC = current;
		    	Renci.Common.ExporterSchema m_DFC_2 = (Renci.Common.ExporterSchema)System.Delegate.Remove(m_DFC, init);
		        current = System.Threading.Interlocked.CompareExchange(ref productCollection, m_DFC_2, m_DFC);
		    } while (current != m_DFC);
		}
		
		/// <summary>
		/// Subscribes to m_ProcCollection, which runs when the refresh button is clicked.
		/// </summary>
		public void LoginInitializer(Renci.Writers.BridgeObserverWriter instance)
		{
			Renci.Writers.BridgeObserverWriter m_DFC;
		    Renci.Writers.BridgeObserverWriter current = m_ProcCollection;
		    do
		    {
		        m_DFC = current;
		        Renci.Writers.BridgeObserverWriter m_DFC_2 = (Renci.Writers.BridgeObserverWriter)System.Delegate.Combine(m_DFC, instance);
		        current = System.Threading.Interlocked.CompareExchange(ref m_ProcCollection, m_DFC_2, m_DFC);
		    } while (current != m_DFC);
		}
		
		/// <summary>
		/// Unsubscribes from m_ProcCollection using the retry loop.
		/// </summary>
		public void QueryInitializer(Renci.Writers.BridgeObserverWriter v)
		{
		    Renci.Writers.BridgeObserverWriter m_DFC;
		    Renci.Writers.BridgeObserverWriter current = m_ProcCollection;
		    do
		    {
		        m_DFC = current;
		        Renci.Writers.BridgeObserverWriter m_DFC_2 = (Renci.Writers.BridgeObserverWriter)System.Delegate.Remove(m_DFC, v);
		        current = System.Threading.Interlocked.CompareExchange(ref m_ProcCollection, m_DFC_2, m_DFC);
		    } while (current != m_DFC);
		}
		
		/// <summary>
		/// Subscribes to factorySchema, raised by the button placed before the bar by CancelTests.
		/// </summary>
		public void AssetInitializer(Renci.Writers.BridgeObserverWriter item)
		{
		    Renci.Writers.BridgeObserverWriter m_DFC;
		    Renci.Writers.BridgeObserverWriter current = factorySchema;
		    do
		    {
		        m_DFC = current;
		        Renci.Writers.BridgeObserverWriter m_DFC_2 = (Renci.Writers.BridgeObserverWriter)System.Delegate.Combine(m_DFC, item);
		        current = System.Threading.Interlocked.CompareExchange(ref factorySchema, m_DFC_2, m_DFC);
		    } while (current != m_DFC);
		}
		
		/// <summary>
		/// Unsubscribes from factorySchema.
		/// </summary>
		public void LogoutInitializer(Renci.Writers.BridgeObserverWriter i)
		{
		    Renci.Writers.BridgeObserverWriter m_DFC;
		    Renci.Writers.BridgeObserverWriter current = factorySchema;
		    do
		    {
		        m_DFC = current;
		        Renci.Writers.BridgeObserverWriter m_DFC_2 = (Renci.Writers.BridgeObserverWriter)System.Delegate.Remove(m_DFC, i);
		        current = System.Threading.Interlocked.CompareExchange(ref factorySchema, m_DFC_2, m_DFC);
		    } while (current != m_DFC);
		}
		/// <summary>
		/// Subscribes to _UtilsSchema, raised by the other before-the-bar button through ReadTests.
		/// </summary>
		public void CompareInitializer(Renci.Writers.BridgeObserverWriter param)
		{
		    Renci.Writers.BridgeObserverWriter m_DFC;
		    Renci.Writers.BridgeObserverWriter current = _UtilsSchema;
		    do
		    {
		        m_DFC = current;
		        Renci.Writers.BridgeObserverWriter m_DFC_2 = (Renci.Writers.BridgeObserverWriter)System.Delegate.Combine(m_DFC, param);
		        current = System.Threading.Interlocked.CompareExchange(ref _UtilsSchema, m_DFC_2, m_DFC);
		    } while (current != m_DFC);
		}
		
		/// <summary>
		/// Unsubscribes from _UtilsSchema.
		/// </summary>
		public void CallInitializer(Renci.Writers.BridgeObserverWriter spec)
		{
		    Renci.Writers.BridgeObserverWriter m_DFC;
		    Renci.Writers.BridgeObserverWriter current = _UtilsSchema;
		    do
		    {
		        m_DFC = current;
		        Renci.Writers.BridgeObserverWriter m_DFC_2 = (Renci.Writers.BridgeObserverWriter)System.Delegate.Remove(m_DFC, spec);
		        current = System.Threading.Interlocked.CompareExchange(ref _UtilsSchema, m_DFC_2, m_DFC);
		    } while (current != m_DFC);
		}
		
		/// <summary>
		/// Writes the bar's path directly, bypassing the setter's child rebuild and handler
		/// detachment, so MoveTests stays attached during the change.
		/// </summary>
		public void PublishTests(string ident)
		{
			poolCollection.Path = ident;
		}
        
		private Button accountCollection, publisherCollection, _InfoCollection, proxyCollection;
		private Image m_PolicyCollection,workerCollection, m_FacadeCollection,m_TagCollection;
		/// <summary>
		/// Delegate fields with no subscribers are null; each invoker checks for null before
		/// calling.
		/// </summary>
		private Renci.Common.ExporterSchema productCollection; private Renci.Writers.BridgeObserverWriter m_ProcCollection, factorySchema, _UtilsSchema;
		private ProxyObserverSchema _ObserverSchema;
		
        /// <summary>
        /// The schema's SetTests() list must hold at least one entry, because index 0 supplies the
        /// root item's header, tag, image and children.
        /// </summary>
        public RulesUtilsInstance(ProxyObserverSchema setup)
        {
            _ObserverSchema = setup;
            List<InitializerAttributeService> m_ModuleCollection = setup.SetTests();
            string path = _ObserverSchema.SetTests()[0].Name + "\\";
            // Item template: a horizontal panel holding a text block bound once to Name; Seal
            // freezes it before it is assigned to the bar.
            DataTemplate itemTemplate = new DataTemplate();
            itemTemplate.DataType = typeof(InitializerAttributeService);
            FrameworkElementFactory factoryPanel = new FrameworkElementFactory(typeof(StackPanel));
            factoryPanel.Name = "myComboFactory";
            factoryPanel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            FrameworkElementFactory factoryTB_1 = new FrameworkElementFactory(typeof(TextBlock));
            Binding textBinding1 = new Binding("Name");
            textBinding1.Mode = BindingMode.OneTime;
            factoryTB_1.SetBinding(TextBlock.TextProperty, textBinding1);
            factoryPanel.AppendChild(factoryTB_1);
            itemTemplate.VisualTree = factoryPanel;
            itemTemplate.Seal();
            poolCollection = new Odyssey.Controls.BreadcrumbBar();
            poolCollection.BorderThickness = new Thickness(0,0,0,0);
            BreadcrumbItem rootItem = new BreadcrumbItem();
            rootItem.Header = m_ModuleCollection[0].Name;
            rootItem.Tag = m_ModuleCollection[0];
            rootItem.Image = m_ModuleCollection[0].ImageSrc;
            int i;
            // Only the first level of children is created here; deeper levels are filled on demand
            // by SortTests and DeleteTests.
            for (i = 0; i < m_ModuleCollection[0].ResetTests().Count; i++)
            {
            	BreadcrumbItem item = new BreadcrumbItem();
		        item.Header = m_ModuleCollection[0].ResetTests()[i].Name;
		        item.Tag = m_ModuleCollection[0].ResetTests()[i];
		        item.Image = m_ModuleCollection[0].ResetTests()[i].ImageSrc;
		        rootItem.Items.Add(item);
            }
            poolCollection.Root = rootItem;
            poolCollection.TraceBinding = new Binding("Name");
            poolCollection.ImageBinding = new Binding("ImageSrc");
            poolCollection.PopulateItems += new BreadcrumbItemEventHandler(SortTests);
            poolCollection.BreadcrumbItemDropDownOpened += new BreadcrumbItemEventHandler(DeleteTests);
            poolCollection.PathChanged += new RoutedPropertyChangedEventHandler<string>(MoveTests);
            poolCollection.EditPathConversion += new PathConversionEventHandler(TestTests);
            poolCollection.BreadcrumbItemTemplate = itemTemplate;
            // Starts at the root, e.g. a root entry named "R" gives the path "R\\".
            poolCollection.Path = path;
            poolCollection.SeparatorString = "\\";
            Image moretimeImage = new Image();
            moretimeImage.Stretch = Stretch.None;
            moretimeImage.Source = FacadeIdentifier.PatchStub(DicUtilsInstance.SearchIndexer().CalcIndexer().ListBatchProxy(), "M17.65,6.35C16.2,4.9 14.21,4 12,4A8,8 0 0,0 4,12A8,8 0 0,0 12,20C15.73,20 18.84,17.45 19.73,14H17.65C16.83,16.33 14.61,18 12,18A6,6 0 0,1 6,12A6,6 0 0,1 12,6C13.66,6 15.14,6.69 16.22,7.78L13,11H20V4L17.65,6.35Z");
            proxyCollection = new System.Windows.Controls.Button();
            proxyCollection.Content = moretimeImage;
            proxyCollection.Name = "Button";
            proxyCollection.Click += new RoutedEventHandler(ViewTests);
            m_PolicyCollection = new Image();
            m_PolicyCollection.Stretch = Stretch.None;
            m_PolicyCollection.Source = FacadeIdentifier.PatchStub(DicUtilsInstance.SearchIndexer().CalcIndexer().ListBatchProxy(), "M12,15.39L8.24,17.66L9.23,13.38L5.91,10.5L10.29,10.13L12,6.09L13.71,10.13L18.09,10.5L14.77,13.38L15.76,17.66M22,9.24L14.81,8.63L12,2L9.19,8.63L2,9.24L7.45,13.97L5.82,21L12,17.27L18.18,21L16.54,13.97L22,9.24Z");
            FacadeIdentifier.RunIndexer(CloudClient.Properties.Resources.star_border_16);
            workerCollection = new Image();
            workerCollection.Stretch = Stretch.None;
            workerCollection.Source = FacadeIdentifier.PatchStub(DicUtilsInstance.SearchIndexer().CalcIndexer().ListBatchProxy(), "M12,17.27L18.18,21L16.54,13.97L22,9.24L14.81,8.62L12,2L9.19,8.62L2,9.24L7.45,13.97L5.82,21L12,17.27Z");
            _InfoCollection = new Button();
            _InfoCollection.Content = m_PolicyCollection;
            _InfoCollection.Name = "Button";
            _InfoCollection.ToolTip = RuleListenerFilter.MoveTest().InterruptTest("ADDTOBOOKMARKS");
            _InfoCollection.Click += new RoutedEventHandler(FillTests);
            m_TagCollection = new Image();
            m_TagCollection.Source = FacadeIdentifier.PatchStub(DicUtilsInstance.SearchIndexer().CalcIndexer().ComputeBatchProxy, "M4,11V13H16L10.5,18.5L11.92,19.92L19.84,12L11.92,4.08L10.5,5.5L16,11H4Z");
            m_TagCollection.Stretch = Stretch.None;
            accountCollection = new Button();
            accountCollection.Content = m_TagCollection;
            accountCollection.Click += new RoutedEventHandler(ReadTests);
            m_FacadeCollection = new Image();
            m_FacadeCollection.Stretch = Stretch.None;
            m_FacadeCollection.Source = FacadeIdentifier.PatchStub(DicUtilsInstance.SearchIndexer().CalcIndexer().ComputeBatchProxy, "M20,11V13H8L13.5,18.5L12.08,19.92L4.16,12L12.08,4.08L13.5,5.5L8,11H20Z");
            publisherCollection = new Button();
            publisherCollection.Content = m_FacadeCollection;
            publisherCollection.Click += new RoutedEventHandler(CancelTests);
            // Both side buttons start disabled with dimmed icons until a caller enables them.
            RemoveTests(false);
            RevertTests(false);

            // The bookmark and refresh buttons sit after the path; the two arrow buttons sit
            // before it.
            poolCollection.Buttons.Add(_InfoCollection);
            poolCollection.Buttons.Add(proxyCollection);
            poolCollection.ButtonsBefore.Add(publisherCollection);
            poolCollection.ButtonsBefore.Add(accountCollection);
        }
        
		/// <summary>
		/// Translates between the shown path and the editable text when the user edits the bar. If
		/// a lookup fails, or yields an empty edit path, the event's path is left as it was.
		/// </summary>
		private void TestTests(object asset, PathConversionEventArgs vis)
		{
			if(vis.Mode == PathConversionEventArgs.ConversionMode.DisplayToEdit)
			{
				ProxyObserverSchema ths = _ObserverSchema;
				// A display path lacking the root name gets it prefixed, e.g. root "R" and "x\\y"
				// give "R\\x\\y", so DisableTests receives a full path.
				if(!vis.DisplayPath.StartsWith(ths.SetTests()[0].Name))
				{
					vis.DisplayPath = ths.SetTests()[0].Name + "\\" + vis.DisplayPath;
				}
				InitializerAttributeService intr = ths.DisableTests(vis.DisplayPath);
				if (intr != null && String.IsNullOrEmpty(intr.OrderBatchCreator()) == false)
				{
			      	vis.EditPath = intr.OrderBatchCreator();
			       	return;
				}
			}
			else if (vis.Mode == PathConversionEventArgs.ConversionMode.EditToDisplay)
			{
				InitializerAttributeService intr = _ObserverSchema.VerifyTests(vis.EditPath);
				if (intr != null)
				{
			      	vis.DisplayPath = intr.OrderTests();
			       	return;
				}
			}
		}
		
		/// <summary>
		/// Builds a ModelInstance for the current path and opens a dialog on it. OK passes the
		/// dialog's CalculateList() result to ChangeAttr; any other result hands the original
		/// instance to ListAttr. The button is refreshed afterwards and the dialog disposed.
		/// </summary>
		private void FillTests(object sender, System.Windows.RoutedEventArgs cfg)
		{
			ModelInstance bookmark = ErrorInstance.ViewAttr().FlushAttr("Local", "Local", poolCollection.Path);
	        MockModelConsumer win = new MockModelConsumer(bookmark);
			if (win.ShowDialog() == System.Windows.Forms.DialogResult.OK)
	        {
	        	ErrorInstance.ViewAttr().ChangeAttr(win.CalculateList());
	        }
			else
			{
				ErrorInstance.ViewAttr().ListAttr(bookmark);
			}
			InterruptTests();
			win.Dispose();
		}
		
		/// <summary>
		/// Refresh click: starts the progress animation first, then notifies subscribers.
		/// </summary>
		private void ViewTests(object v, System.Windows.RoutedEventArgs map)
		{
			GetTests();
			if (m_ProcCollection != null)
	        {
	            m_ProcCollection();
	        }
		
		}
		
		/// <summary>
		/// On drop-down open, children are rebuilt only when their count differs from the model's
		/// child count, so equal counts keep the existing items even if the entries differ.
		/// </summary>
		private void DeleteTests(object i, BreadcrumbItemEventArgs caller)
        {
			BreadcrumbItem item = caller.Item as BreadcrumbItem;
			// Items built in this class carry their model in Tag; otherwise the model is read from
			// Data.
			InitializerAttributeService treeInfo = item.Tag != null ? (InitializerAttributeService)item.Tag : (InitializerAttributeService)item.Data;
			if (treeInfo.ResetTests() != null && treeInfo.ResetTests().Count != item.Items.Count)
			{
				item.Items.Clear();
				// The root receives BreadcrumbItem wrappers, as in the constructor; other levels
				// get raw model objects through SortTests.
				if (item.IsRoot)
				{
					foreach (InitializerAttributeService child in treeInfo.ResetTests())
					{
						BreadcrumbItem childItem = new BreadcrumbItem();
						childItem.Header = child.Name;
						childItem.Tag = child;
						childItem.Image = child.ImageSrc;
						item.Items.Add(childItem);
					}
				}
				else
				{
					SortTests(i,caller);
				}
			}
		}
		
		/// <summary>
		/// Runs after every path change not made inside the Path setter, passing the selected
		/// breadcrumb's model (Tag first, then Data) to productCollection subscribers.
		/// </summary>
		private void MoveTests(object param, System.Windows.RoutedPropertyChangedEventArgs<string> selection)
        {
			if (poolCollection != null && poolCollection.SelectedBreadcrumb != null)
			{
				InitializerAttributeService ti = poolCollection.SelectedBreadcrumb.Tag != null ? poolCollection.SelectedBreadcrumb.Tag as InitializerAttributeService : poolCollection.SelectedBreadcrumb.Data as InitializerAttributeService;
				if (productCollection != null)
				{
		           	productCollection(ti);
				}
			}
			InterruptTests();
        }
		
		/// <summary>
		/// Fills a non-root item on demand with model objects it does not already contain, so
		/// repeated calls add no duplicates. Marking the event handled covers non-root items only;
		/// the root's children come from the constructor and DeleteTests.
		/// </summary>
		private void SortTests(object item, BreadcrumbItemEventArgs visitor)
        {
			BreadcrumbItem item1 = visitor.Item as BreadcrumbItem;
			if(!item1.IsRoot)
			{
				InitializerAttributeService ti = item1.Tag != null ? item1.Tag as InitializerAttributeService : item1.Data as InitializerAttributeService;
				if (ti.ResetTests() != null)
				{
					foreach (InitializerAttributeService child in ti.ResetTests())
					{
						if (!item1.Items.Contains(child))
						{
							item1.Items.Add(child);
						}
		         	}
				}
				visitor.Handled = true;
			}
        }
		
   		/// <summary>
   		/// Animates the bar's progress to 100 over 2.5 seconds, decelerating through the last 80%
   		/// of that time; SnapshotAndReplace lets a repeat click restart from the current value.
   		/// </summary>
   		public void GetTests()
		{
			DoubleAnimation doubleAnimation = new DoubleAnimation(100.0, new Duration(new TimeSpan(0, 0, 0, 0, 2500)));
			doubleAnimation.DecelerationRatio = 0.8;
			poolCollection.BeginAnimation(Odyssey.Controls.BreadcrumbBar.ProgressValueProperty, doubleAnimation, HandoffBehavior.SnapshotAndReplace);
		}
		
		/// <summary>
		/// Passing null removes the progress animation, and the property returns to its
		/// non-animated value.
		/// </summary>
		public void ForgotTests()
		{
			poolCollection.BeginAnimation(Odyssey.Controls.BreadcrumbBar.ProgressValueProperty, null);
		}
		
    	/// <summary>
    	/// MapAttr decides whether the current path counts as bookmarked: true shows
    	/// workerCollection with the EDITBOOKMARK tooltip, false shows m_PolicyCollection with
    	/// ADDTOBOOKMARKS. The reference checks skip reassigning content that is already shown.
    	/// </summary>
    	private void InterruptTests()
    	{
    		bool b;if ((b=ErrorInstance.ViewAttr().MapAttr("Local","Local",poolCollection.Path)) && _InfoCollection.Content != workerCollection)
    		{
    			_InfoCollection.Content = workerCollection;
    			_InfoCollection.ToolTip = RuleListenerFilter.MoveTest().InterruptTest("EDITBOOKMARK");
    		}
    		else if(!b && _InfoCollection.Content != m_PolicyCollection)
    		{
    			_InfoCollection.Content = m_PolicyCollection;
    			_InfoCollection.ToolTip = RuleListenerFilter.MoveTest().InterruptTest("ADDTOBOOKMARKS");
    		}
		}
    	
        /// <summary>
        /// Applies five brushes to the bar, then creates every icon anew from the same geometry.
        /// </summary>
        public void ComputeTests(Brush asset, Brush cont, Brush temp, Brush cust2, Brush setup3)
        {
        	if(RunTests() == null)
        		return;
        	
        	RunTests().ApplyTheme(asset, cont, temp, cust2, setup3);

       		// Both bookmark images are replaced before InterruptTests runs, so the button's old
       		// content matches neither field and it always receives one of the new images.
       		m_PolicyCollection = new Image();
			m_PolicyCollection.Stretch = Stretch.None;
			m_PolicyCollection.Source = FacadeIdentifier.PatchStub(DicUtilsInstance.SearchIndexer().CalcIndexer().ListBatchProxy(), "M12,15.39L8.24,17.66L9.23,13.38L5.91,10.5L10.29,10.13L12,6.09L13.71,10.13L18.09,10.5L14.77,13.38L15.76,17.66M22,9.24L14.81,8.63L12,2L9.19,8.63L2,9.24L7.45,13.97L5.82,21L12,17.27L18.18,21L16.54,13.97L22,9.24Z");
			FacadeIdentifier.RunIndexer(CloudClient.Properties.Resources.star_border_16);
            workerCollection = new Image();
			workerCollection.Stretch = Stretch.None;
			workerCollection.Source = FacadeIdentifier.PatchStub(DicUtilsInstance.SearchIndexer().CalcIndexer().ListBatchProxy(), "M12,17.27L18.18,21L16.54,13.97L22,9.24L14.81,8.62L12,2L9.19,8.62L2,9.24L7.45,13.97L5.82,21L12,17.27Z");

			InterruptTests();
			//Redraw more images
			Image moretimeImage = new Image();
            moretimeImage.Source =  FacadeIdentifier.PatchStub(DicUtilsInstance.SearchIndexer().CalcIndexer().ListBatchProxy(), "M17.65,6.35C16.2,4.9 14.21,4 12,4A8,8 0 0,0 4,12A8,8 0 0,0 12,20C15.73,20 18.84,17.45 19.73,14H17.65C16.83,16.33 14.61,18 12,18A6,6 0 0,1 6,12A6,6 0 0,1 12,6C13.66,6 15.14,6.69 16.22,7.78L13,11H20V4L17.65,6.35Z");
            moretimeImage.Stretch = Stretch.None;
            proxyCollection.Content = moretimeImage;
            m_TagCollection = new Image();
            m_TagCollection.Source = FacadeIdentifier.PatchStub(DicUtilsInstance.SearchIndexer().CalcIndexer().ComputeBatchProxy, "M4,11V13H16L10.5,18.5L11.92,19.92L19.84,12L11.92,4.08L10.5,5.5L16,11H4Z");
            m_TagCollection.Stretch = Stretch.None;
            accountCollection.Content = m_TagCollection;
            // New images start fully opaque, so the dimming is reapplied from each button's
            // current enabled state.
            m_TagCollection.Opacity = CollectTests() ? 1: 0.3;
            m_FacadeCollection = new Image();
            m_FacadeCollection.Source = FacadeIdentifier.PatchStub(DicUtilsInstance.SearchIndexer().CalcIndexer().ComputeBatchProxy, "M20,11V13H8L13.5,18.5L12.08,19.92L4.16,12L12.08,4.08L13.5,5.5L8,11H20Z");
            m_FacadeCollection.Stretch = Stretch.None;
            publisherCollection.Content = m_FacadeCollection;
            m_FacadeCollection.Opacity = CountTests() ? 1: 0.3;
        }
        
        /// <summary>
        /// Click on the forward-pointing button, enabled through RemoveTests; does nothing when no
        /// handler is subscribed.
        /// </summary>
        private void ReadTests(object v, System.Windows.RoutedEventArgs pred)
		{
        	if(_UtilsSchema != null )
        	{
        		_UtilsSchema();
        	}
		}
		
        /// <summary>
        /// Click on the other arrow button, enabled through RevertTests.
        /// </summary>
        private void CancelTests(object res, System.Windows.RoutedEventArgs cfg)
        {
        	if(factorySchema != null )
        	{
        		factorySchema();
        	}
        }
   }
}
