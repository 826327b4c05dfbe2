/*
 * A Windows Forms control that browses a single cloud account through a folder tree, a virtual
 * file list, an address bar hosted in an ElementHost, a toolbar and a status strip. OrderExporter
 * shows the connecting panel and starts a BackgroundWorker that creates m_Cloud and connects. Its
 * completion handler runs on the UI thread, attaches the cloud callbacks, fills the tree and
 * address bar, creates the history and opens the start folder. Navigation from the tree, list,
 * address bar, history and keys comes together in ReadPage, LoginPage and SetCurrentPath, which
 * records history and raises m_PathChanged. Cloud callbacks are marshalled to the UI thread before
 * they refresh the list or tree, and PublishExporter detaches them again.
 */
using AirExplorer.Annotations;
using AirExplorer.Classes;
using AirExplorer.Expressions;
using AirExplorer.Filter;
using AirExplorer.Items;
using AirExplorer.Listeners;
using AirExplorer.Lists;
using AirExplorer.Properties;
using AirExplorer.Serialization;
using AirExplorer.Services;
using CloudClient;
using CloudClient.Model;
using Renci.Common;
using Renci.Consumers;
using Renci.Instances;
using Renci.Schemes;
using Renci.Writers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace AirExplorer.Roles
{
	/// <summary>
	/// m_Cloud, m_AddressBar and m_History stay null until a connection succeeds. Many handlers
	/// dereference them directly, so those handlers are only meant to run after the completion
	/// handler has taken its success branch.
	/// </summary>
	internal class UtilsBaseRole : UserControl
	{
		/// <summary>
		/// Assigned on the worker thread in ConnectWorker_DoWork and then read on the UI thread. It
		/// is null when creating the cloud object returned null.
		/// </summary>
		private DefinitionTokenizer m_Cloud;

		/// <summary>
		/// Built only after a successful connection, which is why ResetExporter and
		/// Cloud_FolderRefreshed reach it through the null-conditional operator.
		/// </summary>
		private ParserInterpreterListener m_AddressBar;

		/// <summary>
		/// Starts as "". SetCurrentPath treats a zero-length previous path as the first navigation
		/// and records no history for it.
		/// </summary>
		private string m_CurrentPath;

		private ReaderValueAnnotation m_History;

		/// <summary>
		/// True only while GoBack or GoForward runs, so SetCurrentPath does not push the old path
		/// onto m_History during history moves. This only has an effect if the address bar reports
		/// the selected folder before NewGetter returns.
		/// </summary>
		private bool m_NavigatingHistory;

		/// <summary>
		/// Null or empty means the first root is opened after connecting. Connect_Click passes it
		/// again when retrying.
		/// </summary>
		private string m_StartPath;

		/// <summary>
		/// Resolved and, if needed, refreshed on the worker thread, so that its listing is loaded
		/// before the UI shows it.
		/// </summary>
		private AccountTokenList m_StartFolder;

		private ProductObserverSchema m_SpaceInfo;

		/// <summary>
		/// The five event delegates below are multicast and are attached and detached through the
		/// paired ...Val methods.
		/// </summary>
		private ParameterListenerFilter m_PathChanged;

		private TestInterpreterListener m_SelectionChanged;

		private ObserverInstance m_BookmarkSelected;

		private Action<object> m_CloseRequested;

		private BridgeObserverWriter m_Connected;

		/// <summary>
		/// Stored before the worker starts, so Connect_Click and the failure path can still use the
		/// account when m_Cloud is null.
		/// </summary>
		private SerializerPredicate m_Account;

		/// <summary>
		/// Null while zip uploads are switched off. It reaches InterruptGetter through ManageVal.
		/// </summary>
		private ZipOptions m_ZipOptions;

		private IContainer components;

		private Panel panel1;

		private SplitContainer splitContainer1;

		private DescriptorParams folderTree1;

		private ReaderParams filesListView1;

		private ElementHost elementHost1;

		private Panel panelConnecting;

		private ProgressBar progressBarConnecting;

		private Label labelConnecting;

		private ToolStrip toolStrip1;

		private ToolStripSplitButton toolStripSplitButtonSizes;

		private ToolStripMenuItem veryBigIconsToolStripMenuItem;

		private ToolStripMenuItem bigIconsToolStripMenuItem;

		private ToolStripMenuItem mediumIconsToolStripMenuItem;

		private ToolStripSeparator toolStripMenuItem1;

		private ToolStripMenuItem listToolStripMenuItem;

		private ToolStripMenuItem detailsToolStripMenuItem;

		private ToolStripButton toolStripButtonTreeView;

		private ToolStripButton toolStripButtonNewFolder;

		private StatusStrip statusStrip1;

		private ToolStripStatusLabel toolStripStatusLabelLeft;

		private ToolStripStatusLabel toolStripStatusLabelSize;

		private ToolStripSeparator toolStripSeparator1;

		private ToolStripButton toolStripButtonEncrypt;

		private TableLayoutPanel tableLayoutPanel1;

		private ToolStripDropDownButton toolStripDropDownButtonBookmark;

		private ToolStripButton toolStripButtonViewEncryptedNames;

		private ToolStripSeparator toolStripSeparator2;

		private ToolStripDropDownButton toolStripDropDownButtonSize;

		private ToolStripSeparator toolStripSeparator3;

		private ToolStripButton toolStripButtonCloudOptions;

		private ToolStripButton toolStripButtonZipUploads;

		private ToolStripSeparator toolStripSeparator4;

		private Button buttonConnect;

		/// <summary>
		/// Adds a path-changed handler. SetCurrentPath raises it with this control, the value from
		/// FacadeIdentifier.ReadIndexer and the new path.
		/// </summary>
		public void SetupVal(ParameterListenerFilter handler)
		{
			m_PathChanged += handler;
		}

		public void EnableVal(ParameterListenerFilter handler)
		{
			m_PathChanged -= handler;
		}

		/// <summary>
		/// Adds a selection handler. It receives the number of selected items whose tag is not
		/// null, and 0 when nothing is selected.
		/// </summary>
		public void ConnectVal(TestInterpreterListener handler)
		{
			m_SelectionChanged += handler;
		}

		public void InvokeVal(TestInterpreterListener handler)
		{
			m_SelectionChanged -= handler;
		}

		/// <summary>
		/// Adds a bookmark handler. Bookmark_Click raises it only for bookmarks that belong to a
		/// different account or provider.
		/// </summary>
		public void MapVal(ObserverInstance handler)
		{
			m_BookmarkSelected += handler;
		}

		public void FlushVal(ObserverInstance handler)
		{
			m_BookmarkSelected -= handler;
		}

		/// <summary>
		/// Adds a close handler. It is raised with this control on Ctrl+W or Ctrl+F4.
		/// </summary>
		public void ListVal(Action<object> handler)
		{
			m_CloseRequested += handler;
		}

		public void PublishVal(Action<object> handler)
		{
			m_CloseRequested -= handler;
		}

		/// <summary>
		/// Adds a handler that runs as the last step of a successful connection.
		/// </summary>
		public void FillVal(BridgeObserverWriter handler)
		{
			m_Connected += handler;
		}

		public void ViewVal(BridgeObserverWriter handler)
		{
			m_Connected -= handler;
		}

		/// <summary>
		/// Returns the account most recently passed to OrderExporter.
		/// </summary>
		public SerializerPredicate CreateVal()
		{
			return m_Account;
		}

		private void SetAccount(SerializerPredicate account)
		{
			m_Account = account;
		}

		/// <summary>
		/// Returns "" until the first SetCurrentPath call, then the last path it recorded.
		/// </summary>
		public string DestroyVal()
		{
			return m_CurrentPath;
		}

		/// <summary>
		/// Returns the folder that filesListView1.ComputePage() reports. ProcessCmdKey uses it for
		/// Alt+Up.
		/// </summary>
		public AccountTokenList SetVal()
		{
			return filesListView1.ComputePage();
		}

		/// <summary>
		/// The same flag is passed as the encryption argument to InterruptGetter and CancelGetter.
		/// </summary>
		public bool CustomizeVal()
		{
			return toolStripButtonEncrypt.Checked;
		}

		/// <summary>
		/// Set from the encryption dialog in Encrypt_Click and cleared when encryption is toggled
		/// off.
		/// </summary>
		public bool EncryptFileNames { get; private set; }

		public bool EncryptFolderNames { get; private set; }

		public ZipOptions ManageVal()
		{
			return m_ZipOptions;
		}

		private void SetZipOptions(ZipOptions options)
		{
			m_ZipOptions = options;
		}

		/// <summary>
		/// InitializeComponent must run first, because every following line changes controls it
		/// creates.
		/// </summary>
		public UtilsBaseRole()
		{
			InitializeComponent();
			filesListView1.BorderStyle = BorderStyle.None;
			filesListView1.Margin = new Padding(0);
			folderTree1.BorderStyle = BorderStyle.None;
			toolStrip1.BackColor = Color.Transparent;
			statusStrip1.BackColor = Color.Transparent;
			// The height is computed by RuleStrategy.SelectStatus from a base of 32. AutoSize is
			// turned off so that this height is kept, and the address-bar host gets the same
			// height.
			toolStrip1.Height = RuleStrategy.SelectStatus(32, toolStrip1);
			toolStrip1.AutoSize = false;
			elementHost1.AutoSize = false;
			elementHost1.Height = RuleStrategy.SelectStatus(32, toolStrip1);
			FacadeIdentifier.PopStub(toolStrip1, 32);
			RuleStrategy.IncludeStatus(toolStrip1);
			// These runtime images replace the ones the designer assigned, at a size of 16.
			toolStripButtonTreeView.Image = RuleStrategy.InsertStatus("arbol16x16.png", 16, this, null);
			toolStripButtonNewFolder.Image = RuleStrategy.InsertStatus("crearcarpeta16x16.png", 16, this, null);
			toolStripDropDownButtonBookmark.Image = RuleStrategy.InsertStatus("favoritos16x16.png", 16, this, null);
			veryBigIconsToolStripMenuItem.Image = RuleStrategy.InsertStatus("iconos_muygrandes16x16.png", 16, this, null);
			bigIconsToolStripMenuItem.Image = RuleStrategy.InsertStatus("iconos_grande16x16s.png", 16, this, null);
			mediumIconsToolStripMenuItem.Image = RuleStrategy.InsertStatus("iconos_medianos16x16.png", 16, this, null);
			listToolStripMenuItem.Image = RuleStrategy.InsertStatus("lista16x16.png", 16, this, null);
			detailsToolStripMenuItem.Image = RuleStrategy.InsertStatus("detalles16x16.png", 16, this, null);
			toolStripSplitButtonSizes.Image = RuleStrategy.InsertStatus("lista16x16.png", 16, this, null);
			toolStripButtonEncrypt.Image = RuleStrategy.InsertStatus("encriptado16x16.png", 16, this, null);
			toolStripButtonViewEncryptedNames.Image = RuleStrategy.InsertStatus("viewencripted16x16.png", 16, this, null);
			toolStripButtonCloudOptions.Image = RuleStrategy.InsertStatus("config16x16.png", 16, this, null);
			toolStripButtonZipUploads.Image = RuleStrategy.InsertStatus("zip16x16.png", 16, this, null);
			RuleStrategy.IncludeStatus(statusStrip1);
			// Must be "" rather than null, because SetCurrentPath reads previous.Length outside
			// its try block.
			m_CurrentPath = "";
			m_NavigatingHistory = false;
			// The item count goes to the status label. Folders opened from the list go to
			// FilesListView_FolderOpened.
			filesListView1.ResolvePage(new TestInterpreterListener(FilesListView_ItemCountChanged));
			filesListView1.RateCreator(new WrapperTokenizer(FilesListView_FolderOpened));
			filesListView1.MouseWheel += new MouseEventHandler(FilesListView_MouseWheel);
			// The space-info control sits inside the status-strip drop-down. That drop-down opens
			// above and to the left, and it reloads its contents on every opening.
			m_SpaceInfo = new ProductObserverSchema();
			ToolStripControlHost host = new ToolStripControlHost(m_SpaceInfo);
			toolStripDropDownButtonSize.DropDownItems.Add(host);
			toolStripDropDownButtonSize.DropDownDirection = ToolStripDropDownDirection.AboveLeft;
			toolStripDropDownButtonSize.DropDownOpening += new EventHandler(SpaceInfo_DropDownOpening);
			// Text is set before the theme is applied. Both methods are public, so callers can run
			// them again later to relocalize or retheme the control.
			EnableExporter();
			ResetExporter();
		}

		/// <summary>
		/// Applies the colours from DicUtilsInstance.SearchIndexer().CalcIndexer() to every part of
		/// the control. The address bar is only recoloured if it already exists; one created later
		/// gets the same colours in the completion handler. UpdateSpaceInfo does nothing while
		/// m_Cloud is null.
		/// </summary>
		public void ResetExporter()
		{
			BackColor = DicUtilsInstance.SearchIndexer().CalcIndexer().ConcatBatchProxy;
			DicUtilsInstance.SearchIndexer().CalcIndexer().ConnectException(splitContainer1);
			DicUtilsInstance.SearchIndexer().CalcIndexer().SetupException(toolStrip1);
			DicUtilsInstance.SearchIndexer().CalcIndexer().InvokeException(statusStrip1);
			DicUtilsInstance.SearchIndexer().CalcIndexer().MapException(filesListView1);
			DicUtilsInstance.SearchIndexer().CalcIndexer().FlushException(folderTree1);
			m_SpaceInfo.BackColor = DicUtilsInstance.SearchIndexer().CalcIndexer().ConcatBatchProxy;
			m_SpaceInfo.ForeColor = DicUtilsInstance.SearchIndexer().CalcIndexer().ComputeBatchProxy;
			DicUtilsInstance.SearchIndexer().CalcIndexer().PublishException(m_SpaceInfo.Controls);
			UpdateSpaceInfo();
			m_AddressBar?.CalcGetter(FacadeIdentifier.UpdateStub(DicUtilsInstance.SearchIndexer().CalcIndexer().ConcatBatchProxy), FacadeIdentifier.UpdateStub(DicUtilsInstance.SearchIndexer().CalcIndexer().ComputeBatchProxy), FacadeIdentifier.UpdateStub(DicUtilsInstance.SearchIndexer().CalcIndexer().LogoutBatchProxy()), FacadeIdentifier.UpdateStub(DicUtilsInstance.SearchIndexer().CalcIndexer().ExcludeBatchProxy()), FacadeIdentifier.UpdateStub(DicUtilsInstance.SearchIndexer().CalcIndexer().MoveBatchProxy()));
			DicUtilsInstance.SearchIndexer().CalcIndexer().InitBatchProxy(buttonConnect);
		}

		/// <summary>
		/// Ctrl+wheel up steps Details → List → Medium → Large → Very Large, and wheel down steps
		/// back the other way. A delta of 0 counts as up, and the ends of the chain do nothing.
		/// PerformClick runs the mode handler, so each step is also saved to the account.
		/// </summary>
		private void FilesListView_MouseWheel(object sender, MouseEventArgs e)
		{
			if (Control.ModifierKeys == Keys.Control)
			{
				if (e.Delta >= 0)
				{
					if (detailsToolStripMenuItem.Checked)
					{
						listToolStripMenuItem.PerformClick();
					}
					else if (listToolStripMenuItem.Checked)
					{
						mediumIconsToolStripMenuItem.PerformClick();
					}
					else if (mediumIconsToolStripMenuItem.Checked)
					{
						bigIconsToolStripMenuItem.PerformClick();
					}
					else if (bigIconsToolStripMenuItem.Checked)
					{
						veryBigIconsToolStripMenuItem.PerformClick();
					}
				}
				else if (veryBigIconsToolStripMenuItem.Checked)
				{
					bigIconsToolStripMenuItem.PerformClick();
				}
				else if (bigIconsToolStripMenuItem.Checked)
				{
					mediumIconsToolStripMenuItem.PerformClick();
				}
				else if (mediumIconsToolStripMenuItem.Checked)
				{
					listToolStripMenuItem.PerformClick();
				}
				else if (listToolStripMenuItem.Checked)
				{
					detailsToolStripMenuItem.PerformClick();
				}
			}
		}

		/// <summary>
		/// All strings come from RuleListenerFilter.MoveTest().InterruptTest and replace the
		/// designer texts.
		/// </summary>
		public void EnableExporter()
		{
			veryBigIconsToolStripMenuItem.Text = RuleListenerFilter.MoveTest().InterruptTest("VERYLARGEICONS");
			bigIconsToolStripMenuItem.Text = RuleListenerFilter.MoveTest().InterruptTest("LARGEICONS");
			mediumIconsToolStripMenuItem.Text = RuleListenerFilter.MoveTest().InterruptTest("MEDIUMICONS");
			listToolStripMenuItem.Text = RuleListenerFilter.MoveTest().InterruptTest("LIST");
			detailsToolStripMenuItem.Text = RuleListenerFilter.MoveTest().InterruptTest("DETAILS");
			toolStripButtonTreeView.Text = RuleListenerFilter.MoveTest().InterruptTest("SHOWHIDETREE");
			toolStripButtonNewFolder.Text = RuleListenerFilter.MoveTest().InterruptTest("NEWFOLDER");
			toolStripButtonEncrypt.Text = RuleListenerFilter.MoveTest().InterruptTest("ENCRYPTUPLOADS");
			toolStripDropDownButtonSize.ToolTipText = RuleListenerFilter.MoveTest().InterruptTest("CLICKTOREFRESH");
			toolStripDropDownButtonBookmark.Text = RuleListenerFilter.MoveTest().InterruptTest("BOOKMARKS");
			toolStripButtonViewEncryptedNames.Text = RuleListenerFilter.MoveTest().InterruptTest("VIEWORIGINALNAMES");
			toolStripButtonCloudOptions.Text = RuleListenerFilter.MoveTest().InterruptTest("CLOUDOPTIONS");
			toolStripButtonZipUploads.Text = RuleListenerFilter.MoveTest().InterruptTest("ZIPUPLOADS");
			buttonConnect.Text = RuleListenerFilter.MoveTest().InterruptTest("CONNECT");
		}

		/// <summary>
		/// Tree visibility comes from the account setting "TreeVisible", which defaults to true.
		/// The connecting panel is brought above the browser until the completion handler hides it.
		/// </summary>
		public void OrderExporter(SerializerPredicate account, string path, bool create)
		{
			SetAccount(account);
			m_StartPath = path;
			bool treeVisible = account.ViewServer("TreeVisible", true);
			splitContainer1.Panel1Collapsed = !treeVisible;
			panelConnecting.Visible = true;
			panelConnecting.BringToFront();
			labelConnecting.Text = RuleListenerFilter.MoveTest().ViewTest("CONNECTINGTO", new object[] { account.Name, account.Provider }) + "...";
			BackgroundWorker worker = new BackgroundWorker();
			worker.DoWork += new DoWorkEventHandler(ConnectWorker_DoWork);
			worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ConnectWorker_RunWorkerCompleted);
			// The worker unpacks this array by position: index 0 is the account and index 1 is the
			// create flag.
			object[] arguments = new object[] { account, create };
			worker.RunWorkerAsync(arguments);
		}

		/// <summary>
		/// Runs off the UI thread. The result is {false, provider} when no cloud object could be
		/// created, and {connected} otherwise. The completion handler reads index 1 only in the
		/// first case.
		/// </summary>
		private void ConnectWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			object[] arguments = e.Argument as object[];
			SerializerPredicate account = (SerializerPredicate)arguments[0];
			bool create = (bool)arguments[1];
			m_Cloud = PredicateCandidateProperty.PublishConfig().EnableConfig(account);
			if (m_Cloud == null)
			{
				e.Result = new object[] { false, account.Provider };
				return;
			}
			bool connected = (bool)m_Cloud.Connect(create);
			e.Result = new object[] { connected };
			// The start folder is resolved only after a successful connection with a non-empty
			// start path. Refresh runs only when the folder has no Files yet.
			if (connected && m_StartPath != null && m_StartPath.Length > 0)
			{
				m_StartFolder = m_Cloud.PushAuthentication(m_StartPath);
				if (m_StartFolder != null && m_StartFolder.Files == null)
				{
					m_StartFolder.Refresh();
				}
			}
		}

		/// <summary>
		/// The worker is disposed first. If the control has already been removed from its parent,
		/// nothing on the UI is touched.
		/// </summary>
		private void ConnectWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			(sender as BackgroundWorker).Dispose();
			if (Parent == null)
			{
				return;
			}
			try
			{
				// Reading e.Result rethrows an exception from DoWork wrapped in a
				// TargetInvocationException, so such failures end up in the catch block below with
				// the original exception as InnerException.
				object[] result = e.Result as object[];
				if (!(bool)result[0])
				{
					// m_Cloud exists when Connect returned false, but is null when creation
					// failed; in that case the provider comes from the result array.
					string provider;
					if (m_Cloud != null)
					{
						provider = m_Cloud.Account.Provider;
					}
					else
					{
						provider = result[1] as string;
					}
					labelConnecting.Text = RuleListenerFilter.MoveTest().ViewTest("COULDNOTLOGIN", new object[] { provider });
					progressBarConnecting.Visible = false;
					buttonConnect.Visible = true;
				}
				else
				{
					// The order matters: the callbacks are attached and the cloud is handed to the
					// list and tree before any folder is shown, and m_Connected runs last.
					panelConnecting.Visible = false;
					m_Cloud.FindAuthentication(new WrapperTokenizer(Cloud_FolderRefreshed));
					m_Cloud.CustomizeAuthentication(new TestsBaseExpression(Cloud_ItemChanged));
					m_Cloud.CalculateAuthentication(new TestsBaseExpression(Cloud_ItemMoved));
					m_Cloud.ManageAuthentication(new TestsBaseExpression(Cloud_ItemRenamed));
					m_Cloud.SetupAuthentication(new TestsBaseExpression(Cloud_TransferFinished));
					m_Cloud.DisableAuthentication(new TestsBaseExpression(Cloud_ItemDeleted));
					m_Cloud.ConnectAuthentication(new BridgeObserverWriter(Cloud_SpaceChanged));
					List<AccountTokenList> roots = m_Cloud.Provider.ResolveMap();
					filesListView1.MovePage(m_Cloud);
					folderTree1.InstantiatePage(m_Cloud);
					filesListView1.ForgotPage(this);
					folderTree1.IncludePage(this);
					UpdateSpaceInfo();
					foreach (AccountTokenList root in roots)
					{
						folderTree1.CollectVal(root);
					}
					// roots[0] assumes at least one root; an empty list throws into the catch and
					// is reported as a login failure. For a first root named "Drive" the initial
					// path is "Drive/".
					m_AddressBar = new ParserInterpreterListener(roots, roots[0].Name + "/", m_Cloud);
					m_AddressBar.CalcGetter(FacadeIdentifier.UpdateStub(DicUtilsInstance.SearchIndexer().CalcIndexer().ConcatBatchProxy), FacadeIdentifier.UpdateStub(DicUtilsInstance.SearchIndexer().CalcIndexer().ComputeBatchProxy), FacadeIdentifier.UpdateStub(DicUtilsInstance.SearchIndexer().CalcIndexer().LogoutBatchProxy()), FacadeIdentifier.UpdateStub(DicUtilsInstance.SearchIndexer().CalcIndexer().ExcludeBatchProxy()), FacadeIdentifier.UpdateStub(DicUtilsInstance.SearchIndexer().CalcIndexer().MoveBatchProxy()));
					// ElementHost.Child takes a WPF UIElement, so the address bar's view object is
					// cast to one.
					elementHost1.Child = (System.Windows.UIElement)m_AddressBar.FindGetter();
					m_AddressBar.StopGetter(new WrapperTokenizer(AddressBar_FolderSelected));
					m_AddressBar.PostGetter(new BridgeObserverWriter(RefreshCurrentFolder));
					m_AddressBar.InvokeGetter(new BridgeObserverWriter(GoForward));
					m_AddressBar.EnableGetter(new BridgeObserverWriter(GoBack));
					// Created after the address bar, because its two change callbacks call
					// m_AddressBar.
					m_History = new ReaderValueAnnotation();
					m_History.ResolveTest(new FieldWrapperItem(History_CanGoBackChanged));
					m_History.RateGetter(new FieldWrapperItem(History_CanGoForwardChanged));
					if (m_StartFolder != null)
					{
						m_AddressBar.NewGetter(m_StartFolder.OrderBatchCreator());
						filesListView1.ReadPage(m_StartFolder);
						folderTree1.LoginPage(m_StartFolder);
					}
					else
					{
						// Without a start folder, the first root from ResolveMap is opened in the
						// address bar, the list and the tree.
						m_AddressBar.NewGetter(m_Cloud.Provider.ResolveMap()[0].OrderBatchCreator());
						filesListView1.ReadPage(m_Cloud.Provider.ResolveMap()[0]);
						folderTree1.LoginPage(m_Cloud.Provider.ResolveMap()[0]);
					}
					// The options button is shown only if the provider reports the EditParameters
					// feature.
					toolStripButtonCloudOptions.Visible = m_Cloud.Provider.TestBatchCreator(CloudFeatures.EditParameters);
					// Runs after the list is bound to the cloud, because each mode click handler
					// writes back to m_Cloud.Account.
					RestoreListViewMode();
					m_Connected?.Invoke();
				}
			}
			catch (Exception ex)
			{
				// Only an InvalidProgramException inside the wrapper is rethrown. Every other
				// failure shows the error and leaves the retry button visible.
				if (ex.InnerException != null && ex.InnerException is InvalidProgramException)
				{
					throw ex;
				}
				// m_Cloud can still be null here when creating the connection failed, so the
				// stored account's provider is named then.
				string failedProvider = m_Cloud != null ? m_Cloud.Account.Provider : m_Account.Provider;
				MessageBox.Show(RuleListenerFilter.MoveTest().ViewTest("COULDNOTLOGIN", new object[] { failedProvider }), "Login", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				labelConnecting.Text = RuleListenerFilter.MoveTest().ViewTest("COULDNOTLOGIN", new object[] { failedProvider });
				progressBarConnecting.Visible = false;
				buttonConnect.Visible = true;
			}
		}

		/// <summary>
		/// May be raised off the UI thread, so it re-enters itself through a synchronous Invoke.
		/// </summary>
		private void Cloud_SpaceChanged()
		{
			if (InvokeRequired)
			{
				Invoke(new MethodInvoker(Cloud_SpaceChanged));
				return;
			}
			UpdateSpaceInfo();
		}

		/// <summary>
		/// Does nothing until a provider exists. With a quota of 0 or less, the button is hidden
		/// when nothing is available, or shows text only. For example, 25 GB available of a 100 GB
		/// quota gives percent 25, which picks the image and goes into the tooltip.
		/// </summary>
		private void UpdateSpaceInfo()
		{
			if (m_Cloud != null && m_Cloud.Provider != null)
			{
				toolStripDropDownButtonSize.Text = RuleListenerFilter.MoveTest().ViewTest("FREE", new object[] { FacadeIdentifier.FillIndexer(m_Cloud.Provider.Available) });
				if (m_Cloud.Provider.Quota <= 0L)
				{
					if (m_Cloud.Provider.Available <= 0L)
					{
						toolStripDropDownButtonSize.Visible = false;
						return;
					}
					toolStripDropDownButtonSize.DisplayStyle = ToolStripItemDisplayStyle.Text;
					return;
				}
				// Computed in long arithmetic with truncating division, so 1 byte in 3 gives 33.
				int percent = (int)(m_Cloud.Provider.Available * 100L / m_Cloud.Provider.Quota);
				Bitmap image = FacadeIdentifier.LogoutStub(percent);
				toolStripDropDownButtonSize.Image = image;
				toolStripDropDownButtonSize.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
				toolStripDropDownButtonSize.ToolTipText = RuleListenerFilter.MoveTest().InterruptTest("CLICKTOREFRESH") + Environment.NewLine + RuleListenerFilter.MoveTest().ViewTest("FREE", new object[] { percent.ToString() + "%" }) + Environment.NewLine + FacadeIdentifier.ViewIndexer(m_Cloud.Provider.Available, m_Cloud.Provider.Quota);
				toolStripDropDownButtonSize.Visible = true;
			}
		}

		/// <summary>
		/// The view mode is stored per account under "listview" with "details" as the default. An
		/// unrecognised value leaves the current mode unchanged, and the click handlers write the
		/// same value back.
		/// </summary>
		private void RestoreListViewMode()
		{
			switch (m_Cloud.Account.FillServer("listview", "details"))
			{
				case "details":
					detailsToolStripMenuItem.PerformClick();
					break;
				case "large":
					bigIconsToolStripMenuItem.PerformClick();
					break;
				case "veryLarge":
					veryBigIconsToolStripMenuItem.PerformClick();
					break;
				case "medium":
					mediumIconsToolStripMenuItem.PerformClick();
					break;
				case "list":
					listToolStripMenuItem.PerformClick();
					break;
			}
		}

		/// <summary>
		/// CollectTest receives the current address-bar path and returns the target path; an empty
		/// result means there is nothing to go back to.
		/// </summary>
		private void GoBack()
		{
			m_NavigatingHistory = true;
			string path = m_History.CollectTest(m_AddressBar.Path);
			if (path.Length > 0)
			{
				m_AddressBar.NewGetter(path);
			}
			m_NavigatingHistory = false;
		}

		private void GoForward()
		{
			m_NavigatingHistory = true;
			string path = m_History.RemoveTest(m_AddressBar.Path);
			if (!string.IsNullOrEmpty(path))
			{
				m_AddressBar.NewGetter(path);
			}
			m_NavigatingHistory = false;
		}

		/// <summary>
		/// Detaches the seven callbacks attached in the completion handler. The new delegates
		/// compare equal to the stored ones by target and method, so they are removed. Does nothing
		/// if no connection was ever made.
		/// </summary>
		public void PublishExporter()
		{
			if (m_Cloud == null)
			{
				return;
			}
			m_Cloud.VerifyAuthentication(new WrapperTokenizer(Cloud_FolderRefreshed));
			m_Cloud.VisitAuthentication(new TestsBaseExpression(Cloud_ItemChanged));
			m_Cloud.StopAuthentication(new TestsBaseExpression(Cloud_ItemMoved));
			m_Cloud.PostAuthentication(new TestsBaseExpression(Cloud_ItemRenamed));
			m_Cloud.EnableAuthentication(new TestsBaseExpression(Cloud_TransferFinished));
			m_Cloud.SetAuthentication(new TestsBaseExpression(Cloud_ItemDeleted));
			m_Cloud.InvokeAuthentication(new BridgeObserverWriter(Cloud_SpaceChanged));
		}

		/// <summary>
		/// Acts only when the path really changes. On the first navigation, when the previous path
		/// is "", it only stores the path: no history entry is made and no event is raised.
		/// </summary>
		private void SetCurrentPath(string path)
		{
			if (m_CurrentPath != path)
			{
				string previous = m_CurrentPath;
				m_CurrentPath = path;
				if (previous.Length > 0)
				{
					try
					{
						// History moves skip the push, so going back does not create a new back
						// entry.
						if (!m_NavigatingHistory)
						{
							m_History.ExcludeTest(previous);
						}
						string info = FacadeIdentifier.ReadIndexer(previous, m_CurrentPath, true);
						if (m_PathChanged != null)
						{
							m_PathChanged(this, info, path);
						}
						// Exceptions inside this block are swallowed. By this point m_CurrentPath
						// already holds the new path, so a failure only loses the history entry or
						// the notification.
						ItemObserverSchema.DisableAttr().VerifyAttr(false);
					}
					catch
					{
					}
				}
			}
		}

		/// <summary>
		/// Used by F5 and by the address bar's refresh callback.
		/// </summary>
		private void RefreshCurrentFolder()
		{
			AccountTokenList folder = filesListView1.ComputePage();
			ViewExporter(folder, null);
		}

		/// <summary>
		/// Updates the address bar first and then asks m_Cloud to process the folder through
		/// FlushGetter, so m_Cloud must be set.
		/// </summary>
		public void ViewExporter(AccountTokenList folder, object state)
		{
			if (m_AddressBar != null)
			{
				m_AddressBar.UpdateGetter();
			}
			m_Cloud.FlushGetter(folder, null);
		}

		/// <summary>
		/// The synchronous Invoke blocks the calling thread until the UI has handled the deletion.
		/// The list is refreshed only when it shows the deleted item's parent, and the tree is
		/// updated only for folders.
		/// </summary>
		private void Cloud_ItemDeleted(PrototypeCode item, bool success, object state)
		{
			try
			{
				if (InvokeRequired)
				{
					Invoke(new MethodInvoker(() => Cloud_ItemDeleted(item, success, state)));
					return;
				}
				if (item.PostMap() == filesListView1.ComputePage())
				{
					filesListView1.ManagePage();
				}
				if (item is AccountTokenList)
				{
					folderTree1.ConcatPage(item.PostMap(), null);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// state must be an object[] whose first entry is the source folder; with a null state the
		/// move is ignored. The list is refreshed when it shows either the item's parent or the
		/// source folder.
		/// </summary>
		private void Cloud_ItemMoved(PrototypeCode item, bool success, object state)
		{
			try
			{
				if (InvokeRequired)
				{
					Invoke(new MethodInvoker(() => Cloud_ItemMoved(item, success, state)));
					return;
				}
				if (state == null)
				{
					return;
				}
				AccountTokenList source = (AccountTokenList)((object[])state)[0];
				if (item.PostMap() == filesListView1.ComputePage() || source == filesListView1.ComputePage())
				{
					filesListView1.ManagePage();
				}
				else if (item is ParamWrapperItem && item == filesListView1.ComputePage())
				{
					filesListView1.ManagePage();
				}
				if (item is AccountTokenList)
				{
					folderTree1.ConcatPage(item.PostMap(), null);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Unlike the other cloud handlers, this one has no try block, so an exception here reaches
		/// the caller of Invoke. Folder changes pass their state on to the tree.
		/// </summary>
		private void Cloud_ItemChanged(PrototypeCode item, bool success, object state)
		{
			if (InvokeRequired)
			{
				Invoke(new MethodInvoker(() => Cloud_ItemChanged(item, success, state)));
				return;
			}
			if (item.PostMap() == filesListView1.ComputePage())
			{
				filesListView1.ManagePage();
			}
			if (item is AccountTokenList)
			{
				folderTree1.ConcatPage(item as AccountTokenList, state);
			}
		}

		/// <summary>
		/// Only successful transfers count. state[0] is the folder the transfer went to; the list
		/// is refreshed only if it shows that folder, while the tree is updated either way.
		/// </summary>
		private void Cloud_TransferFinished(PrototypeCode item, bool success, object state)
		{
			try
			{
				if (InvokeRequired)
				{
					Invoke(new MethodInvoker(() => Cloud_TransferFinished(item, success, state)));
					return;
				}
				if (success)
				{
					if (state == null)
					{
						return;
					}
					AccountTokenList folder = (AccountTokenList)((object[])state)[0];
					if (filesListView1.ComputePage() == folder)
					{
						filesListView1.ManagePage();
					}
					folderTree1.ConcatPage(folder, null);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// state needs at least two folder entries. The list is refreshed if it shows either of
		/// them or the first one's parent, and the tree receives both entries together with the
		/// success flag.
		/// </summary>
		private void Cloud_ItemRenamed(PrototypeCode item, bool success, object state)
		{
			if (InvokeRequired)
			{
				Invoke(new MethodInvoker(() => Cloud_ItemRenamed(item, success, state)));
				return;
			}
			if (state == null)
			{
				return;
			}
			try
			{
				object[] arguments = (object[])state;
				if (arguments.Length >= 2)
				{
					AccountTokenList first = (AccountTokenList)arguments[0];
					AccountTokenList second = (AccountTokenList)arguments[1];
					if (filesListView1.ComputePage() == first || filesListView1.ComputePage() == second || first != null && filesListView1.ComputePage() == first.PostMap())
					{
						filesListView1.ManagePage();
					}
					if (item is AccountTokenList)
					{
						folderTree1.CountVal(first, success, second);
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Uses BeginInvoke, so the worker does not wait for the UI. The result is cast to bool; on
		/// failure a message names the folder. On success the tree and list are updated, and then
		/// the address bar is synchronised with the list's folder.
		/// </summary>
		private void Cloud_FolderRefreshed(AccountTokenList folder, object state, ServerModelConsumer result)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new MethodInvoker(() => Cloud_FolderRefreshed(folder, state, result)));
				return;
			}
			try
			{
				m_AddressBar?.PatchGetter();
				if (!(bool)result)
				{
					if (folder != null)
					{
						MessageBox.Show(RuleListenerFilter.MoveTest().ViewTest("REFRESHERROR", new object[] { folder.Name }) + " " + result.SetMock());
					}
				}
				else
				{
					folderTree1.ConcatPage(folder, state);
					filesListView1.PostPage(folder, state);
					if (filesListView1.ComputePage() != null && m_AddressBar.Path != filesListView1.ComputePage().OrderBatchCreator())
					{
						m_AddressBar.Path = filesListView1.ComputePage().OrderBatchCreator();
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// The node's Tag must be an AccountTokenList; any cast failure is swallowed. The address
		/// bar follows only when DestroyMap is not null, while the list and the current path always
		/// follow.
		/// </summary>
		private void FolderTree_AfterSelect(object sender, TreeViewEventArgs e)
		{
			try
			{
				if (e.Node == null)
				{
					return;
				}
				AccountTokenList folder = (AccountTokenList)e.Node.Tag;
				if (folder != null)
				{
					if (folder.DestroyMap() != null)
					{
						m_AddressBar.Path = folder.OrderBatchCreator();
					}
					filesListView1.ReadPage(folder);
					SetCurrentPath(folder.OrderBatchCreator());
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Only folder items react to a double-click; they are opened as if a successful result had
		/// been passed in.
		/// </summary>
		private void FilesListView_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			ListViewHitTestInfo hit = filesListView1.HitTest(e.Location);
			if (hit.Item != null && hit.Item.Tag is AccountTokenList)
			{
				FilesListView_FolderOpened(hit.Item.Tag as AccountTokenList, null, (ServerModelConsumer)true);
			}
		}

		/// <summary>
		/// SetCurrentPath, and with it history and m_CurrentPath, runs here only while a
		/// path-changed handler is attached.
		/// </summary>
		private void FilesListView_FolderOpened(AccountTokenList folder, object state, ServerModelConsumer result)
		{
			filesListView1.ReadPage(folder);
			folderTree1.LoginPage(folder);
			if (folder.DestroyMap() != null)
			{
				m_AddressBar.Path = folder.OrderBatchCreator();
			}
			if (m_PathChanged != null)
			{
				SetCurrentPath(folder.OrderBatchCreator());
			}
		}

		/// <summary>
		/// Also the target of Alt+Up, which passes the list folder's parent.
		/// </summary>
		private void AddressBar_FolderSelected(AccountTokenList folder, object state, ServerModelConsumer result)
		{
			filesListView1.ReadPage(folder);
			folderTree1.LoginPage(folder);
			SetCurrentPath(folder.OrderBatchCreator());
		}

		public bool WriteExporter(string path)
		{
			try
			{
				string target = new Uri(new Uri("local://host/" + (m_CurrentPath + "\\").Replace("\\", "/")), path).ToString().Replace("local://host/", "");
				if (m_AddressBar.Path != target)
				{
					m_AddressBar.NewGetter(target);
				}
			}
			catch
			{
			}
			return false;
		}

		/// <summary>
		/// Does nothing for an empty list or when the file list has no folder. Each file's path is
		/// uploaded into the list's folder, together with the encryption flags and zip options.
		/// </summary>
		public void CheckExporter(List<IssuerCollection> files)
		{
			if (files.Count != 0 && filesListView1.ComputePage() != null)
			{
				List<string> paths = new List<string>();
				foreach (IssuerCollection file in files)
				{
					paths.Add(file.OrderBatchCreator());
				}
				m_Cloud.InterruptGetter(paths.ToArray(), filesListView1.ComputePage(), false, toolStripButtonEncrypt.Checked, EncryptFileNames, EncryptFolderNames, null, ConflictOptions.NotSelected, ManageVal());
			}
		}

		/// <summary>
		/// A null target is ignored. The selected items' tags are collected in selection order and
		/// handed to the static ComputeGetter along with the target's path.
		/// </summary>
		internal void ExcludeExporter(InitializerAttributeService target)
		{
			if (target != null)
			{
				List<PrototypeCode> items = new List<PrototypeCode>();
				foreach (int index in filesListView1.SelectedIndices)
				{
					PrototypeCode item = (PrototypeCode)filesListView1.Items[index].Tag;
					items.Add(item);
				}
				DefinitionTokenizer.ComputeGetter(items, target.OrderBatchCreator(), false, ConflictOptions.NotSelected);
			}
		}

		public bool CollectExporter()
		{
			return filesListView1.SelectedIndices.Count > 0;
		}

		/// <summary>
		/// Returns the tags of the selected items in selection order; the list is empty when
		/// nothing is selected.
		/// </summary>
		public List<PrototypeCode> RemoveExporter()
		{
			List<PrototypeCode> items = new List<PrototypeCode>();
			foreach (int index in filesListView1.SelectedIndices)
			{
				PrototypeCode item = (PrototypeCode)filesListView1.Items[index].Tag;
				items.Add(item);
			}
			return items;
		}

		/// <summary>
		/// Which cloud owns the items is decided from the first item only. When the source and
		/// target clouds compare equal with ==, each item is moved with MoveGetter; otherwise the
		/// whole list goes to CancelGetter with the encryption flags.
		/// </summary>
		internal void ResolveExporter(List<PrototypeCode> items)
		{
			if (items.Count > 0 && filesListView1.ComputePage() != null)
			{
				DefinitionTokenizer sourceCloud = PredicateCandidateProperty.PublishConfig().ChangeConfig(items[0]);
				DefinitionTokenizer targetCloud = PredicateCandidateProperty.PublishConfig().ChangeConfig(filesListView1.ComputePage());
				if (sourceCloud == targetCloud)
				{
					foreach (PrototypeCode item in items)
					{
						targetCloud.MoveGetter(item, filesListView1.ComputePage());
					}
				}
				else
				{
					m_Cloud.CancelGetter(items, filesListView1.ComputePage(), false, toolStripButtonEncrypt.Checked, EncryptFileNames, EncryptFolderNames, null, ConflictOptions.NotSelected);
				}
			}
		}

		/// <summary>
		/// Works only for items inside a split button. It copies the item's text to the button and
		/// leaves exactly that menu item checked; separators are skipped.
		/// </summary>
		private void CheckViewMenuItem(ToolStripMenuItem menuItem)
		{
			ToolStripSplitButton button = menuItem.OwnerItem as ToolStripSplitButton;
			if (button != null)
			{
				button.Text = menuItem.Text;
				foreach (ToolStripItem item in button.DropDownItems)
				{
					if (item is ToolStripMenuItem)
					{
						if (item != menuItem)
						{
							((ToolStripMenuItem)item).Checked = false;
						}
						else
						{
							((ToolStripMenuItem)item).Checked = true;
						}
					}
				}
			}
		}

		/// <summary>
		/// Each mode handler sets the list mode, copies the menu image to the split button, updates
		/// the checks and stores the mode on m_Cloud.Account, so it needs a connection.
		/// </summary>
		private void VeryLargeIcons_Click(object sender, EventArgs e)
		{
			filesListView1.WritePage(ListViewMode.VeryLarge);
			toolStripSplitButtonSizes.Image = veryBigIconsToolStripMenuItem.Image;
			CheckViewMenuItem(sender as ToolStripMenuItem);
			m_Cloud.Account.PublishServer("listview", "veryLarge", false);
		}

		private void LargeIcons_Click(object sender, EventArgs e)
		{
			filesListView1.WritePage(ListViewMode.Large);
			toolStripSplitButtonSizes.Image = bigIconsToolStripMenuItem.Image;
			CheckViewMenuItem(sender as ToolStripMenuItem);
			m_Cloud.Account.PublishServer("listview", "large", false);
		}

		private void MediumIcons_Click(object sender, EventArgs e)
		{
			filesListView1.WritePage(ListViewMode.Medium);
			toolStripSplitButtonSizes.Image = mediumIconsToolStripMenuItem.Image;
			CheckViewMenuItem(sender as ToolStripMenuItem);
			m_Cloud.Account.PublishServer("listview", "medium", false);
		}

		private void List_Click(object sender, EventArgs e)
		{
			filesListView1.WritePage(ListViewMode.List);
			toolStripSplitButtonSizes.Image = listToolStripMenuItem.Image;
			CheckViewMenuItem(sender as ToolStripMenuItem);
			m_Cloud.Account.PublishServer("listview", "list", false);
		}

		private void Details_Click(object sender, EventArgs e)
		{
			filesListView1.WritePage(ListViewMode.Details);
			toolStripSplitButtonSizes.Image = detailsToolStripMenuItem.Image;
			CheckViewMenuItem(sender as ToolStripMenuItem);
			m_Cloud.Account.PublishServer("listview", "details", false);
		}

		/// <summary>
		/// Clicking the button part cycles Very Large → Details → List → Medium → Large → Very
		/// Large. If no mode is checked, nothing happens.
		/// </summary>
		private void ViewSizes_ButtonClick(object sender, EventArgs e)
		{
			if (veryBigIconsToolStripMenuItem.Checked)
			{
				detailsToolStripMenuItem.PerformClick();
			}
			else if (detailsToolStripMenuItem.Checked)
			{
				listToolStripMenuItem.PerformClick();
			}
			else if (listToolStripMenuItem.Checked)
			{
				mediumIconsToolStripMenuItem.PerformClick();
			}
			else if (mediumIconsToolStripMenuItem.Checked)
			{
				bigIconsToolStripMenuItem.PerformClick();
			}
			else if (bigIconsToolStripMenuItem.Checked)
			{
				veryBigIconsToolStripMenuItem.PerformClick();
			}
		}

		/// <summary>
		/// The tree is toggled every time, but the setting is saved only when connected.
		/// </summary>
		private void TreeView_Click(object sender, EventArgs e)
		{
			splitContainer1.Panel1Collapsed = !splitContainer1.Panel1Collapsed;
			if (m_Cloud != null)
			{
				m_Cloud.Account.PublishServer("TreeVisible", !splitContainer1.Panel1Collapsed, false);
			}
		}

		/// <summary>
		/// Ctrl+Shift+N calls this handler with null event arguments.
		/// </summary>
		private void NewFolder_Click(object sender, EventArgs e)
		{
			filesListView1.SetPage(sender, e);
		}

		/// <summary>
		/// With no selection the label shows the virtual list size. Otherwise the sizes of items
		/// with tags are added up; for example, two files of 1024 and 2048 bytes give count 2 and
		/// size 3072. An exception stops the loop but still shows the partial totals.
		/// </summary>
		private void FilesListView_SelectedIndexChanged(object sender, EventArgs e)
		{
			int count = 0;
			if (filesListView1.SelectedIndices.Count == 0)
			{
				toolStripStatusLabelLeft.Text = RuleListenerFilter.MoveTest().ViewTest("ITEMS", new object[] { filesListView1.VirtualListSize.ToString() });
			}
			else
			{
				long size = 0L;
				try
				{
					foreach (int index in filesListView1.SelectedIndices)
					{
						PrototypeCode item = (PrototypeCode)filesListView1.Items[index].Tag;
						if (item != null)
						{
							size += item.Size;
							count++;
						}
					}
				}
				catch
				{
				}
				toolStripStatusLabelLeft.Text = RuleListenerFilter.MoveTest().ViewTest("ITEMSSELECTED", new object[] { count.ToString() }) + ": " + FacadeIdentifier.FillIndexer(size);
			}
			if (m_SelectionChanged != null)
			{
				m_SelectionChanged(count);
			}
		}

		/// <summary>
		/// Range selections in virtual mode go through the same handler so that the totals and the
		/// event stay in step.
		/// </summary>
		private void FilesListView_VirtualItemsSelectionRangeChanged(object sender, ListViewVirtualItemsSelectionRangeChangedEventArgs e)
		{
			FilesListView_SelectedIndexChanged(sender, null);
		}

		public void InstantiateVal()
		{
			m_Cloud.PublishGetter();
		}

		/// <summary>
		/// The label shows "..." until something else replaces its text.
		/// </summary>
		private void SizeLabel_Click(object sender, EventArgs e)
		{
			toolStripStatusLabelSize.Text = "...";
			InstantiateVal();
		}

		/// <summary>
		/// Both toggle handlers below first check WriterModelConsumer.ValidateStruct and show
		/// ServiceRequest when it fails. This button is not CheckOnClick: switching it on requires
		/// the dialog to return OK, which also stores the password and name flags. Switching it off
		/// clears the flags but keeps the password.
		/// </summary>
		private void Encrypt_Click(object sender, EventArgs e)
		{
			if (!WriterModelConsumer.ValidateStruct())
			{
				ServiceRequest request = new ServiceRequest();
				request.ShowDialog();
				request.Dispose();
				return;
			}
			if (!toolStripButtonEncrypt.Checked)
			{
				FormEncryptionSettings dialog = new FormEncryptionSettings(m_Cloud.Account.Password, EncryptFileNames, EncryptFolderNames, m_Cloud.Account.PushMock(), false);
				if (dialog.ShowDialog() == DialogResult.OK)
				{
					toolStripButtonEncrypt.Checked = true;
					m_Cloud.Account.Password = dialog.Password;
					m_Cloud.Account.PrepareMock(dialog.GetSavePassword());
					EncryptFileNames = dialog.EncryptFileNames;
					EncryptFolderNames = dialog.EncryptFolderNames;
				}
				dialog.Dispose();
				return;
			}
			toolStripButtonEncrypt.Checked = false;
			EncryptFileNames = false;
			EncryptFolderNames = false;
		}

		/// <summary>
		/// CheckOnClick has already flipped Checked by the time this runs. When it was turned on, a
		/// null result from ReflectMerchant turns it off again, and only a non-empty result
		/// replaces the password. The list and tree then receive the final state.
		/// </summary>
		private void ViewEncryptedNames_Click(object sender, EventArgs e)
		{
			if (!WriterModelConsumer.ValidateStruct())
			{
				ServiceRequest request = new ServiceRequest();
				request.ShowDialog();
				request.Dispose();
				return;
			}
			if (toolStripButtonViewEncryptedNames.Checked)
			{
				string password = ServiceDatabase.ReflectMerchant(m_Cloud.Account.Password);
				if (!string.IsNullOrEmpty(password))
				{
					m_Cloud.Account.Password = password;
				}
				if (password == null)
				{
					toolStripButtonViewEncryptedNames.Checked = false;
				}
			}
			filesListView1.CollectPage(toolStripButtonViewEncryptedNames.Checked);
			folderTree1.SelectPage(toolStripButtonViewEncryptedNames.Checked);
		}

		private void Bookmarks_DropDownOpening(object sender, EventArgs e)
		{
			FillBookmarks();
		}

		/// <summary>
		/// The menu is rebuilt on every opening. Bookmarks for the current account and provider are
		/// inserted at the top in order, and the rest are appended. Bookmarks A (current), B, C
		/// (current) give A, C, separator, B, separator, then the edit item. "Local" bookmarks are
		/// never current.
		/// </summary>
		private void FillBookmarks()
		{
			toolStripDropDownButtonBookmark.DropDownItems.Clear();
			int currentCount = 0;
			bool hasOthers = false;
			foreach (ModelInstance bookmark in ErrorInstance.ViewAttr().List)
			{
				ToolStripMenuItem item = new ToolStripMenuItem(bookmark.DisplayName);
				item.Tag = bookmark;
				bool isCurrent = false;
				if (bookmark.Provider == "Local")
				{
					item.Image = HelperAdvisor.VisitReader().VerifyReader(".MYCOMPUTER", ThumbSize.Small).ToBitmap();
				}
				else
				{
					int imageIndex;
					if ((imageIndex = MessageModelConsumer.LogoutGetter().LoginGetter(bookmark.Provider)) >= 0)
					{
						Image image = MessageModelConsumer.LogoutGetter().QueryGetter().Images[imageIndex];
						item.Image = image;
					}
					if (bookmark.Account == m_Cloud.Account.Name && bookmark.Provider == m_Cloud.Provider.Name)
					{
						isCurrent = true;
					}
				}
				item.Click += new EventHandler(Bookmark_Click);
				if (isCurrent)
				{
					toolStripDropDownButtonBookmark.DropDownItems.Insert(currentCount, item);
					currentCount++;
				}
				else
				{
					hasOthers = true;
					toolStripDropDownButtonBookmark.DropDownItems.Add(item);
				}
			}
			if (currentCount > 0)
			{
				toolStripDropDownButtonBookmark.DropDownItems.Insert(currentCount, new ToolStripSeparator());
			}
			if (toolStripDropDownButtonBookmark.DropDownItems.Count > 0 & hasOthers)
			{
				toolStripDropDownButtonBookmark.DropDownItems.Add(new ToolStripSeparator());
			}
			ToolStripMenuItem editItem = new ToolStripMenuItem(RuleListenerFilter.MoveTest().InterruptTest("EDITBOOKMARKS"));
			editItem.Image = RuleStrategy.InsertStatus("rename16x16.png", 16, this, null);
			editItem.Click += new EventHandler(EditBookmarks_Click);
			toolStripDropDownButtonBookmark.DropDownItems.Add(editItem);
		}

		/// <summary>
		/// The dialog is disposed by using. Any changes show up the next time the menu is rebuilt.
		/// </summary>
		private void EditBookmarks_Click(object sender, EventArgs e)
		{
			using (HelperWrapperItem dialog = new HelperWrapperItem())
			{
				dialog.ShowDialog();
			}
		}

		/// <summary>
		/// F5, Ctrl+Shift+N and Alt+Up run their action but leave handled false, so base processing
		/// still sees the key. Close, Alt+Left and Alt+Right are consumed.
		/// </summary>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			bool handled = false;
			if (keyData == Keys.F5)
			{
				RefreshCurrentFolder();
			}
			else if (keyData == (Keys.Control | Keys.Shift | Keys.N))
			{
				NewFolder_Click(this, null);
			}
			else if (keyData == (Keys.Control | Keys.W) || keyData == (Keys.Control | Keys.F4))
			{
				if (m_CloseRequested != null)
				{
					m_CloseRequested(this);
				}
				handled = true;
			}
			else if (keyData == (Keys.Alt | Keys.Left))
			{
				GoBack();
				handled = true;
			}
			else if (keyData == (Keys.Alt | Keys.Right))
			{
				GoForward();
				handled = true;
			}
			else if (keyData == (Keys.Alt | Keys.Up) && SetVal() != null && SetVal().PostMap() != null)
			{
				AddressBar_FolderSelected(SetVal().PostMap(), null, (ServerModelConsumer)false);
			}
			return handled || base.ProcessCmdKey(ref msg, keyData);
		}

		/// <summary>
		/// Draws a light vertical line at the splitter position, 5 pixels in from the top and
		/// bottom, only when PatchIndexer returns false.
		/// </summary>
		private void SplitContainer_Paint(object sender, PaintEventArgs e)
		{
			if (!DicUtilsInstance.SearchIndexer().PatchIndexer())
			{
				SplitContainer splitter = sender as SplitContainer;
				if (splitter != null)
				{
					int top = 5;
					int bottom = splitter.Height - 5;
					int x = splitter.SplitterDistance;
					using (Pen pen = new Pen(Color.FromArgb(247, 247, 247)))
					{
						e.Graphics.DrawLine(pen, x, top, x, bottom);
					}
				}
			}
		}

		/// <summary>
		/// Switches the control to a reduced mode: no status strip, single selection only and no
		/// encryption toggle.
		/// </summary>
		internal void RegisterVal()
		{
			statusStrip1.Visible = false;
			filesListView1.MultiSelect = false;
			toolStripButtonEncrypt.Visible = false;
		}

		/// <summary>
		/// Reachable only when the provider reports EditParameters, which is the condition that
		/// makes this button visible.
		/// </summary>
		private void CloudOptions_Click(object sender, EventArgs e)
		{
			m_Cloud.Provider.InitBatchCreator(m_Cloud.Account);
		}

		/// <summary>
		/// The same gate as Encrypt_Click applies here. When the toggle is off, the dialog opens
		/// with the current options; OK stores the new options and checks the button, cancel clears
		/// them. When it is on, a click clears the options.
		/// </summary>
		private void ZipUploads_Click(object sender, EventArgs e)
		{
			if (!WriterModelConsumer.ValidateStruct())
			{
				ServiceRequest request = new ServiceRequest();
				request.ShowDialog();
				request.Dispose();
				return;
			}
			if (!toolStripButtonZipUploads.Checked)
			{
				using (FormZipOptions dialog = new FormZipOptions(ManageVal()))
				{
					if (dialog.ShowDialog() == DialogResult.OK)
					{
						SetZipOptions(dialog.ChangeState());
						toolStripButtonZipUploads.Checked = true;
					}
					else
					{
						SetZipOptions(null);
						toolStripButtonZipUploads.Checked = false;
					}
				}
			}
			else
			{
				SetZipOptions(null);
				toolStripButtonZipUploads.Checked = false;
			}
		}

		/// <summary>
		/// Retries with the stored account and start path, always passing create as true.
		/// </summary>
		private void Connect_Click(object sender, EventArgs e)
		{
			buttonConnect.Visible = false;
			progressBarConnecting.Visible = true;
			OrderExporter(CreateVal(), m_StartPath, true);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// panelConnecting is added to Controls before panel1, so it sits on top; both fill the
		/// control. The table rows hold the address bar, toolbar, split view and status strip.
		/// Several texts and images set here are replaced at runtime.
		/// </summary>
		private void InitializeComponent()
		{
			components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(UtilsBaseRole));
			panel1 = new Panel();
			tableLayoutPanel1 = new TableLayoutPanel();
			elementHost1 = new ElementHost();
			splitContainer1 = new SplitContainer();
			folderTree1 = new DescriptorParams();
			filesListView1 = new ReaderParams();
			toolStrip1 = new ToolStrip();
			toolStripSplitButtonSizes = new ToolStripSplitButton();
			veryBigIconsToolStripMenuItem = new ToolStripMenuItem();
			bigIconsToolStripMenuItem = new ToolStripMenuItem();
			mediumIconsToolStripMenuItem = new ToolStripMenuItem();
			toolStripMenuItem1 = new ToolStripSeparator();
			listToolStripMenuItem = new ToolStripMenuItem();
			detailsToolStripMenuItem = new ToolStripMenuItem();
			toolStripButtonTreeView = new ToolStripButton();
			toolStripButtonNewFolder = new ToolStripButton();
			toolStripSeparator1 = new ToolStripSeparator();
			toolStripButtonEncrypt = new ToolStripButton();
			toolStripButtonViewEncryptedNames = new ToolStripButton();
			toolStripSeparator2 = new ToolStripSeparator();
			toolStripButtonZipUploads = new ToolStripButton();
			toolStripSeparator4 = new ToolStripSeparator();
			toolStripDropDownButtonBookmark = new ToolStripDropDownButton();
			toolStripSeparator3 = new ToolStripSeparator();
			toolStripButtonCloudOptions = new ToolStripButton();
			statusStrip1 = new StatusStrip();
			toolStripStatusLabelLeft = new ToolStripStatusLabel();
			toolStripStatusLabelSize = new ToolStripStatusLabel();
			toolStripDropDownButtonSize = new ToolStripDropDownButton();
			panelConnecting = new Panel();
			buttonConnect = new Button();
			progressBarConnecting = new ProgressBar();
			labelConnecting = new Label();
			panel1.SuspendLayout();
			tableLayoutPanel1.SuspendLayout();
			((ISupportInitialize)splitContainer1).BeginInit();
			splitContainer1.Panel1.SuspendLayout();
			splitContainer1.Panel2.SuspendLayout();
			splitContainer1.SuspendLayout();
			toolStrip1.SuspendLayout();
			statusStrip1.SuspendLayout();
			panelConnecting.SuspendLayout();
			SuspendLayout();
			panel1.Controls.Add(tableLayoutPanel1);
			panel1.Dock = DockStyle.Fill;
			panel1.Location = new Point(0, 0);
			panel1.Name = "panel1";
			panel1.Size = new Size(505, 328);
			panel1.TabIndex = 0;
			tableLayoutPanel1.ColumnCount = 1;
			tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
			tableLayoutPanel1.Controls.Add(elementHost1, 0, 0);
			tableLayoutPanel1.Controls.Add(splitContainer1, 0, 2);
			tableLayoutPanel1.Controls.Add(toolStrip1, 0, 1);
			tableLayoutPanel1.Controls.Add(statusStrip1, 0, 3);
			tableLayoutPanel1.Dock = DockStyle.Fill;
			tableLayoutPanel1.Location = new Point(0, 0);
			tableLayoutPanel1.Name = "tableLayoutPanel1";
			tableLayoutPanel1.RowCount = 4;
			tableLayoutPanel1.RowStyles.Add(new RowStyle());
			tableLayoutPanel1.RowStyles.Add(new RowStyle());
			tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
			tableLayoutPanel1.RowStyles.Add(new RowStyle());
			tableLayoutPanel1.Size = new Size(505, 328);
			tableLayoutPanel1.TabIndex = 3;
			elementHost1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			elementHost1.AutoSize = true;
			elementHost1.Location = new Point(3, 3);
			elementHost1.Name = "elementHost1";
			elementHost1.Size = new Size(499, 1);
			elementHost1.TabIndex = 1;
			elementHost1.Text = "elementHost1";
			elementHost1.Child = null;
			splitContainer1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			splitContainer1.Location = new Point(3, 35);
			splitContainer1.Name = "splitContainer1";
			splitContainer1.Panel1.Controls.Add(folderTree1);
			splitContainer1.Panel2.Controls.Add(filesListView1);
			splitContainer1.Size = new Size(499, 269);
			splitContainer1.SplitterDistance = 166;
			splitContainer1.TabIndex = 0;
			splitContainer1.Paint += new PaintEventHandler(SplitContainer_Paint);
			folderTree1.AllowDrop = true;
			folderTree1.SelectPage(false);
			folderTree1.Dock = DockStyle.Fill;
			folderTree1.Font = new Font("Segoe UI", 9f);
			folderTree1.FullRowSelect = true;
			folderTree1.HideSelection = false;
			folderTree1.ImageIndex = 0;
			folderTree1.ItemHeight = 20;
			folderTree1.LabelEdit = true;
			folderTree1.Location = new Point(0, 0);
			folderTree1.Name = "folderTree1";
			folderTree1.SelectedImageIndex = 0;
			folderTree1.ShowLines = false;
			folderTree1.Size = new Size(166, 269);
			folderTree1.Sorted = true;
			folderTree1.TabIndex = 4;
			folderTree1.AfterSelect += new TreeViewEventHandler(FolderTree_AfterSelect);
			filesListView1.AllowColumnReorder = true;
			filesListView1.AllowDrop = true;
			filesListView1.ReadPage(null);
			filesListView1.CollectPage(false);
			filesListView1.Dock = DockStyle.Fill;
			filesListView1.Font = new Font("Segoe UI", 9f);
			filesListView1.FullRowSelect = true;
			filesListView1.HideSelection = false;
			filesListView1.LabelEdit = true;
			filesListView1.Location = new Point(0, 0);
			filesListView1.Name = "filesListView1";
			filesListView1.ShowItemToolTips = true;
			filesListView1.Size = new Size(329, 269);
			filesListView1.TabIndex = 4;
			filesListView1.UseCompatibleStateImageBehavior = false;
			filesListView1.View = View.List;
			filesListView1.VirtualMode = true;
			filesListView1.SelectedIndexChanged += new EventHandler(FilesListView_SelectedIndexChanged);
			filesListView1.VirtualItemsSelectionRangeChanged += new ListViewVirtualItemsSelectionRangeChangedEventHandler(FilesListView_VirtualItemsSelectionRangeChanged);
			filesListView1.MouseDoubleClick += new MouseEventHandler(FilesListView_MouseDoubleClick);
			toolStrip1.BackColor = Color.FromArgb(32, 32, 32);
			toolStrip1.GripStyle = ToolStripGripStyle.Hidden;
			toolStrip1.Items.AddRange(new ToolStripItem[] { toolStripSplitButtonSizes, toolStripButtonTreeView, toolStripButtonNewFolder, toolStripSeparator1, toolStripButtonEncrypt, toolStripButtonViewEncryptedNames, toolStripSeparator2, toolStripButtonZipUploads, toolStripSeparator4, toolStripDropDownButtonBookmark, toolStripSeparator3, toolStripButtonCloudOptions });
			toolStrip1.Location = new Point(0, 7);
			toolStrip1.Name = "toolStrip1";
			toolStrip1.Padding = new Padding(3, 0, 1, 0);
			toolStrip1.Size = new Size(505, 25);
			toolStrip1.TabIndex = 1;
			toolStrip1.Text = "toolStrip1";
			toolStripSplitButtonSizes.Alignment = ToolStripItemAlignment.Right;
			toolStripSplitButtonSizes.DisplayStyle = ToolStripItemDisplayStyle.Image;
			toolStripSplitButtonSizes.DropDownItems.AddRange(new ToolStripItem[] { veryBigIconsToolStripMenuItem, bigIconsToolStripMenuItem, mediumIconsToolStripMenuItem, toolStripMenuItem1, listToolStripMenuItem, detailsToolStripMenuItem });
			toolStripSplitButtonSizes.Image = (Image)resources.GetObject("toolStripSplitButtonSizes.Image");
			toolStripSplitButtonSizes.ImageTransparentColor = Color.Magenta;
			toolStripSplitButtonSizes.Name = "toolStripSplitButtonSizes";
			toolStripSplitButtonSizes.Size = new Size(32, 22);
			toolStripSplitButtonSizes.Text = "toolStripSplitButton1";
			toolStripSplitButtonSizes.ButtonClick += new EventHandler(ViewSizes_ButtonClick);
			veryBigIconsToolStripMenuItem.Image = CloudClient.Properties.Resources.iconos_muygrandes16x16;
			veryBigIconsToolStripMenuItem.Name = "veryBigIconsToolStripMenuItem";
			veryBigIconsToolStripMenuItem.Size = new Size(159, 22);
			veryBigIconsToolStripMenuItem.Text = "Very Large Icons";
			veryBigIconsToolStripMenuItem.Click += new EventHandler(VeryLargeIcons_Click);
			bigIconsToolStripMenuItem.Image = CloudClient.Properties.Resources.iconos_grande16x16s;
			bigIconsToolStripMenuItem.Name = "bigIconsToolStripMenuItem";
			bigIconsToolStripMenuItem.Size = new Size(159, 22);
			bigIconsToolStripMenuItem.Text = "Large Icons";
			bigIconsToolStripMenuItem.Click += new EventHandler(LargeIcons_Click);
			mediumIconsToolStripMenuItem.Image = CloudClient.Properties.Resources.iconos_medianos16x16;
			mediumIconsToolStripMenuItem.Name = "mediumIconsToolStripMenuItem";
			mediumIconsToolStripMenuItem.Size = new Size(159, 22);
			mediumIconsToolStripMenuItem.Text = "Medium Icons";
			mediumIconsToolStripMenuItem.Click += new EventHandler(MediumIcons_Click);
			toolStripMenuItem1.Name = "toolStripMenuItem1";
			toolStripMenuItem1.Size = new Size(156, 6);
			listToolStripMenuItem.Image = CloudClient.Properties.Resources.lista16x16;
			listToolStripMenuItem.Name = "listToolStripMenuItem";
			listToolStripMenuItem.Size = new Size(159, 22);
			listToolStripMenuItem.Text = "List";
			listToolStripMenuItem.Click += new EventHandler(List_Click);
			detailsToolStripMenuItem.Image = CloudClient.Properties.Resources.detalles16x16;
			detailsToolStripMenuItem.Name = "detailsToolStripMenuItem";
			detailsToolStripMenuItem.Size = new Size(159, 22);
			detailsToolStripMenuItem.Text = "Details";
			detailsToolStripMenuItem.Click += new EventHandler(Details_Click);
			toolStripButtonTreeView.Checked = true;
			toolStripButtonTreeView.CheckOnClick = true;
			toolStripButtonTreeView.CheckState = CheckState.Checked;
			toolStripButtonTreeView.DisplayStyle = ToolStripItemDisplayStyle.Image;
			toolStripButtonTreeView.Image = CloudClient.Properties.Resources.arbol16x16;
			toolStripButtonTreeView.ImageTransparentColor = Color.Magenta;
			toolStripButtonTreeView.Name = "toolStripButtonTreeView";
			toolStripButtonTreeView.Size = new Size(23, 22);
			toolStripButtonTreeView.Text = "toolStripButton1";
			toolStripButtonTreeView.Click += new EventHandler(TreeView_Click);
			toolStripButtonNewFolder.DisplayStyle = ToolStripItemDisplayStyle.Image;
			toolStripButtonNewFolder.Image = CloudClient.Properties.Resources.crearcarpeta16x16;
			toolStripButtonNewFolder.ImageTransparentColor = Color.Magenta;
			toolStripButtonNewFolder.Name = "toolStripButtonNewFolder";
			toolStripButtonNewFolder.Size = new Size(23, 22);
			toolStripButtonNewFolder.Text = "toolStripButton1";
			toolStripButtonNewFolder.Click += new EventHandler(NewFolder_Click);
			toolStripSeparator1.Name = "toolStripSeparator1";
			toolStripSeparator1.Size = new Size(6, 25);
			toolStripButtonEncrypt.Image = CloudClient.Properties.Resources.encriptado16x16;
			toolStripButtonEncrypt.ImageTransparentColor = Color.Magenta;
			toolStripButtonEncrypt.Name = "toolStripButtonEncrypt";
			toolStripButtonEncrypt.Size = new Size(115, 22);
			toolStripButtonEncrypt.Text = "Encrypt  uploads";
			toolStripButtonEncrypt.Click += new EventHandler(Encrypt_Click);
			toolStripButtonViewEncryptedNames.CheckOnClick = true;
			toolStripButtonViewEncryptedNames.DisplayStyle = ToolStripItemDisplayStyle.Image;
			toolStripButtonViewEncryptedNames.Image = CloudClient.Properties.Resources.viewencripted16x16;
			toolStripButtonViewEncryptedNames.ImageTransparentColor = Color.Magenta;
			toolStripButtonViewEncryptedNames.Name = "toolStripButtonViewEncryptedNames";
			toolStripButtonViewEncryptedNames.Size = new Size(23, 22);
			toolStripButtonViewEncryptedNames.Text = "View original file names for encrypted files";
			toolStripButtonViewEncryptedNames.Click += new EventHandler(ViewEncryptedNames_Click);
			toolStripSeparator2.Name = "toolStripSeparator2";
			toolStripSeparator2.Size = new Size(6, 25);
			toolStripButtonZipUploads.Image = (Image)resources.GetObject("toolStripButtonZipUploads.Image");
			toolStripButtonZipUploads.ImageTransparentColor = Color.Magenta;
			toolStripButtonZipUploads.Name = "toolStripButtonZipUploads";
			toolStripButtonZipUploads.Size = new Size(90, 22);
			toolStripButtonZipUploads.Text = "Zip Uploads";
			toolStripButtonZipUploads.Click += new EventHandler(ZipUploads_Click);
			toolStripSeparator4.Name = "toolStripSeparator4";
			toolStripSeparator4.Size = new Size(6, 25);
			toolStripDropDownButtonBookmark.DisplayStyle = ToolStripItemDisplayStyle.Image;
			toolStripDropDownButtonBookmark.Image = CloudClient.Properties.Resources.favoritos16x16;
			toolStripDropDownButtonBookmark.ImageTransparentColor = Color.Magenta;
			toolStripDropDownButtonBookmark.Name = "toolStripDropDownButtonBookmark";
			toolStripDropDownButtonBookmark.Size = new Size(29, 22);
			toolStripDropDownButtonBookmark.Text = "toolStripDropDownButton1";
			toolStripDropDownButtonBookmark.DropDownOpening += new EventHandler(Bookmarks_DropDownOpening);
			toolStripSeparator3.Name = "toolStripSeparator3";
			toolStripSeparator3.Size = new Size(6, 25);
			toolStripButtonCloudOptions.DisplayStyle = ToolStripItemDisplayStyle.Image;
			toolStripButtonCloudOptions.Image = (Image)resources.GetObject("toolStripButtonCloudOptions.Image");
			toolStripButtonCloudOptions.ImageTransparentColor = Color.Magenta;
			toolStripButtonCloudOptions.Name = "toolStripButtonCloudOptions";
			toolStripButtonCloudOptions.Size = new Size(23, 22);
			toolStripButtonCloudOptions.Text = "Cloud Options";
			toolStripButtonCloudOptions.Visible = false;
			toolStripButtonCloudOptions.Click += new EventHandler(CloudOptions_Click);
			statusStrip1.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			statusStrip1.AutoSize = false;
			statusStrip1.BackColor = Color.FromArgb(32, 32, 32);
			statusStrip1.Dock = DockStyle.None;
			statusStrip1.Items.AddRange(new ToolStripItem[] { toolStripStatusLabelLeft, toolStripStatusLabelSize, toolStripDropDownButtonSize });
			statusStrip1.Location = new Point(0, 307);
			statusStrip1.Name = "statusStrip1";
			statusStrip1.RenderMode = ToolStripRenderMode.ManagerRenderMode;
			statusStrip1.ShowItemToolTips = true;
			statusStrip1.Size = new Size(505, 21);
			statusStrip1.SizingGrip = false;
			statusStrip1.TabIndex = 2;
			statusStrip1.Text = "statusStrip1";
			toolStripStatusLabelLeft.Name = "toolStripStatusLabelLeft";
			toolStripStatusLabelLeft.Size = new Size(434, 16);
			toolStripStatusLabelLeft.Spring = true;
			toolStripStatusLabelLeft.TextAlign = ContentAlignment.MiddleLeft;
			toolStripStatusLabelSize.IsLink = true;
			toolStripStatusLabelSize.LinkBehavior = LinkBehavior.NeverUnderline;
			toolStripStatusLabelSize.Name = "toolStripStatusLabelSize";
			toolStripStatusLabelSize.Size = new Size(0, 16);
			toolStripStatusLabelSize.ToolTipText = "Click to refresh";
			toolStripStatusLabelSize.VisitedLinkColor = Color.Blue;
			toolStripStatusLabelSize.Click += new EventHandler(SizeLabel_Click);
			toolStripDropDownButtonSize.Alignment = ToolStripItemAlignment.Right;
			toolStripDropDownButtonSize.Image = (Image)resources.GetObject("toolStripDropDownButtonSize.Image");
			toolStripDropDownButtonSize.ImageTransparentColor = Color.Magenta;
			toolStripDropDownButtonSize.Name = "toolStripDropDownButtonSize";
			toolStripDropDownButtonSize.Size = new Size(56, 19);
			toolStripDropDownButtonSize.Text = "Size";
			panelConnecting.Controls.Add(buttonConnect);
			panelConnecting.Controls.Add(progressBarConnecting);
			panelConnecting.Controls.Add(labelConnecting);
			panelConnecting.Dock = DockStyle.Fill;
			panelConnecting.Location = new Point(0, 0);
			panelConnecting.Name = "panelConnecting";
			panelConnecting.Size = new Size(505, 328);
			panelConnecting.TabIndex = 2;
			buttonConnect.Anchor = AnchorStyles.Top;
			buttonConnect.DialogResult = DialogResult.Cancel;
			buttonConnect.Location = new Point(206, 99);
			buttonConnect.Name = "buttonConnect";
			buttonConnect.Size = new Size(75, 23);
			buttonConnect.TabIndex = 4;
			buttonConnect.Text = "Connect";
			buttonConnect.UseVisualStyleBackColor = true;
			buttonConnect.Visible = false;
			buttonConnect.Click += new EventHandler(Connect_Click);
			progressBarConnecting.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			progressBarConnecting.Location = new Point(27, 145);
			progressBarConnecting.Name = "progressBarConnecting";
			progressBarConnecting.Size = new Size(441, 17);
			progressBarConnecting.Style = ProgressBarStyle.Marquee;
			progressBarConnecting.TabIndex = 1;
			labelConnecting.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			labelConnecting.Location = new Point(3, 73);
			labelConnecting.Name = "labelConnecting";
			labelConnecting.Size = new Size(496, 23);
			labelConnecting.TabIndex = 0;
			labelConnecting.Text = "Connecting to ...";
			labelConnecting.TextAlign = ContentAlignment.TopCenter;
			AutoScaleDimensions = new SizeF(6f, 13f);
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add(panelConnecting);
			Controls.Add(panel1);
			Name = "PanelExplorer";
			Size = new Size(505, 328);
			panel1.ResumeLayout(false);
			tableLayoutPanel1.ResumeLayout(false);
			tableLayoutPanel1.PerformLayout();
			splitContainer1.Panel1.ResumeLayout(false);
			splitContainer1.Panel2.ResumeLayout(false);
			((ISupportInitialize)splitContainer1).EndInit();
			splitContainer1.ResumeLayout(false);
			toolStrip1.ResumeLayout(false);
			toolStrip1.PerformLayout();
			statusStrip1.ResumeLayout(false);
			statusStrip1.PerformLayout();
			panelConnecting.ResumeLayout(false);
			ResumeLayout(false);
		}

		private void FilesListView_ItemCountChanged(int count)
		{
			toolStripStatusLabelLeft.Text = RuleListenerFilter.MoveTest().ViewTest("ITEMS", new object[] { count.ToString() });
		}

		/// <summary>
		/// Passes m_Cloud as it is, which is still null if the drop-down opens before a connection
		/// exists.
		/// </summary>
		private void SpaceInfo_DropDownOpening(object sender, EventArgs e)
		{
			m_SpaceInfo.QueryList(m_Cloud);
		}

		/// <summary>
		/// History tells the address bar whether back and forward are possible, which is why the
		/// history is created after the address bar.
		/// </summary>
		private void History_CanGoBackChanged(bool value)
		{
			m_AddressBar.ValidateGetter(value);
		}

		private void History_CanGoForwardChanged(bool value)
		{
			m_AddressBar.AwakeGetter(value);
		}

		/// <summary>
		/// A bookmark for this control's own account and provider is opened in place through the
		/// address bar. Any other bookmark is passed to m_BookmarkSelected, and is dropped if
		/// nobody has subscribed.
		/// </summary>
		private void Bookmark_Click(object sender, EventArgs e)
		{
			ModelInstance bookmark = (sender as ToolStripItem).Tag as ModelInstance;
			if (bookmark.Account == m_Cloud.Account.Name && bookmark.Provider == m_Cloud.Provider.Name)
			{
				m_AddressBar.NewGetter(bookmark.Path);
				return;
			}
			if (m_BookmarkSelected != null)
			{
				m_BookmarkSelected(this, bookmark);
			}
		}
	}
}
