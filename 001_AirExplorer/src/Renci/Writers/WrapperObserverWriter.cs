/*
 * Shows a modal settings dialog whose controls are filled from a keyed settings store when the
 * form is built, and written back to the same keys when OK is clicked. The constructor runs in a
 * fixed order. CalculateTest creates, lays out and wires every control, AssetTest replaces the
 * visible texts with strings looked up by key, and InstantiateTest builds the language list from
 * files on disk and loads each stored value. Handlers are wired before values are loaded, so
 * loading can itself fire ValueChanged and CheckedChanged handlers that clamp values, uncheck
 * boxes or open the ServiceRequest dialog. Many handlers share the
 * WriterModelConsumer.ValidateStruct gate and revert the touched control when it returns false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using AirExplorer.Listeners;
using AirExplorer.Lists;
using AirExplorer.Properties;
using Renci.Common;
using Renci.Consumers;
using Renci.Instances;
using Renci.Schemes;
using AirExplorer.Filter;
using static AirExplorer.Listeners.FacadeIdentifier;
using static AirExplorer.Listeners.AuthenticationInterpreterListener;

namespace Renci.Writers
{
	/// <summary>
	/// Every control is a field assigned only inside CalculateTest. All fields stay null until that
	/// method has run, and every other method here dereferences them without a null check.
	/// </summary>
	internal class WrapperObserverWriter : Form
	{
		/// <summary>
		/// Component container released by Dispose. It is disposed only when it is not null and the
		/// disposing flag is true.
		/// </summary>
		private System.ComponentModel.IContainer infoDatabase;
		private TableLayoutPanel _ProxyDatabase;
		private Label _PolicyDatabase;
		/// <summary>
		/// Spinner for simultaneous uploads, minimum 1. NewTest pulls it back to 2 whenever it
		/// rises above 2 while the ValidateStruct gate returns false.
		/// </summary>
		private NumericUpDown m_WorkerDatabase;
		private Button _FacadeDatabase;
		private Button m_TagDatabase;
		private Label productDatabase;
		/// <summary>
		/// Spinner for simultaneous downloads, minimum 1. RegisterTest applies the same cap of 2 as
		/// NewTest does for uploads, and it also runs while InstantiateTest loads the stored value.
		/// </summary>
		private NumericUpDown procDatabase;
		private TableLayoutPanel _FactorySingleton;
		private Label utilsSingleton;
		/// <summary>
		/// Retries spinner. CalculateTest sets no Minimum or Maximum for it, so it keeps the
		/// NumericUpDown range of 0 to 100, and the loaded default of 6 fits inside that range.
		/// </summary>
		private NumericUpDown m_ObserverSingleton;
		private TableLayoutPanel _ModelSingleton;
		private Label _TokenSingleton;
		/// <summary>
		/// Language drop-down bound to m_PublisherDatabase. Its SelectedValue is the culture name
		/// that CallTest stores under "Language".
		/// </summary>
		private ComboBox m_AttributeSingleton;
		/// <summary>
		/// Link label whose LinkClicked event runs PrintTest.
		/// </summary>
		private LinkLabel expressionSingleton;
		private TableLayoutPanel listenerSingleton;
		/// <summary>
		/// Check box for the start-up password. InitTest runs on its Click and forces it back to
		/// unchecked when the gate fails.
		/// </summary>
		private CheckBox _ErrorSingleton;
		/// <summary>
		/// Masked start-up password box. When a password is already stored it shows a nine-asterisk
		/// placeholder, and CallTest skips saving while that placeholder is still in place.
		/// </summary>
		private TextBox _DispatcherSingleton;
		private TableLayoutPanel m_AnnotationSingleton;
		private CheckBox baseSingleton;
		private TableLayoutPanel m_InterpreterSingleton;
		private CheckBox candidateSingleton;
		private TableLayoutPanel m_ClassSingleton;
		/// <summary>
		/// Download-limit check box with two handlers. PopTest runs on CheckedChanged and clears
		/// the scheduler, then SelectTest runs on Click and applies the gate.
		/// </summary>
		private CheckBox m_ValueSingleton;
		/// <summary>
		/// Download speed spinner with a range of 50 to 1000000. The adjacent label names its unit
		/// as KB/s.
		/// </summary>
		private NumericUpDown wrapperSingleton;
		private Label definitionSingleton;
		private TableLayoutPanel m_RoleSingleton;
		private Label _RecordSingleton;
		/// <summary>
		/// Upload speed spinner with the same 50 to 1000000 range as the download spinner.
		/// </summary>
		private NumericUpDown _BridgeSingleton;
		/// <summary>
		/// Upload-limit check box. It shares PopTest with the download box, and DefineTest runs on
		/// its Click.
		/// </summary>
		private CheckBox m_RuleSingleton;
		private TableLayoutPanel interceptorSingleton;
		private CheckBox _ParameterSingleton;
		private TableLayoutPanel _RegistrySingleton;
		private CheckBox m_WatcherSingleton;
		/// <summary>
		/// Read-only log folder box. After loading, only CloneTest's folder dialog changes its
		/// text.
		/// </summary>
		private TextBox m_InstanceSingleton;
		private Button _DatabaseSingleton;
		private TableLayoutPanel _SingletonSingleton;
		/// <summary>
		/// Check box that enables command-line support. Its state also sets whether the
		/// command-line password box is enabled.
		/// </summary>
		private CheckBox tokenizerSingleton;
		private TableLayoutPanel m_AdvisorSingleton;
		private Label m_IdentifierSingleton;
		/// <summary>
		/// Masked command-line password box. It shows the same nine-asterisk placeholder as the
		/// start-up password box when a value is stored.
		/// </summary>
		private TextBox m_ObjectSingleton;
		private TableLayoutPanel _ParamsSingleton;
		private CheckBox _RefSingleton;
		private TableLayoutPanel _MethodSingleton;
		private CheckBox m_CollectionSingleton;
		private GroupBox _SchemaSingleton;
		private TableLayoutPanel _StrategySingleton;
		private Button predicateSingleton;
		/// <summary>
		/// Bandwidth scheduler check box. PopTest and CalcTest keep it mutually exclusive with the
		/// two speed-limit boxes.
		/// </summary>
		private CheckBox _CodeSingleton;
		private TableLayoutPanel templateSingleton;
		private CheckBox _SystemSingleton;
		/// <summary>
		/// Vertical tool strip of four buttons tagged "0" to "3". VerifyTest uses the tags to
		/// choose the visible page.
		/// </summary>
		private ToolStrip _RequestSingleton;
		private ToolStripButton _ClientSingleton;
		private ToolStripButton _ImporterSingleton;
		private ToolStripButton threadSingleton;
		private ToolStripButton _AlgoSingleton;
		private GroupBox _FieldSingleton;
		private TableLayoutPanel _SerializerSingleton;
		private Label _ParamSingleton;
		/// <summary>
		/// Proxy user box. It is enabled only while the default-credentials radio button is
		/// unchecked.
		/// </summary>
		private TextBox helperSingleton;
		private Label processorSingleton;
		/// <summary>
		/// Masked proxy password box. It follows the same enabling rule as the proxy user box.
		/// </summary>
		private TextBox descriptorSingleton;
		/// <summary>
		/// Radio button for entering an explicit proxy user. Its CheckedChanged runs DisableTest.
		/// </summary>
		private RadioButton _MapperSingleton;
		/// <summary>
		/// Radio button for default proxy credentials. Its CheckedChanged runs DestroyTest, and its
		/// stored value is saved under "DefailtProxyAuth".
		/// </summary>
		private RadioButton globalSingleton;
		private Button m_IteratorSingleton;
		private Label m_DicSingleton;
		/// <summary>
		/// Page container whose SelectedIndex is set only by VerifyTest. The constructor shrinks
		/// its own headers so the tool strip acts as the page selector.
		/// </summary>
		private BroadcasterTokenList m_PrototypeSingleton;
		private TabPage m_ServiceSingleton;
		private TabPage m_PropertySingleton;
		private TabPage queueSingleton;
		private TabPage _ContextSingleton;
		private GroupBox rulesSingleton;
		private TableLayoutPanel m_MappingSingleton;
		/// <summary>
		/// Destination address box for mail. ValidateTest requires it and checks it with SetTest.
		/// </summary>
		private TextBox m_ContainerSingleton;
		private Label _ComposerSingleton;
		private TableLayoutPanel visitorSingleton;
		/// <summary>
		/// Subject prefix box. CustomizeTest puts its text in front of the test subject only while
		/// the prefix check box is checked.
		/// </summary>
		private TextBox _ConfigurationSingleton;
		private CheckBox eventSingleton;
		private GroupBox consumerSingleton;
		private TableLayoutPanel printerSingleton;
		private Label attrSingleton;
		private CheckBox m_ExceptionSingleton;
		private Label m_ParserSingleton;
		/// <summary>
		/// SMTP password box, masked with the system password character.
		/// </summary>
		private TextBox m_MerchantSingleton;
		private Label _GetterSingleton;
		/// <summary>
		/// SMTP user box. Its saved value passes through ResolveSetter and its loaded value through
		/// CountSetter.
		/// </summary>
		private TextBox authenticationSingleton;
		/// <summary>
		/// SMTP host box. It is passed straight to the SmtpClient constructor in CustomizeTest.
		/// </summary>
		private TextBox _InvocationSingleton;
		/// <summary>
		/// Port drop-down limited to three entries. CustomizeTest parses its text as an integer.
		/// </summary>
		private ComboBox _StructSingleton;
		private Label m_ReaderSingleton;
		private GroupBox _ConfigSingleton;
		private TableLayoutPanel _RegSingleton;
		/// <summary>
		/// Sender address box. ValidateTest requires it and checks it with SetTest.
		/// </summary>
		private TextBox _ComparatorSingleton;
		private Label indexerSingleton;
		private Label _StubSingleton;
		/// <summary>
		/// Sender display name box. ValidateTest requires it, and it becomes the display part of
		/// the From address.
		/// </summary>
		private TextBox _FilterSingleton;
		private Button exporterSingleton;
		private Label _ValSingleton;
		private TableLayoutPanel m_PageSingleton;
		/// <summary>
		/// Theme drop-down with the items Auto, Light and Dark. CompareTest guards the Dark choice.
		/// </summary>
		private ComboBox m_CreatorSingleton;
		private Label m_CustomerSingleton;
		private TableLayoutPanel decoratorSingleton;
		/// <summary>
		/// Check box for starting a new log file. Its setting is paired with the size spinner in
		/// the same row.
		/// </summary>
		private CheckBox managerSingleton;
		/// <summary>
		/// Log file size spinner with a range of 1 to 1000000. The label in its row gives the unit
		/// as MB.
		/// </summary>
		private NumericUpDown _MessageSingleton;
		private Label m_WriterSingleton;
		private TableLayoutPanel _ProcessSingleton;
		private CheckBox m_TestsSingleton;
		/// <summary>
		/// Language entries found on disk, each a culture name with a display name. This list is
		/// the data source of the language drop-down, and IncludeTest checks stored names against
		/// it.
		/// </summary>
		List<WorkerObserverSchema> m_PublisherDatabase = new List<WorkerObserverSchema>();

		/// <summary>
		/// Initializes a new instance of the <see cref="WrapperObserverWriter"/> class.
		/// </summary>
		public WrapperObserverWriter()
		{
			// Must run first: AssetTest and InstantiateTest both write to controls that exist only
			// after this call.
			CalculateTest();

			// Replaces the fixed texts set by CalculateTest with looked-up strings before any
			// stored values are shown.
			AssetTest();
			// Loads the stored settings. The handlers are already wired at this point, so
			// assignments here can run RegisterTest, NewTest, PatchTest, PopTest and CalcTest.
			InstantiateTest();

			// Overrides the dark colour from CalculateTest, FromArgb(32, 32, 32), with white.
			_RequestSingleton.BackColor = Color.White;
			RuleStrategy.IncludeStatus(_RequestSingleton);
			// Each button image is replaced by a named image requested at size 20, which matches
			// the strip's 20x20 ImageScalingSize. The resource images from CalculateTest are
			// discarded.
			_ClientSingleton.Image = RuleStrategy.InsertStatus("general20x20.png", 20, this, null);
			_ImporterSingleton.Image = RuleStrategy.InsertStatus("logs20x20.png", 20, this, null);
			threadSingleton.Image = RuleStrategy.InsertStatus("proxy20x20.png", 20, this, null);
			_AlgoSingleton.Image = RuleStrategy.InsertStatus("email20x20.png", 20, this, null);
			// CalculateTest gave the headers a fixed size of 50x10. With SizeMode Fixed, this 0x1
			// size shrinks them to a one-pixel strip, so pages are switched only through the tool
			// strip buttons.
			m_PrototypeSingleton.ItemSize = new Size(0, 1);
		}

		/// <summary>
		/// Assets the test.
		/// </summary>
		private void AssetTest()
		{
			// Each text comes from MoveTest().InterruptTest with an upper-case key, fetched again
			// for every line. The texts assigned in CalculateTest are only defaults until this
			// runs.
			this.Text = RuleListenerFilter.MoveTest().InterruptTest( "OPTIONS");
			// Page titles and tool strip buttons below use the same four keys, so each button
			// label matches its page title.
			m_ServiceSingleton.Text = RuleListenerFilter.MoveTest().InterruptTest( "GENERAL");
			m_PropertySingleton.Text = RuleListenerFilter.MoveTest().InterruptTest( "LOGSETTINGS");
			queueSingleton.Text = RuleListenerFilter.MoveTest().InterruptTest( "PROXYSETTINGS");
			_ContextSingleton.Text = RuleListenerFilter.MoveTest().InterruptTest( "MAILSETTINGS");

			// Button labels share keys with the page titles set just above.
			_ClientSingleton.Text = RuleListenerFilter.MoveTest().InterruptTest( "GENERAL");
			_ImporterSingleton.Text = RuleListenerFilter.MoveTest().InterruptTest( "LOGSETTINGS");
			threadSingleton.Text = RuleListenerFilter.MoveTest().InterruptTest( "PROXYSETTINGS");
			_AlgoSingleton.Text = RuleListenerFilter.MoveTest().InterruptTest( "MAILSETTINGS");

			// General page labels and the two dialog buttons.
			_TokenSingleton.Text = RuleListenerFilter.MoveTest().InterruptTest( "LANGUAGE");
			utilsSingleton.Text = RuleListenerFilter.MoveTest().InterruptTest( "RETRIES");
			productDatabase.Text = RuleListenerFilter.MoveTest().InterruptTest( "SIMULTANEOUSDOWNLOADS");
			_PolicyDatabase.Text = RuleListenerFilter.MoveTest().InterruptTest( "SIMULTANEOUSUPLOADS");
			_FacadeDatabase.Text = RuleListenerFilter.MoveTest().InterruptTest( "CANCEL");
			m_TagDatabase.Text = RuleListenerFilter.MoveTest().InterruptTest( "OK");

			// Texts for the link label and the first General-page check boxes.
			expressionSingleton.Text = RuleListenerFilter.MoveTest().InterruptTest( "GETMORELANGUAGES");
			_ErrorSingleton.Text = RuleListenerFilter.MoveTest().InterruptTest( "REQUESTPASSWORD");
			baseSingleton.Text = RuleListenerFilter.MoveTest().InterruptTest( "SHOWHIDDENFILES");
			candidateSingleton.Text = RuleListenerFilter.MoveTest().InterruptTest( "CLEARCOMPLETED");

			// Speed-limit group, logging, command-line, recycle-bin, parallel-chunk and tray
			// texts.
			_SchemaSingleton.Text = RuleListenerFilter.MoveTest().InterruptTest( "SPEEDLIMITS");
			m_ValueSingleton.Text = RuleListenerFilter.MoveTest().InterruptTest( "LIMITDOWNLOADSPEED");
			m_RuleSingleton.Text = RuleListenerFilter.MoveTest().InterruptTest( "LIMITUPLOADSPEED");
			_ParameterSingleton.Text = RuleListenerFilter.MoveTest().InterruptTest( "DETAILEDLOG");
			m_WatcherSingleton.Text = RuleListenerFilter.MoveTest().InterruptTest( "LOGTOFILE");
			_DatabaseSingleton.Text = RuleListenerFilter.MoveTest().InterruptTest( "BROWSE");
			tokenizerSingleton.Text = RuleListenerFilter.MoveTest().InterruptTest( "ENABLECOMMANDLINE");
			m_IdentifierSingleton.Text = RuleListenerFilter.MoveTest().InterruptTest( "COMMANDLINEPASSWORD");
			_RefSingleton.Text = RuleListenerFilter.MoveTest().InterruptTest( "DELETENOBIN");
			m_CollectionSingleton.Text = RuleListenerFilter.MoveTest().InterruptTest( "ENABLEPARALLELDOWNLOADS");
			_CodeSingleton.Text = RuleListenerFilter.MoveTest().InterruptTest( "ENABLEBANDWIDTHSCHEDULER");
			predicateSingleton.Text = RuleListenerFilter.MoveTest().InterruptTest( "EDIT");
			_SystemSingleton.Text = RuleListenerFilter.MoveTest().InterruptTest( "MINIMIZETRAY");

			// Proxy page texts. Both radio buttons and both credential labels are covered here.
			_FieldSingleton.Text = RuleListenerFilter.MoveTest().InterruptTest( "CONNECTION");
			m_DicSingleton.Text = RuleListenerFilter.MoveTest().InterruptTest( "PROXYLABEL");
			// "..." is appended after the lookup, so the string stored for the key carries no
			// ellipsis.
			m_IteratorSingleton.Text = RuleListenerFilter.MoveTest().InterruptTest( "CHANGEPROXY") + "...";
			globalSingleton.Text = RuleListenerFilter.MoveTest().InterruptTest( "PROXYDEFAULTUSER");
			_MapperSingleton.Text = RuleListenerFilter.MoveTest().InterruptTest( "PROXYSPECIFYUSER");
			_ParamSingleton.Text = RuleListenerFilter.MoveTest().InterruptTest( "USER");
			processorSingleton.Text = RuleListenerFilter.MoveTest().InterruptTest( "PASSWORD");

			// Mail page texts. The "USER" and "PASSWORD" keys are reused from the proxy page
			// labels.
			_ValSingleton.Text = RuleListenerFilter.MoveTest().InterruptTest( "MAILINFO");
			_ConfigSingleton.Text = RuleListenerFilter.MoveTest().InterruptTest( "EMAILADDRESS");
			indexerSingleton.Text = RuleListenerFilter.MoveTest().InterruptTest( "EMAIL");
			_StubSingleton.Text = RuleListenerFilter.MoveTest().InterruptTest( "NAME");
			consumerSingleton.Text = RuleListenerFilter.MoveTest().InterruptTest( "SMTPSERVER");
			_ConfigSingleton.Text = RuleListenerFilter.MoveTest().InterruptTest( "EMAILADDRESS");
			attrSingleton.Text = RuleListenerFilter.MoveTest().InterruptTest( "SERVER");
			m_ReaderSingleton.Text = RuleListenerFilter.MoveTest().InterruptTest( "PORT");
			m_ExceptionSingleton.Text = RuleListenerFilter.MoveTest().InterruptTest( "ENABLESSL");
			m_ParserSingleton.Text = RuleListenerFilter.MoveTest().InterruptTest( "USER");
			_GetterSingleton.Text = RuleListenerFilter.MoveTest().InterruptTest( "PASSWORD");
			rulesSingleton.Text = RuleListenerFilter.MoveTest().InterruptTest( "EMAIL");
			_ComposerSingleton.Text = RuleListenerFilter.MoveTest().InterruptTest( "DESTINATIONADDRESS");
			eventSingleton.Text = RuleListenerFilter.MoveTest().InterruptTest( "ADDPREFIXTOSUBJECT");
			exporterSingleton.Text = RuleListenerFilter.MoveTest().InterruptTest( "SENDTESTEMAIL");
			managerSingleton.Text = RuleListenerFilter.MoveTest().InterruptTest( "LOGNEWFILE");

			// Theme label and the context-menu check box on the General page.
			m_CustomerSingleton.Text = RuleListenerFilter.MoveTest().InterruptTest( "THEME");
			m_TestsSingleton.Text = RuleListenerFilter.MoveTest().InterruptTest( "SHOWCONTEXTNEWTAB");
		}

		/// <summary>
		/// Logouts the test.
		/// </summary>
		private void LogoutTest()
		{
			// Language files are looked up in a "Language" folder under the executable's start-up
			// directory.
			DirectoryInfo folder = new DirectoryInfo(Path.Combine(Application.StartupPath, "Language"));

			// When the folder is missing the list stays empty, so the language drop-down has no
			// items and CallTest falls back to "en-US".
			if (folder.Exists)
			{
				// get all the file with the prefix
				var LanguageInfo = folder.GetFiles(CreateStub().ToLower() + "*.xml");
				// Each file whose name starts with the lower-cased CreateStub prefix and ends in
				// .xml becomes a candidate entry.
				foreach (FileSystemInfo Languages in LanguageInfo)
				{
					// The pattern captures everything between "<prefix>_" and ".xml". With a
					// prefix of p, the file "p_pt-BR.xml" gives "pt-BR", and IgnoreCase makes the
					// file name's case irrelevant.
					Regex culturePattern = new Regex(CreateStub().ToLower() + "_(?<lang>.*)\\.xml", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.IgnorePatternWhitespace);

					// Reset for every file. If Result throws, the name stays empty and none of the
					// special names in the catch block can match.
					string cultureLang = "";
					try
					{
						// Expands the named group of the match. A failed match or an unknown
						// culture name leaves this try block for the catch below.
						cultureLang = culturePattern.Match((Languages).Name).Result("${lang}");

						// avoid CultureNotFoundException
						m_PublisherDatabase.Add(new WorkerObserverSchema(cultureLang, new CultureInfo(cultureLang).NativeName));
					}
					catch (Exception) // CultureNotFoundException
					{
						// ignore unknown cultures
						if (cultureLang == "bn-IN")
							m_PublisherDatabase.Add(new WorkerObserverSchema(cultureLang, "Bengali"));

						// When the CultureInfo constructor rejects a name, only bn-IN, ca-VA and
						// mfe still get an entry, each with a fixed display name. Any other
						// rejected name is skipped.
						if (cultureLang == "ca-VA")
							m_PublisherDatabase.Add(new WorkerObserverSchema(cultureLang, "Valenciano"));

						if (cultureLang == "mfe")
							m_PublisherDatabase.Add(new WorkerObserverSchema(cultureLang, "Mauritian Creole"));
					}
				}
			}
			else
			{
				// After this message the dialog still opens, with an empty language list.
				MessageBox.Show("Language files not found. Please reinstall the application", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Instantiates the test.
		/// </summary>
		private void InstantiateTest()
		{
			// The list must be complete before it is bound, because the drop-down takes its items
			// from it at the moment DataSource is assigned.
			LogoutTest();

			// Binding reads the properties named CultureInfo and NativeLanguage from each
			// WorkerObserverSchema item. Renaming either property would break the value and the
			// display text.
			m_AttributeSingleton.DataSource = m_PublisherDatabase;
			m_AttributeSingleton.ValueMember = "CultureInfo";
			m_AttributeSingleton.DisplayMember = "NativeLanguage";

			// The stored name is mapped to one that exists in the list, for example "fr-CA" to
			// "fr-FR", or to "en-US" when nothing fits.
			string last = IncludeTest(StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.LogoutInvocation("Language"));
			// Selection matches on the ValueMember. If no item has this value, the selection is
			// not moved to a matching item.
			m_AttributeSingleton.SelectedValue = last;

			// Default 2. This assignment raises ValueChanged, so RegisterTest runs here and can
			// cap a stored 5 down to 2 and show its dialog.
			procDatabase.Value = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.ReadAuthentication("SimultaneousDownloads", 2);
			// No default is given here, unlike downloads. The value still has to respect the
			// spinner's Minimum of 1, and NewTest runs on this assignment.
			m_WorkerDatabase.Value = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.CancelAuthentication("SimultaneousUploads");
			// Default 6 falls inside the spinner's range of 0 to 100.
			m_ObserverSingleton.Value = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.ReadAuthentication("Retries", 6);
			_ErrorSingleton.Checked = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.CheckAuthentication("EnablePassword", false);
			baseSingleton.Checked = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.CheckAuthentication("ShowHiddenFiles", false);
			// Stored meaning is inverted: a stored 1 leaves the box unchecked, and any other
			// number, 0 for example, checks it. CallTest writes the matching inverse.
			candidateSingleton.Checked = !(StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.CancelAuthentication("ClearCompleted") == 1);

			#region "password"

			// Only the presence of a stored password is shown. The text itself is never put back
			// in the box.
			if (StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.AssetInvocation("StartupPassword", "").Length > 0)
			{
				// Nine asterisks. CallTest compares against this exact literal to tell "unchanged"
				// from a newly typed password.
				_DispatcherSingleton.Text = "*********";
			}

			#endregion "password"

			// speed limit settings
			m_ValueSingleton.Checked = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.ExcludeAuthentication("EnableDownloadSpeedLimit");
			// Setting this box raises CheckedChanged, so PopTest runs and clears the scheduler box
			// if it is already checked.
			m_RuleSingleton.Checked = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.ExcludeAuthentication("EnableUploadSpeedLimit");
			// Set after both limit boxes. If the scheduler is stored true and the gate passes,
			// CalcTest unchecks both limits, so the scheduler wins over stored limits. If the gate
			// fails, CalcTest unchecks the download limit and opens ServiceRequest.
			_CodeSingleton.Checked = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.ExcludeAuthentication("EnableBandwidthScheduller");
			// Stored limits below the spinner's Minimum of 50 are raised to 50 before assignment.
			// A stored 0, for example, is shown as 50.
			int downloadSpeedLimit = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.CancelAuthentication("DownloadSpeedLimit");
			if (downloadSpeedLimit < wrapperSingleton.Minimum) downloadSpeedLimit = (int)wrapperSingleton.Minimum; // minimum limit
			// Only the lower bound is checked before this assignment. The upper bound is the
			// spinner's Maximum of 1000000.
			wrapperSingleton.Value = downloadSpeedLimit;

			// Same lower-bound rule for uploads: a stored 20 becomes 50 before it is shown.
			int uploadSpeedlimit = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.CancelAuthentication("UploadSpeedLimit");
			if (uploadSpeedlimit < _BridgeSingleton.Minimum) uploadSpeedlimit = (int)_BridgeSingleton.Minimum; // minimum limit
			_BridgeSingleton.Value = uploadSpeedlimit;

			// Logs
			_ParameterSingleton.Checked = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.ExcludeAuthentication("DetailedLog");
			m_WatcherSingleton.Checked = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.ExcludeAuthentication("SaveLogs");
			// Shown in the read-only box. From here on only CloneTest can change it.
			m_InstanceSingleton.Text = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.LogoutInvocation("LogFolder");

			// Command Line settings
			tokenizerSingleton.Checked = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.ExcludeAuthentication("EnableCommandLine");
			#region "password"

			// Same placeholder rule as the start-up password, applied to the command-line
			// password.
			if (StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.LogoutInvocation("CommandLinePassword").Length > 0)
			{
				m_ObjectSingleton.Text = "*********";
			}
			// Keeps the password box usable only while command-line support is on. UpdateTest
			// applies the same rule on later clicks.
			m_ObjectSingleton.Enabled = tokenizerSingleton.Checked;

			#endregion "password"

			// Plain check boxes with no handlers. Loading them has no side effects.
			_RefSingleton.Checked = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.ExcludeAuthentication("DeleteNoBin");
			// CheckedChanged is wired to PatchTest, so a stored true runs the gate during loading
			// and can uncheck the box and open ServiceRequest.
			m_CollectionSingleton.Checked = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.ExcludeAuthentication("EnableParallelChunks");
			// Only Click is wired on this box, so this programmatic assignment does not run
			// CreateTest.
			_SystemSingleton.Checked = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.ExcludeAuthentication("MinimizeToTray");

			// Plain check box with no handler.
			m_TestsSingleton.Checked = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.ExcludeAuthentication("ShowContextOnNewTab");

			// proxy settings
			globalSingleton.Checked = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.ExcludeAuthentication("DefailtProxyAuth");
			// The other radio button is set explicitly so that both reflect the stored value. The
			// two handlers then enable or disable the credential boxes.
			_MapperSingleton.Checked = !globalSingleton.Checked;
			helperSingleton.Text = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.LogoutInvocation("ProxyUser");
			// Stored proxy password is passed through CountSetter before display. CallTest writes
			// it back through ResolveSetter.
			descriptorSingleton.Text = CountSetter(StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.LogoutInvocation("ProxyPass"));

			// email settings
			_InvocationSingleton.Text = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.AssetInvocation("email.server", "");
			// Mail fields default to empty strings. ValidateTest later rejects an empty sender,
			// host, destination or name.
			_ComparatorSingleton.Text = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.AssetInvocation("email.from", "");
			_FilterSingleton.Text = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.AssetInvocation("email.fromname", "");
			m_ContainerSingleton.Text = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.AssetInvocation("email.destination", "");
			eventSingleton.Checked = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.CheckAuthentication("email.prefixenable", true);
			// Default prefix is CalcStub's text in square brackets followed by a space.
			// CustomizeTest puts the prefix directly before "Test eMail", so that trailing space
			// separates the two.
			_ConfigurationSingleton.Text = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.AssetInvocation("email.prefix", "[" + CalcStub() + "] ");
			// The port is stored as text. Port 587 is the default and matches one of the three
			// combo entries, 25, 465 and 587. The list is DropDownList, so text not in it is not
			// shown.
			_StructSingleton.Text = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.AssetInvocation("email.port", "587");
			// User and password both pass through CountSetter on load, and through ResolveSetter
			// in CallTest.
			authenticationSingleton.Text = CountSetter(StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.AssetInvocation("email.user", ""));
			m_MerchantSingleton.Text = CountSetter(StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.AssetInvocation("email.password", ""));
			// SSL defaults to checked, like the prefix option above.
			m_ExceptionSingleton.Checked = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.CheckAuthentication("email.enablessl", true);

			// Logs
			managerSingleton.Checked = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.CheckAuthentication("LogToNewFile", false);
			// Default 100 matches the spinner's initial Value and lies in its range of 1 to
			// 1000000.
			_MessageSingleton.Value = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.ReadAuthentication("LogFileSize", 100);

			// Theme settings
			m_CreatorSingleton.SelectedItem = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.LogoutInvocation("Theme");
			// Subscribed only after the stored theme is selected, so loading "Dark" does not run
			// CompareTest's check.
			m_CreatorSingleton.SelectedIndexChanged += new EventHandler(CompareTest);
		}

		/// <summary>
		/// Compares the test.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void CompareTest(object asset, EventArgs visitor)
		{
		    // Compares against the literal item text, so this must match the "Dark" entry added in
		    // CalculateTest.
		    if (m_CreatorSingleton.Text == "Dark"
		        && !DicUtilsInstance.SearchIndexer().FindIndexer())
		    {
		        // Index 0 is "Auto". This assignment raises SelectedIndexChanged again, but the
		        // text is no longer "Dark", so the handler stops there.
		        m_CreatorSingleton.SelectedIndex = 0;

		        MessageBox.Show("Dark theme requires Windows 10 Build 1903 or newer", CalcStub(),
		            MessageBoxButtons.OK, MessageBoxIcon.Information);
		    }
		}

		/// <summary>
		/// Calls the test.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void CallTest(object value, EventArgs map)
		{
			// language setting
			string language = "";
			// SelectedValue is null when nothing is selected, for example with an empty language
			// list. ToString then throws, and the catch stores "en-US".
			try
			{
				language = m_AttributeSingleton.SelectedValue.ToString();
			}
			catch
			{
				language = "en-US"; // default
			}

			// Each setting is written under the same key that InstantiateTest reads. A key changed
			// on one side only would lose that setting.
			StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.InitInvocation("Language", language);
			// Spinners hold whole numbers because DecimalPlaces is left at 0, so the int casts
			// drop nothing.
			StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.InitInvocation("SimultaneousDownloads", (int)procDatabase.Value);
			StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.InitInvocation("SimultaneousUploads", (int)m_WorkerDatabase.Value);
			StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.InitInvocation("Retries", (int)m_ObserverSingleton.Value);
			StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.InitInvocation("EnablePassword", _ErrorSingleton.Checked);
			StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.InitInvocation("ShowHiddenFiles", baseSingleton.Checked);
			// Inverse of the load rule: checked stores 0 and unchecked stores 1.
			StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.InitInvocation("ClearCompleted", candidateSingleton.Checked == true ? 0 : 1);

			#region "password"

			// Saved only when the box holds new text. Both an empty box and the unchanged
			// placeholder leave the stored start-up password as it was.
			if (_DispatcherSingleton.Text.Length > 0 && _DispatcherSingleton.Text != "*********")
			{
				// New text passes through AssetStub before it is stored.
				StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.InitInvocation("StartupPassword", AssetStub(_DispatcherSingleton.Text));
			}

			#endregion "password"

			// speed limit settings
			StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.InitInvocation("DownloadSpeedLimit", (int)wrapperSingleton.Value);
			StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.InitInvocation("UploadSpeedLimit", (int)_BridgeSingleton.Value);
			StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.InitInvocation("EnableDownloadSpeedLimit", m_ValueSingleton.Checked);
			StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.InitInvocation("EnableUploadSpeedLimit", m_RuleSingleton.Checked);
			// Key spelled exactly as in InstantiateTest. Both places must change together.
			StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.InitInvocation("EnableBandwidthScheduller", _CodeSingleton.Checked);

			// Logs
			StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.InitInvocation("DetailedLog", _ParameterSingleton.Checked);
			StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.InitInvocation("SaveLogs", m_WatcherSingleton.Checked);
			// Folder text is stored as shown. It may be empty if no folder was ever chosen.
			StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.InitInvocation("LogFolder", m_InstanceSingleton.Text);

			// Command line settings
			StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.InitInvocation("EnableCommandLine", tokenizerSingleton.Checked);
			#region "password"

			// Unlike the start-up password, an empty box here stores "" and so clears the value.
			// Only the unchanged placeholder skips the write. Typing exactly nine asterisks also
			// counts as unchanged.
			if (m_ObjectSingleton.Text != "*********")
			{
				StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.InitInvocation("CommandLinePassword", m_ObjectSingleton.Text.Length > 0 ? AssetStub(m_ObjectSingleton.Text) : "");
			}

			#endregion "password"

			StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.InitInvocation("DeleteNoBin", _RefSingleton.Checked);
			StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.InitInvocation("EnableParallelChunks", m_CollectionSingleton.Checked);
			StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.InitInvocation("MinimizeToTray", _SystemSingleton.Checked);
			StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.InitInvocation("ShowContextOnNewTab", m_TestsSingleton.Checked);

			// proxy settings
			StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.InitInvocation("DefailtProxyAuth", globalSingleton.Checked);
			// Proxy user is stored as typed, while the password below passes through
			// ResolveSetter.
			StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.InitInvocation("ProxyUser", helperSingleton.Text);
			StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.InitInvocation("ProxyPass", ResolveSetter(descriptorSingleton.Text));

			// email settings
			StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.InitInvocation("email.server", _InvocationSingleton.Text);
			StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.InitInvocation("email.from", _ComparatorSingleton.Text);
			StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.InitInvocation("email.fromname", _FilterSingleton.Text);
			StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.InitInvocation("email.destination", m_ContainerSingleton.Text);
			StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.InitInvocation("email.prefixenable", eventSingleton.Checked);
			StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.InitInvocation("email.prefix", _ConfigurationSingleton.Text);
			// Port is stored as text, matching how InstantiateTest reads it back into the
			// drop-down.
			StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.InitInvocation("email.port", _StructSingleton.Text);
			// User and password pass through ResolveSetter, mirroring the CountSetter calls on
			// load.
			StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.InitInvocation("email.user", ResolveSetter(authenticationSingleton.Text));
			StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.InitInvocation("email.password", ResolveSetter(m_MerchantSingleton.Text));
			StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.InitInvocation("email.enablessl", m_ExceptionSingleton.Checked);

			// Theme settings
			StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.InitInvocation("Theme", m_CreatorSingleton.Text);

			// Logs
			StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.InitInvocation("LogToNewFile", managerSingleton.Checked);
			// Stored as an int from the spinner, within its range of 1 to 1000000.
			StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.InitInvocation("LogFileSize", (int)_MessageSingleton.Value);

			// Called once, after every value above has been set. The OK button's DialogResult then
			// closes the dialog once this handler returns.
			StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.FillAuthentication();
		}

		/// <summary>
		/// Includes the test.
		/// </summary>
		/// <param name="last">The language.</param>
		/// <returns></returns>
		private string IncludeTest(string last)
		{
			// Both the CultureInfo constructor and indexing into the Split result can throw. Every
			// failure ends in the catch block's fallback.
			try
			{
				// An empty stored value selects "en-US". A null value throws on Length here and
				// also ends as "en-US" through the catch.
				if (last.Length == 0) // default
				{
					return "en-US";
				}
				// The lookup builds a fresh WorkerObserverSchema, so whether it is found depends
				// on how that type compares instances.
				if (!m_PublisherDatabase.Contains(new WorkerObserverSchema(last, new CultureInfo(last).NativeName)))
				{
					//find culture with main culture-info
					string[] languages = null;
					// Splits on "-". A name without a dash yields one part, which the next line
					// still uses.
					languages = last.Split("-".ToCharArray());

					// Language part plus its upper-cased copy: "fr-CA" gives "fr-FR", and "ja"
					// gives "ja-JA". Only if that name is in the list is it used.
					string newCulture = languages[0] + "-" + languages[0].ToUpper(); // check if en-EN exist
					if (m_PublisherDatabase.Contains(new WorkerObserverSchema(newCulture, new CultureInfo(newCulture).NativeName)))
					{
						return newCulture;
					}
					// Neither the stored name nor the derived name is available, so the default
					// applies.
					return "en-US";
				}

				// The stored name itself is in the list and is used unchanged.
				return last;
			}
			catch (Exception)
			{
				// Only ca-VA and mfe survive a rejected culture name. bn-IN, although it is in the
				// list, falls through to "en-US" here.
				if (last == "ca-VA")
				{
					return "ca-VA";
				}
				else if (last == "mfe")
				{
					return "mfe";
				}
				return "en-US"; // return default
			}
		}

		/// <summary>
		/// Prints the test.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="LinkLabelLinkClickedEventArgs"/> instance containing the event data.</param>
		private void PrintTest(object value, LinkLabelLinkClickedEventArgs token)
		{
			// Any failure to start the page is ignored and the dialog carries on.
			try
			{
				System.Diagnostics.Process.Start("https://www.cloudfiles.example/en/language/");
			}
			catch
			{
			}
		}

		/// <summary>
		/// Inits the test.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void InitTest(object key, EventArgs selection)
		{
			// Click fires after the check box has toggled itself. When the gate fails, the box
			// ends unchecked whichever way the user clicked.
			if (!WriterModelConsumer.ValidateStruct())
			{
				_ErrorSingleton.Checked = false;
				// The dialog opens without a message set, unlike NewTest and RegisterTest.
				ServiceRequest rq = new ServiceRequest();
				rq.ShowDialog();
			}
		}

		/// <summary>
		/// News the test.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void NewTest(object setup, EventArgs cust)
		{
			// For example, the user spins to 3 and the gate fails: the value drops back to 2. That
			// assignment raises ValueChanged again, but 2 is not above 2, so the handler stops.
			if (m_WorkerDatabase.Value > 2 && !WriterModelConsumer.ValidateStruct())
			{
				m_WorkerDatabase.Value = 2;
				ServiceRequest rq = new ServiceRequest();
				// The text for "PROSIMLIMITED" is handed to the dialog before it is shown.
				rq.OrderSpecification(RuleListenerFilter.MoveTest().InterruptTest( "PROSIMLIMITED"));
				rq.ShowDialog();
			}
		}

		/// <summary>
		/// Registers the test.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void RegisterTest(object param, EventArgs vis)
		{
			// Same cap as NewTest. It also runs during InstantiateTest, so a stored value above 2
			// can open ServiceRequest before the options dialog appears.
			if (procDatabase.Value > 2 && !WriterModelConsumer.ValidateStruct())
			{
				procDatabase.Value = 2;
				ServiceRequest rq = new ServiceRequest();
				rq.OrderSpecification(RuleListenerFilter.MoveTest().InterruptTest( "PROSIMLIMITED"));
				rq.ShowDialog();
			}
		}

		/// <summary>
		/// Selects the test.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void SelectTest(object instance, EventArgs result)
		{
			// Runs on Click, after PopTest has already run through CheckedChanged for the same
			// click.
			if (!WriterModelConsumer.ValidateStruct())
			{
				m_ValueSingleton.Checked = false;
				ServiceRequest rq = new ServiceRequest();
				rq.ShowDialog();
			}
		}

		/// <summary>
		/// Defines the test.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void DefineTest(object info, EventArgs cont)
		{
			// Upload counterpart of SelectTest: on a failed gate only the upload limit is cleared.
			if (!WriterModelConsumer.ValidateStruct())
			{
				m_RuleSingleton.Checked = false;

				ServiceRequest rq = new ServiceRequest();
				rq.ShowDialog();
			}
		}

		/// <summary>
		/// Clones the test.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void CloneTest(object last, EventArgs cust)
		{
			// The browser starts at the folder currently shown, and new folders can be created
			// from it.
			FolderBrowserDialog folderBrowserDialog1 = new FolderBrowserDialog();
			folderBrowserDialog1.ShowNewFolderButton = true;
			folderBrowserDialog1.SelectedPath = m_InstanceSingleton.Text;

			// Cancel or an empty selection keeps the previous folder.
			if (folderBrowserDialog1.ShowDialog() == DialogResult.OK && !string.IsNullOrEmpty(folderBrowserDialog1.SelectedPath))
			{
				m_InstanceSingleton.Text = folderBrowserDialog1.SelectedPath;
			}
			// Disposed explicitly because no using block wraps the dialog.
			folderBrowserDialog1.Dispose();
		}

		/// <summary>
		/// Inserts the test.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void InsertTest(object setup, EventArgs cust)
		{
			// Log-to-file check box gate. On failure the box is cleared and ServiceRequest opens.
			if (!WriterModelConsumer.ValidateStruct())
			{
				m_WatcherSingleton.Checked = false;
				ServiceRequest rq = new ServiceRequest();
				rq.ShowDialog();
			}
		}

		/// <summary>
		/// Searches the test.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void SearchTest(object key, EventArgs vis)
		{
			try
			{
				// Starts the Windows Internet Options control panel item, passing ",4" as its page
				// argument.
				System.Diagnostics.Process.Start("inetcpl.cpl", ",4");
			}
			catch
			{
				// Shown when the control panel item cannot be started.
				MessageBox.Show("Can not open proxy settings, please open proxy settings from Internet Explorer or Google Chrome");
			}
		}

		/// <summary>
		/// Updates the test.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void UpdateTest(object ident, EventArgs result)
		{
			// On a failed gate the box is cleared first, so the line below disables the password
			// box to match.
			if (!WriterModelConsumer.ValidateStruct())
			{
				tokenizerSingleton.Checked = false;
				ServiceRequest rq = new ServiceRequest();
				rq.ShowDialog();
			}
			// Runs on every click, passed or not, keeping the password box in step with the check
			// box.
			m_ObjectSingleton.Enabled = tokenizerSingleton.Checked;
		}

		/// <summary>
		/// Patches the test.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void PatchTest(object asset, EventArgs cont)
		{
			// Wired to CheckedChanged, so it runs on load and on unchecking too. When the gate
			// fails after an uncheck, the box is already false, yet ServiceRequest still opens.
			if (!WriterModelConsumer.ValidateStruct())
			{
				m_CollectionSingleton.Checked = false;
				ServiceRequest rq = new ServiceRequest();
				rq.ShowDialog();
			}
		}

		/// <summary>
		/// Pops the test.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void PopTest(object key, EventArgs cust)
		{
			// if limit upload/download seped enabled, disable bandwidth scheduler
			if (((CheckBox)key).Checked)
			{
				// Sender is cast to CheckBox, which holds for both subscribers, the two limit
				// boxes. Clearing the scheduler here raises its CheckedChanged and so runs
				// CalcTest.
				_CodeSingleton.Checked = false;
			}
		}

		/// <summary>
		/// Calcs the test.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void CalcTest(object init, EventArgs cust)
		{
			// activate premium
			if (!WriterModelConsumer.ValidateStruct())
			{
				// Runs on every scheduler change in either direction. A failed gate clears the
				// download limit box rather than the scheduler box.
				m_ValueSingleton.Checked = false;
				ServiceRequest rq = new ServiceRequest();
				rq.ShowDialog();
			}
			else // if bandwdith scheduler enabled, disable limit upload/downlaod speed
				if (_CodeSingleton.Checked)
			{
				// Gate passed and the scheduler is on, so both limits are cleared. Their PopTest
				// then sees an unchecked sender and does nothing further.
				m_ValueSingleton.Checked = false;
				m_RuleSingleton.Checked = false;
			}
		}

		/// <summary>
		/// Reflects the test.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void ReflectTest(object task, EventArgs pred)
		{
			// The editor is disposed when the using block ends, whatever the dialog result.
			using (var bandwithEditor = new FormBandwidth(false, ""))
			{
				// The editor is loaded from the scheduler's current tables, passed through
				// InitIssuer first.
				bandwithEditor.LoadTables(BandwidthScheduler.GetInstance().GetTables().InitIssuer());
				// Only OK applies the edited tables. Cancel leaves the scheduler untouched.
				if (bandwithEditor.ShowDialog() == DialogResult.OK)
				{
					// The edited tables are installed first, so the DefineIssuer call that follows
					// acts on them.
					BandwidthScheduler.GetInstance().SetTables(bandwithEditor.GetTables());
					// The target is "bandwidth.xml" inside the folder returned by PopInvocation.
					BandwidthScheduler.GetInstance().GetTables().DefineIssuer(Path.Combine(StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.PopInvocation(), "bandwidth.xml"));
				}
			}
		}

		/// <summary>
		/// Creates the test.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void CreateTest(object res, EventArgs col)
		{
			if (!WriterModelConsumer.ValidateStruct())
			{
				// Minimize-to-tray gate. On failure the box is cleared and ServiceRequest opens.
				_SystemSingleton.Checked = false;
				ServiceRequest rq = new ServiceRequest();
				rq.ShowDialog();
			}
		}

		/// <summary>
		/// Finds the test.
		/// </summary>
		/// <param name="item">The item.</param>
		private void FindTest(object item)
		{
			// Radio-style checking across the strip. With CheckOnClick, clicking the checked
			// button toggles it off first, and this loop turns it back on because it is the
			// clicked item.
			foreach (object o in _RequestSingleton.Items)
			{
				// Items that are not buttons are skipped, so other strip items are left alone.
				if (o is ToolStripButton)
				{
					if (o == item)
					{
						((ToolStripButton)o).Checked = true;
					}
					else
					{
						((ToolStripButton)o).Checked = false;
					}
				}
			}
		}

		/// <summary>
		/// Verifies the test.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void VerifyTest(object setup, EventArgs pol)
		{
			// Only tool strip buttons carry a page tag. Any other sender is ignored.
			if (setup is ToolStripButton)
			{
				FindTest(setup);
				// Tags "0" to "3" match the order in which CalculateTest adds the pages: General,
				// Logs, Proxy and mail.
				string key = ((ToolStripButton)setup).Tag as string;
				if (key != null)
				{
					// A missing or unknown tag checks the button through FindTest but leaves the
					// current page unchanged.
					switch (key)
					{
						case "0":
							{
								m_PrototypeSingleton.SelectedIndex = 0;
								break;
							}
						case "1":
							{
								m_PrototypeSingleton.SelectedIndex = 1;
								break;
							}
						case "2":
							{
								m_PrototypeSingleton.SelectedIndex = 2;
								break;
							}
						case "3":
							{
								m_PrototypeSingleton.SelectedIndex = 3;
								break;
							}
					}
				}
			}
		}

		/// <summary>
		/// Destroys the test.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void DestroyTest(object init, EventArgs reg)
		{
			// Both radio buttons' CheckedChanged events lead here or to DisableTest. Both compute
			// the state from the default-credentials button alone.
			descriptorSingleton.Enabled = !globalSingleton.Checked;
			helperSingleton.Enabled = !globalSingleton.Checked;
		}

		/// <summary>
		/// Disables the test.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void DisableTest(object last, EventArgs cfg)
		{
			// Same rule as DestroyTest, so it does not matter which radio button raised the event.
			descriptorSingleton.Enabled = !globalSingleton.Checked;
			helperSingleton.Enabled = !globalSingleton.Checked;
		}

		/// <summary>
		/// Sets the test.
		/// </summary>
		/// <param name="task">The email address.</param>
		/// <returns></returns>
		private bool SetTest(string task)
		{
			try
			{
				// MailAddress throws for empty or malformed text, and the catch turns that into
				// false.
				MailAddress m = new MailAddress(task);

				return (m.Address == task);
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Validates the test.
		/// </summary>
		/// <returns></returns>
		private bool ValidateTest()
		{
			// Host, sender, destination and sender name are required. User, password and port are
			// not checked here.
			if (_InvocationSingleton.Text.Length > 0
				&& _ComparatorSingleton.Text.Length > 0
				&& m_ContainerSingleton.Text.Length > 0
				&& _FilterSingleton.Text.Length > 0)
			{
				// The sender is checked first, so only the first bad address is reported.
				if (!SetTest(_ComparatorSingleton.Text))
				{
					MessageBox.Show(RuleListenerFilter.MoveTest().ViewTest( "NOTVALIDEMAIL", _ComparatorSingleton.Text), CalcStub(), MessageBoxButtons.OK, MessageBoxIcon.Error);
					return false;
				}
				// Destination address check, reached only after the sender passed.
				if (!SetTest(m_ContainerSingleton.Text))
				{
					MessageBox.Show(RuleListenerFilter.MoveTest().ViewTest( "NOTVALIDEMAIL", m_ContainerSingleton.Text), CalcStub(), MessageBoxButtons.OK, MessageBoxIcon.Error);
					return false;
				}
				return true;
			}
			// Reached when any of the four required boxes is empty.
			MessageBox.Show(RuleListenerFilter.MoveTest().InterruptTest( "ENTERREQUIRED"), CalcStub(), MessageBoxButtons.OK, MessageBoxIcon.Error);
			return false;
		}

		/// <summary>
		/// Customizes the test.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void CustomizeTest(object ident, EventArgs connection)
		{
			// Nothing is sent unless all required fields are present and both addresses pass
			// SetTest.
			if (!ValidateTest())
			{
				return;
			}

			try
			{
				// Message and client are built from the live box contents, not from stored
				// settings, so unsaved edits are tested.
				MailMessage email = new MailMessage();
				// Host text goes straight to the client. ValidateTest has already ensured it is
				// not empty.
				SmtpClient SMTP = new SmtpClient(_InvocationSingleton.Text);

				email.From = new MailAddress(_ComparatorSingleton.Text, _FilterSingleton.Text);
				email.To.Add(m_ContainerSingleton.Text);
				// With the prefix on and set to "[X] ", the subject becomes "[X] Test eMail". With
				// it off, the subject is just "Test eMail".
				email.Subject = (eventSingleton.Checked ? _ConfigurationSingleton.Text : "") + "Test eMail";
				email.Body = "This a test email sent from " + CalcStub();
				email.IsBodyHtml = false;

				// The drop-down only offers "25", "465" and "587". With no selection the text is
				// empty, and Parse throws a FormatException that the catch reports.
				SMTP.Port = Int32.Parse(_StructSingleton.Text);
				SMTP.UseDefaultCredentials = false;
				SMTP.EnableSsl = m_ExceptionSingleton.Checked;
				// Credentials use the raw box text, while CallTest stores these values through
				// ResolveSetter.
				SMTP.Credentials = new NetworkCredential(authenticationSingleton.Text, m_MerchantSingleton.Text);

				// Set just before sending. Send blocks the UI thread until the server answers or
				// an exception is thrown.
				this.Cursor = Cursors.WaitCursor;
				SMTP.Send(email);

				// Reached only after a successful send.
				MessageBox.Show(RuleListenerFilter.MoveTest().ViewTest( "EMAILSENT", m_ContainerSingleton.Text), CalcStub(), MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			catch (Exception ex)
			{
				// The cursor is reset before the error box appears, and again after the try block
				// for the success path.
				this.Cursor = Cursors.Default;

				MessageBox.Show(RuleListenerFilter.MoveTest().InterruptTest( "EMAILNOTSENT") + ": " + ex.Message, CalcStub(), MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			this.Cursor = Cursors.Default;
		}

		/// <summary>
		/// Visits the test.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void VisitTest(object v, EventArgs caller)
		{
		    // Load runs after the form's handle exists, which is when this hands the form to
		    // AwakeTest.
		    AwakeTest();
		}

		/// <summary>
		/// Awakes the test.
		/// </summary>
		private void AwakeTest()
		{
		    // Passes the form and true to OrderException on the object reached through
		    // SearchIndexer and CalcIndexer.
		    DicUtilsInstance.SearchIndexer().CalcIndexer().OrderException(this, true);
		}

		/// <summary>
		/// Releases the resources used by the form.
		/// </summary>
		/// <param name="isasset">true if managed and unmanaged objects should be disposed, false if only unmanaged disposal is desired.</param>
		protected override void Dispose(bool isasset)
		{
			// The container is released only on the disposing path and only when it has been set.
			if (isasset && infoDatabase != null)
				infoDatabase.Dispose();

			// The base class then disposes the child controls created in CalculateTest.
			base.Dispose(isasset);
		}
		private void CalculateTest()
		{
			// Supplies the four tool strip images stored for this form's type. The constructor
			// later replaces them.
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WrapperObserverWriter));
			// All controls are created first, then layout is suspended, properties are set, and
			// layout is resumed at the end.
			this._FacadeDatabase = new System.Windows.Forms.Button();
			this.m_TagDatabase = new System.Windows.Forms.Button();
			this._RequestSingleton = new System.Windows.Forms.ToolStrip();
			this._ClientSingleton = new System.Windows.Forms.ToolStripButton();
			this._ImporterSingleton = new System.Windows.Forms.ToolStripButton();
			this.threadSingleton = new System.Windows.Forms.ToolStripButton();
			this._AlgoSingleton = new System.Windows.Forms.ToolStripButton();
			this.m_PrototypeSingleton = new AirExplorer.Lists.BroadcasterTokenList();
			this.m_ServiceSingleton = new System.Windows.Forms.TabPage();
			this._ProxyDatabase = new System.Windows.Forms.TableLayoutPanel();
			this.procDatabase = new System.Windows.Forms.NumericUpDown();
			this.productDatabase = new System.Windows.Forms.Label();
			this._PolicyDatabase = new System.Windows.Forms.Label();
			this.m_WorkerDatabase = new System.Windows.Forms.NumericUpDown();
			this.m_InterpreterSingleton = new System.Windows.Forms.TableLayoutPanel();
			this.candidateSingleton = new System.Windows.Forms.CheckBox();
			this._FactorySingleton = new System.Windows.Forms.TableLayoutPanel();
			this.utilsSingleton = new System.Windows.Forms.Label();
			this.m_ObserverSingleton = new System.Windows.Forms.NumericUpDown();
			this.m_AnnotationSingleton = new System.Windows.Forms.TableLayoutPanel();
			this.baseSingleton = new System.Windows.Forms.CheckBox();
			this.listenerSingleton = new System.Windows.Forms.TableLayoutPanel();
			this._DispatcherSingleton = new System.Windows.Forms.TextBox();
			this._ErrorSingleton = new System.Windows.Forms.CheckBox();
			this.templateSingleton = new System.Windows.Forms.TableLayoutPanel();
			this._SystemSingleton = new System.Windows.Forms.CheckBox();
			this._MethodSingleton = new System.Windows.Forms.TableLayoutPanel();
			this.m_CollectionSingleton = new System.Windows.Forms.CheckBox();
			this._SchemaSingleton = new System.Windows.Forms.GroupBox();
			this._StrategySingleton = new System.Windows.Forms.TableLayoutPanel();
			this.predicateSingleton = new System.Windows.Forms.Button();
			this._CodeSingleton = new System.Windows.Forms.CheckBox();
			this.m_ClassSingleton = new System.Windows.Forms.TableLayoutPanel();
			this.m_ValueSingleton = new System.Windows.Forms.CheckBox();
			this.wrapperSingleton = new System.Windows.Forms.NumericUpDown();
			this.definitionSingleton = new System.Windows.Forms.Label();
			this.m_RoleSingleton = new System.Windows.Forms.TableLayoutPanel();
			this._RecordSingleton = new System.Windows.Forms.Label();
			this._BridgeSingleton = new System.Windows.Forms.NumericUpDown();
			this.m_RuleSingleton = new System.Windows.Forms.CheckBox();
			this._ParamsSingleton = new System.Windows.Forms.TableLayoutPanel();
			this._RefSingleton = new System.Windows.Forms.CheckBox();
			this.m_AdvisorSingleton = new System.Windows.Forms.TableLayoutPanel();
			this.m_IdentifierSingleton = new System.Windows.Forms.Label();
			this.m_ObjectSingleton = new System.Windows.Forms.TextBox();
			this._SingletonSingleton = new System.Windows.Forms.TableLayoutPanel();
			this.tokenizerSingleton = new System.Windows.Forms.CheckBox();
			this.m_PageSingleton = new System.Windows.Forms.TableLayoutPanel();
			this.m_CreatorSingleton = new System.Windows.Forms.ComboBox();
			this.m_CustomerSingleton = new System.Windows.Forms.Label();
			this._ModelSingleton = new System.Windows.Forms.TableLayoutPanel();
			this.m_AttributeSingleton = new System.Windows.Forms.ComboBox();
			this._TokenSingleton = new System.Windows.Forms.Label();
			this.expressionSingleton = new System.Windows.Forms.LinkLabel();
			this.m_PropertySingleton = new System.Windows.Forms.TabPage();
			this.decoratorSingleton = new System.Windows.Forms.TableLayoutPanel();
			this.managerSingleton = new System.Windows.Forms.CheckBox();
			this._MessageSingleton = new System.Windows.Forms.NumericUpDown();
			this.m_WriterSingleton = new System.Windows.Forms.Label();
			this.interceptorSingleton = new System.Windows.Forms.TableLayoutPanel();
			this._ParameterSingleton = new System.Windows.Forms.CheckBox();
			this._RegistrySingleton = new System.Windows.Forms.TableLayoutPanel();
			this.m_WatcherSingleton = new System.Windows.Forms.CheckBox();
			this.m_InstanceSingleton = new System.Windows.Forms.TextBox();
			this._DatabaseSingleton = new System.Windows.Forms.Button();
			this.queueSingleton = new System.Windows.Forms.TabPage();
			this._FieldSingleton = new System.Windows.Forms.GroupBox();
			this._SerializerSingleton = new System.Windows.Forms.TableLayoutPanel();
			this._ParamSingleton = new System.Windows.Forms.Label();
			this.helperSingleton = new System.Windows.Forms.TextBox();
			this.processorSingleton = new System.Windows.Forms.Label();
			this.descriptorSingleton = new System.Windows.Forms.TextBox();
			this._MapperSingleton = new System.Windows.Forms.RadioButton();
			this.globalSingleton = new System.Windows.Forms.RadioButton();
			this.m_IteratorSingleton = new System.Windows.Forms.Button();
			this.m_DicSingleton = new System.Windows.Forms.Label();
			this._ContextSingleton = new System.Windows.Forms.TabPage();
			this.rulesSingleton = new System.Windows.Forms.GroupBox();
			this.m_MappingSingleton = new System.Windows.Forms.TableLayoutPanel();
			this.m_ContainerSingleton = new System.Windows.Forms.TextBox();
			this._ComposerSingleton = new System.Windows.Forms.Label();
			this.visitorSingleton = new System.Windows.Forms.TableLayoutPanel();
			this._ConfigurationSingleton = new System.Windows.Forms.TextBox();
			this.eventSingleton = new System.Windows.Forms.CheckBox();
			this.consumerSingleton = new System.Windows.Forms.GroupBox();
			this.printerSingleton = new System.Windows.Forms.TableLayoutPanel();
			this.attrSingleton = new System.Windows.Forms.Label();
			this.m_ExceptionSingleton = new System.Windows.Forms.CheckBox();
			this.m_ParserSingleton = new System.Windows.Forms.Label();
			this.m_MerchantSingleton = new System.Windows.Forms.TextBox();
			this._GetterSingleton = new System.Windows.Forms.Label();
			this.authenticationSingleton = new System.Windows.Forms.TextBox();
			this._InvocationSingleton = new System.Windows.Forms.TextBox();
			this._StructSingleton = new System.Windows.Forms.ComboBox();
			this.m_ReaderSingleton = new System.Windows.Forms.Label();
			this._ConfigSingleton = new System.Windows.Forms.GroupBox();
			this._RegSingleton = new System.Windows.Forms.TableLayoutPanel();
			this._ComparatorSingleton = new System.Windows.Forms.TextBox();
			this.indexerSingleton = new System.Windows.Forms.Label();
			this._StubSingleton = new System.Windows.Forms.Label();
			this._FilterSingleton = new System.Windows.Forms.TextBox();
			this.exporterSingleton = new System.Windows.Forms.Button();
			this._ValSingleton = new System.Windows.Forms.Label();
			this._ProcessSingleton = new System.Windows.Forms.TableLayoutPanel();
			this.m_TestsSingleton = new System.Windows.Forms.CheckBox();
			// Layout is suspended on every container so that the many property changes below cause
			// one layout pass per container.
			this._RequestSingleton.SuspendLayout();
			this.m_PrototypeSingleton.SuspendLayout();
			this.m_ServiceSingleton.SuspendLayout();
			this._ProxyDatabase.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.procDatabase)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_WorkerDatabase)).BeginInit();
			// BeginInit on each spinner lets Minimum, Maximum and Value be set in any order
			// without range errors until EndInit.
			this.m_InterpreterSingleton.SuspendLayout();
			this._FactorySingleton.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_ObserverSingleton)).BeginInit();
			this.m_AnnotationSingleton.SuspendLayout();
			this.listenerSingleton.SuspendLayout();
			this.templateSingleton.SuspendLayout();
			this._MethodSingleton.SuspendLayout();
			this._SchemaSingleton.SuspendLayout();
			this._StrategySingleton.SuspendLayout();
			this.m_ClassSingleton.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.wrapperSingleton)).BeginInit();
			this.m_RoleSingleton.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._BridgeSingleton)).BeginInit();
			this._ParamsSingleton.SuspendLayout();
			this.m_AdvisorSingleton.SuspendLayout();
			this._SingletonSingleton.SuspendLayout();
			this.m_PageSingleton.SuspendLayout();
			this._ModelSingleton.SuspendLayout();
			this.m_PropertySingleton.SuspendLayout();
			this.decoratorSingleton.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._MessageSingleton)).BeginInit();
			this.interceptorSingleton.SuspendLayout();
			this._RegistrySingleton.SuspendLayout();
			this.queueSingleton.SuspendLayout();
			this._FieldSingleton.SuspendLayout();
			this._SerializerSingleton.SuspendLayout();
			this._ContextSingleton.SuspendLayout();
			this.rulesSingleton.SuspendLayout();
			this.m_MappingSingleton.SuspendLayout();
			this.visitorSingleton.SuspendLayout();
			this.consumerSingleton.SuspendLayout();
			this.printerSingleton.SuspendLayout();
			this._ConfigSingleton.SuspendLayout();
			this._RegSingleton.SuspendLayout();
			this._ProcessSingleton.SuspendLayout();
			// The form itself is suspended last and resumed last.
			this.SuspendLayout();
			// 
			// buttonCancel
			// 
			this._FacadeDatabase.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			// Cancel closes the modal dialog with DialogResult.Cancel and has no Click handler, so
			// nothing is saved.
			this._FacadeDatabase.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			// OK sits at x 443 and Cancel at x 524, both 75 wide. That leaves a 6-pixel gap (443 +
			// 75 = 518), and Cancel ends at 599, inside the 604-pixel client width.
			this._FacadeDatabase.Location = new System.Drawing.Point(524, 586);
			this._FacadeDatabase.Name = "buttonCancel";
			this._FacadeDatabase.Size = new System.Drawing.Size(75, 23);
			this._FacadeDatabase.TabIndex = 16;
			this._FacadeDatabase.Text = "Cancel";
			this._FacadeDatabase.UseVisualStyleBackColor = true;
			// 
			// buttonOK
			// 
			this.m_TagDatabase.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			// OK closes the dialog only after its Click handler, CallTest, has returned.
			this.m_TagDatabase.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.m_TagDatabase.Location = new System.Drawing.Point(443, 586);
			this.m_TagDatabase.Name = "buttonOK";
			this.m_TagDatabase.Size = new System.Drawing.Size(75, 23);
			this.m_TagDatabase.TabIndex = 15;
			this.m_TagDatabase.Text = "OK";
			this.m_TagDatabase.UseVisualStyleBackColor = true;
			// The only place settings are written back.
			this.m_TagDatabase.Click += new System.EventHandler(this.CallTest);
			// 
			// toolStrip1
			// 
			this._RequestSingleton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(32)))), ((int)(((byte)(32)))), ((int)(((byte)(32)))));
			// Docked on the left. Its width of 102 is where the page container begins.
			this._RequestSingleton.Dock = System.Windows.Forms.DockStyle.Left;
			this._RequestSingleton.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			// Images at 20x20, the same size the constructor requests for the replacements.
			this._RequestSingleton.ImageScalingSize = new System.Drawing.Size(20, 20);
			this._RequestSingleton.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._ClientSingleton,
            this._ImporterSingleton,
            this.threadSingleton,
            this._AlgoSingleton});
			this._RequestSingleton.Location = new System.Drawing.Point(0, 0);
			this._RequestSingleton.Name = "toolStrip1";
			// Height 614 equals the client height, so the strip runs the full height of the form.
			this._RequestSingleton.Size = new System.Drawing.Size(102, 614);
			this._RequestSingleton.TabIndex = 22;
			this._RequestSingleton.Text = "toolStrip1";
			// 
			// toolStripButtonGeneral
			// 
			this._ClientSingleton.Checked = true;
			// CheckOnClick alone would let several buttons stay checked. FindTest enforces one
			// checked button at a time.
			this._ClientSingleton.CheckOnClick = true;
			this._ClientSingleton.CheckState = System.Windows.Forms.CheckState.Checked;
			this._ClientSingleton.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonGeneral.Image")));
			this._ClientSingleton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this._ClientSingleton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this._ClientSingleton.Margin = new System.Windows.Forms.Padding(10, 10, 5, 5);
			this._ClientSingleton.Name = "toolStripButtonGeneral";
			this._ClientSingleton.Padding = new System.Windows.Forms.Padding(0, 0, 15, 0);
			this._ClientSingleton.Size = new System.Drawing.Size(84, 24);
			// Tag "0" selects page index 0 through VerifyTest.
			this._ClientSingleton.Tag = "0";
			this._ClientSingleton.Text = "General";
			// All four buttons share VerifyTest.
			this._ClientSingleton.Click += new System.EventHandler(this.VerifyTest);
			// 
			// toolStripButtonLogs
			// 
			this._ImporterSingleton.CheckOnClick = true;
			this._ImporterSingleton.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonLogs.Image")));
			this._ImporterSingleton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this._ImporterSingleton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this._ImporterSingleton.Margin = new System.Windows.Forms.Padding(10, 1, 5, 5);
			this._ImporterSingleton.Name = "toolStripButtonLogs";
			this._ImporterSingleton.Padding = new System.Windows.Forms.Padding(0, 0, 15, 0);
			this._ImporterSingleton.Size = new System.Drawing.Size(84, 24);
			// Tag "1" selects the logging page.
			this._ImporterSingleton.Tag = "1";
			this._ImporterSingleton.Text = "Logs";
			this._ImporterSingleton.Click += new System.EventHandler(this.VerifyTest);
			// 
			// toolStripButtonProxy
			// 
			this.threadSingleton.CheckOnClick = true;
			this.threadSingleton.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonProxy.Image")));
			this.threadSingleton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.threadSingleton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.threadSingleton.Margin = new System.Windows.Forms.Padding(10, 1, 5, 5);
			this.threadSingleton.Name = "toolStripButtonProxy";
			this.threadSingleton.Padding = new System.Windows.Forms.Padding(0, 0, 15, 0);
			this.threadSingleton.Size = new System.Drawing.Size(84, 24);
			// Tag "2" selects the proxy page.
			this.threadSingleton.Tag = "2";
			this.threadSingleton.Text = "Proxy";
			this.threadSingleton.Click += new System.EventHandler(this.VerifyTest);
			// 
			// toolStripButtoneMail
			// 
			this._AlgoSingleton.CheckOnClick = true;
			this._AlgoSingleton.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtoneMail.Image")));
			this._AlgoSingleton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this._AlgoSingleton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this._AlgoSingleton.Margin = new System.Windows.Forms.Padding(10, 1, 5, 5);
			this._AlgoSingleton.Name = "toolStripButtoneMail";
			this._AlgoSingleton.Padding = new System.Windows.Forms.Padding(0, 0, 15, 0);
			this._AlgoSingleton.Size = new System.Drawing.Size(84, 24);
			// Tag "3" selects the mail page.
			this._AlgoSingleton.Tag = "3";
			this._AlgoSingleton.Text = "eMail";
			this._AlgoSingleton.Click += new System.EventHandler(this.VerifyTest);
			// 
			// tabControl1
			// 
			this.m_PrototypeSingleton.Appearance = System.Windows.Forms.TabAppearance.FlatButtons;
			// Add order fixes the page indexes 0 to 3 that the button tags refer to.
			this.m_PrototypeSingleton.Controls.Add(this.m_ServiceSingleton);
			this.m_PrototypeSingleton.Controls.Add(this.m_PropertySingleton);
			this.m_PrototypeSingleton.Controls.Add(this.queueSingleton);
			this.m_PrototypeSingleton.Controls.Add(this._ContextSingleton);
			this.m_PrototypeSingleton.Dock = System.Windows.Forms.DockStyle.Top;
			// This header size is overwritten by the constructor with 0x1.
			this.m_PrototypeSingleton.ItemSize = new System.Drawing.Size(50, 10);
			// Starts at x 102, just right of the strip: 102 + 502 = 604, the client width.
			this.m_PrototypeSingleton.Location = new System.Drawing.Point(102, 0);
			this.m_PrototypeSingleton.Multiline = true;
			this.m_PrototypeSingleton.Name = "tabControl1";
			this.m_PrototypeSingleton.SelectedIndex = 0;
			this.m_PrototypeSingleton.Size = new System.Drawing.Size(502, 580);
			// Fixed size mode is what makes the constructor's one-pixel ItemSize take effect.
			this.m_PrototypeSingleton.SizeMode = System.Windows.Forms.TabSizeMode.Fixed;
			this.m_PrototypeSingleton.TabIndex = 26;
			// 
			// tabPageGeneral
			// 
			this.m_ServiceSingleton.BackColor = System.Drawing.Color.White;
			// Rows on this page are placed by absolute y position: 19 language, 49 theme, 85
			// transfer counts, 119 retries, 155 speed group, 272 and 303 command line, 335
			// parallel chunks, 365 password, 398 hidden files, 431 clear completed, 464 tray, 495
			// recycle bin and 529 context menu.
			this.m_ServiceSingleton.Controls.Add(this._ProcessSingleton);
			this.m_ServiceSingleton.Controls.Add(this._ProxyDatabase);
			this.m_ServiceSingleton.Controls.Add(this.m_InterpreterSingleton);
			this.m_ServiceSingleton.Controls.Add(this._FactorySingleton);
			this.m_ServiceSingleton.Controls.Add(this.m_AnnotationSingleton);
			this.m_ServiceSingleton.Controls.Add(this.listenerSingleton);
			this.m_ServiceSingleton.Controls.Add(this.templateSingleton);
			this.m_ServiceSingleton.Controls.Add(this._MethodSingleton);
			this.m_ServiceSingleton.Controls.Add(this._SchemaSingleton);
			this.m_ServiceSingleton.Controls.Add(this._ParamsSingleton);
			this.m_ServiceSingleton.Controls.Add(this.m_AdvisorSingleton);
			this.m_ServiceSingleton.Controls.Add(this._SingletonSingleton);
			this.m_ServiceSingleton.Controls.Add(this.m_PageSingleton);
			this.m_ServiceSingleton.Controls.Add(this._ModelSingleton);
			this.m_ServiceSingleton.Location = new System.Drawing.Point(4, 14);
			this.m_ServiceSingleton.Name = "tabPageGeneral";
			this.m_ServiceSingleton.Padding = new System.Windows.Forms.Padding(3);
			this.m_ServiceSingleton.Size = new System.Drawing.Size(494, 562);
			this.m_ServiceSingleton.TabIndex = 0;
			this.m_ServiceSingleton.Text = "General";
			// 
			// tableLayoutPanel1
			// 
			this._ProxyDatabase.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			// Five columns: uploads in columns 0 and 1, a 20-pixel spacer in column 2, and
			// downloads in columns 3 and 4.
			this._ProxyDatabase.ColumnCount = 5;
			this._ProxyDatabase.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this._ProxyDatabase.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this._ProxyDatabase.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
			this._ProxyDatabase.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this._ProxyDatabase.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this._ProxyDatabase.Controls.Add(this.procDatabase, 4, 0);
			this._ProxyDatabase.Controls.Add(this.productDatabase, 3, 0);
			this._ProxyDatabase.Controls.Add(this._PolicyDatabase, 0, 0);
			this._ProxyDatabase.Controls.Add(this.m_WorkerDatabase, 1, 0);
			this._ProxyDatabase.Location = new System.Drawing.Point(4, 85);
			this._ProxyDatabase.Name = "tableLayoutPanel1";
			this._ProxyDatabase.RowCount = 1;
			this._ProxyDatabase.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this._ProxyDatabase.Size = new System.Drawing.Size(475, 27);
			this._ProxyDatabase.TabIndex = 2;
			// 
			// numericUpDownDownloads
			// 
			this.procDatabase.Location = new System.Drawing.Point(319, 0);
			this.procDatabase.Margin = new System.Windows.Forms.Padding(0);
			// Four-int decimal constructor (low, mid, high, flags): {1, 0, 0, 0} is 1, so the
			// minimum count is 1.
			this.procDatabase.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.procDatabase.Name = "numericUpDownDownloads";
			this.procDatabase.Size = new System.Drawing.Size(53, 20);
			this.procDatabase.TabIndex = 1;
			// Initial value 1. InstantiateTest replaces it with the stored count.
			this.procDatabase.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			// Runs RegisterTest on every change, including the assignment made while loading.
			this.procDatabase.ValueChanged += new System.EventHandler(this.RegisterTest);
			// 
			// labelSimultaneousDownloads
			// 
			this.productDatabase.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.productDatabase.AutoSize = true;
			this.productDatabase.Location = new System.Drawing.Point(192, 0);
			this.productDatabase.Name = "labelSimultaneousDownloads";
			this.productDatabase.Size = new System.Drawing.Size(124, 27);
			this.productDatabase.TabIndex = 0;
			this.productDatabase.Text = "Simultaneous downloads";
			this.productDatabase.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// labelSimultaneousUploads
			// 
			this._PolicyDatabase.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this._PolicyDatabase.AutoSize = true;
			this._PolicyDatabase.Location = new System.Drawing.Point(3, 0);
			this._PolicyDatabase.Name = "labelSimultaneousUploads";
			this._PolicyDatabase.Size = new System.Drawing.Size(110, 27);
			this._PolicyDatabase.TabIndex = 0;
			this._PolicyDatabase.Text = "Simultaneous uploads";
			this._PolicyDatabase.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// numericUpDownUploads
			// 
			this.m_WorkerDatabase.Location = new System.Drawing.Point(116, 0);
			this.m_WorkerDatabase.Margin = new System.Windows.Forms.Padding(0);
			this.m_WorkerDatabase.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.m_WorkerDatabase.Name = "numericUpDownUploads";
			this.m_WorkerDatabase.Size = new System.Drawing.Size(53, 20);
			this.m_WorkerDatabase.TabIndex = 1;
			this.m_WorkerDatabase.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			// Runs NewTest on every change, including the assignment made while loading.
			this.m_WorkerDatabase.ValueChanged += new System.EventHandler(this.NewTest);
			// 
			// tableLayoutPanel7
			// 
			this.m_InterpreterSingleton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.m_InterpreterSingleton.ColumnCount = 2;
			this.m_InterpreterSingleton.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.m_InterpreterSingleton.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.m_InterpreterSingleton.Controls.Add(this.candidateSingleton, 0, 0);
			// Clear-completed row at y 431.
			this.m_InterpreterSingleton.Location = new System.Drawing.Point(4, 431);
			this.m_InterpreterSingleton.Name = "tableLayoutPanel7";
			this.m_InterpreterSingleton.RowCount = 1;
			this.m_InterpreterSingleton.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.m_InterpreterSingleton.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
			this.m_InterpreterSingleton.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
			this.m_InterpreterSingleton.Size = new System.Drawing.Size(475, 27);
			this.m_InterpreterSingleton.TabIndex = 7;
			// 
			// checkBoxClearCompleted
			// 
			this.candidateSingleton.AutoSize = true;
			this.candidateSingleton.Location = new System.Drawing.Point(3, 3);
			this.candidateSingleton.Name = "checkBoxClearCompleted";
			this.candidateSingleton.Size = new System.Drawing.Size(102, 17);
			this.candidateSingleton.TabIndex = 0;
			this.candidateSingleton.Text = "Clear completed";
			this.candidateSingleton.UseVisualStyleBackColor = true;
			// 
			// tableLayoutPanel3
			// 
			this._FactorySingleton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this._FactorySingleton.ColumnCount = 2;
			this._FactorySingleton.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this._FactorySingleton.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this._FactorySingleton.Controls.Add(this.utilsSingleton, 0, 0);
			this._FactorySingleton.Controls.Add(this.m_ObserverSingleton, 1, 0);
			this._FactorySingleton.Location = new System.Drawing.Point(4, 119);
			this._FactorySingleton.Name = "tableLayoutPanel3";
			this._FactorySingleton.RowCount = 1;
			this._FactorySingleton.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this._FactorySingleton.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
			this._FactorySingleton.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
			this._FactorySingleton.Size = new System.Drawing.Size(475, 27);
			this._FactorySingleton.TabIndex = 4;
			// 
			// labelRetries
			// 
			this.utilsSingleton.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.utilsSingleton.AutoSize = true;
			this.utilsSingleton.Location = new System.Drawing.Point(3, 0);
			this.utilsSingleton.Name = "labelRetries";
			this.utilsSingleton.Size = new System.Drawing.Size(40, 27);
			this.utilsSingleton.TabIndex = 0;
			this.utilsSingleton.Text = "Retries";
			this.utilsSingleton.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// numericUpDownRetries
			// 
			this.m_ObserverSingleton.Location = new System.Drawing.Point(49, 3);
			this.m_ObserverSingleton.Name = "numericUpDownRetries";
			this.m_ObserverSingleton.Size = new System.Drawing.Size(53, 20);
			this.m_ObserverSingleton.TabIndex = 1;
			// 
			// tableLayoutPanel6
			// 
			this.m_AnnotationSingleton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.m_AnnotationSingleton.ColumnCount = 2;
			this.m_AnnotationSingleton.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.m_AnnotationSingleton.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.m_AnnotationSingleton.Controls.Add(this.baseSingleton, 0, 0);
			this.m_AnnotationSingleton.Location = new System.Drawing.Point(4, 398);
			this.m_AnnotationSingleton.Name = "tableLayoutPanel6";
			this.m_AnnotationSingleton.RowCount = 1;
			this.m_AnnotationSingleton.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.m_AnnotationSingleton.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
			this.m_AnnotationSingleton.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
			this.m_AnnotationSingleton.Size = new System.Drawing.Size(475, 27);
			this.m_AnnotationSingleton.TabIndex = 6;
			// 
			// checkBoxHidden
			// 
			this.baseSingleton.AutoSize = true;
			this.baseSingleton.Location = new System.Drawing.Point(3, 3);
			this.baseSingleton.Name = "checkBoxHidden";
			this.baseSingleton.Size = new System.Drawing.Size(114, 17);
			this.baseSingleton.TabIndex = 0;
			this.baseSingleton.Text = "Show Hidden Files";
			this.baseSingleton.UseVisualStyleBackColor = true;
			// 
			// tableLayoutPanel5
			// 
			this.listenerSingleton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.listenerSingleton.ColumnCount = 2;
			this.listenerSingleton.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.listenerSingleton.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.listenerSingleton.Controls.Add(this._DispatcherSingleton, 1, 0);
			this.listenerSingleton.Controls.Add(this._ErrorSingleton, 0, 0);
			this.listenerSingleton.Location = new System.Drawing.Point(4, 365);
			this.listenerSingleton.Name = "tableLayoutPanel5";
			this.listenerSingleton.RowCount = 1;
			this.listenerSingleton.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.listenerSingleton.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
			this.listenerSingleton.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
			this.listenerSingleton.Size = new System.Drawing.Size(475, 27);
			this.listenerSingleton.TabIndex = 5;
			// 
			// textBoxPassword
			// 
			this._DispatcherSingleton.Location = new System.Drawing.Point(176, 3);
			this._DispatcherSingleton.Name = "textBoxPassword";
			// Masks typed characters, and the nine-asterisk placeholder as well.
			this._DispatcherSingleton.PasswordChar = '*';
			this._DispatcherSingleton.Size = new System.Drawing.Size(126, 20);
			this._DispatcherSingleton.TabIndex = 1;
			// 
			// checkBoxProtect
			// 
			this._ErrorSingleton.AutoSize = true;
			this._ErrorSingleton.Location = new System.Drawing.Point(3, 3);
			this._ErrorSingleton.Name = "checkBoxProtect";
			this._ErrorSingleton.Size = new System.Drawing.Size(167, 17);
			this._ErrorSingleton.TabIndex = 0;
			this._ErrorSingleton.Text = "Request password on start up";
			this._ErrorSingleton.UseVisualStyleBackColor = true;
			// Uses Click rather than CheckedChanged, so loading the stored value does not run
			// InitTest.
			this._ErrorSingleton.Click += new System.EventHandler(this.InitTest);
			// 
			// tableLayoutPanel16
			// 
			this.templateSingleton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.templateSingleton.ColumnCount = 2;
			this.templateSingleton.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.templateSingleton.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.templateSingleton.Controls.Add(this._SystemSingleton, 0, 0);
			this.templateSingleton.Location = new System.Drawing.Point(4, 464);
			this.templateSingleton.Name = "tableLayoutPanel16";
			this.templateSingleton.RowCount = 1;
			this.templateSingleton.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.templateSingleton.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
			this.templateSingleton.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
			this.templateSingleton.Size = new System.Drawing.Size(475, 27);
			this.templateSingleton.TabIndex = 20;
			// 
			// checkBoxMinimizeToTray
			// 
			this._SystemSingleton.AutoSize = true;
			this._SystemSingleton.Location = new System.Drawing.Point(3, 3);
			this._SystemSingleton.Name = "checkBoxMinimizeToTray";
			this._SystemSingleton.Size = new System.Drawing.Size(102, 17);
			this._SystemSingleton.TabIndex = 0;
			this._SystemSingleton.Text = "Minimize to Tray";
			this._SystemSingleton.UseVisualStyleBackColor = true;
			// Click only. CreateTest runs for user clicks, not for the load-time assignment.
			this._SystemSingleton.Click += new System.EventHandler(this.CreateTest);
			// 
			// tableLayoutPanel15
			// 
			this._MethodSingleton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this._MethodSingleton.ColumnCount = 2;
			this._MethodSingleton.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this._MethodSingleton.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this._MethodSingleton.Controls.Add(this.m_CollectionSingleton, 0, 0);
			this._MethodSingleton.Location = new System.Drawing.Point(4, 335);
			this._MethodSingleton.Name = "tableLayoutPanel15";
			this._MethodSingleton.RowCount = 1;
			this._MethodSingleton.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this._MethodSingleton.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
			this._MethodSingleton.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
			this._MethodSingleton.Size = new System.Drawing.Size(475, 27);
			this._MethodSingleton.TabIndex = 18;
			// 
			// checkBoxParallelChunks
			// 
			this.m_CollectionSingleton.AutoSize = true;
			this.m_CollectionSingleton.Location = new System.Drawing.Point(3, 3);
			this.m_CollectionSingleton.Name = "checkBoxParallelChunks";
			this.m_CollectionSingleton.Size = new System.Drawing.Size(321, 17);
			this.m_CollectionSingleton.TabIndex = 0;
			this.m_CollectionSingleton.Text = "Download large files in parallel segments to increase the speed";
			this.m_CollectionSingleton.UseVisualStyleBackColor = true;
			// CheckedChanged, unlike most gated boxes, so PatchTest also runs when InstantiateTest
			// loads a stored true.
			this.m_CollectionSingleton.CheckedChanged += new System.EventHandler(this.PatchTest);
			// 
			// groupBoxSpeedLimits
			// 
			this._SchemaSingleton.Controls.Add(this._StrategySingleton);
			this._SchemaSingleton.Controls.Add(this.m_ClassSingleton);
			this._SchemaSingleton.Controls.Add(this.m_RoleSingleton);
			this._SchemaSingleton.Location = new System.Drawing.Point(4, 155);
			this._SchemaSingleton.Name = "groupBoxSpeedLimits";
			// Group box 108 pixels tall at y 155. It holds the download row at 19, the upload row
			// at 50 and the scheduler row at 79.
			this._SchemaSingleton.Size = new System.Drawing.Size(479, 108);
			this._SchemaSingleton.TabIndex = 19;
			this._SchemaSingleton.TabStop = false;
			this._SchemaSingleton.Text = "Speed limits";
			// 
			// tableLayoutPanel2
			// 
			this._StrategySingleton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this._StrategySingleton.ColumnCount = 2;
			this._StrategySingleton.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this._StrategySingleton.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this._StrategySingleton.Controls.Add(this.predicateSingleton, 0, 0);
			this._StrategySingleton.Controls.Add(this._CodeSingleton, 0, 0);
			this._StrategySingleton.Location = new System.Drawing.Point(6, 79);
			this._StrategySingleton.Name = "tableLayoutPanel2";
			this._StrategySingleton.RowCount = 1;
			this._StrategySingleton.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this._StrategySingleton.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
			this._StrategySingleton.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
			this._StrategySingleton.Size = new System.Drawing.Size(467, 27);
			this._StrategySingleton.TabIndex = 11;
			// 
			// buttonEditBandwidth
			// 
			this.predicateSingleton.Location = new System.Drawing.Point(171, 3);
			this.predicateSingleton.Name = "buttonEditBandwidth";
			this.predicateSingleton.Size = new System.Drawing.Size(75, 21);
			this.predicateSingleton.TabIndex = 3;
			this.predicateSingleton.Text = "Edit...";
			this.predicateSingleton.UseVisualStyleBackColor = true;
			// Opens the bandwidth editor through ReflectTest.
			this.predicateSingleton.Click += new System.EventHandler(this.ReflectTest);
			// 
			// checkBoxBandwidthScheduller
			// 
			this._CodeSingleton.AutoSize = true;
			this._CodeSingleton.Location = new System.Drawing.Point(3, 3);
			this._CodeSingleton.Name = "checkBoxBandwidthScheduller";
			this._CodeSingleton.Size = new System.Drawing.Size(162, 17);
			this._CodeSingleton.TabIndex = 0;
			this._CodeSingleton.Text = "Enable bandwidth scheduller";
			this._CodeSingleton.UseVisualStyleBackColor = true;
			// CheckedChanged runs CalcTest in both directions, including when PopTest clears this
			// box.
			this._CodeSingleton.CheckedChanged += new System.EventHandler(this.CalcTest);
			// 
			// tableLayoutPanel8
			// 
			this.m_ClassSingleton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.m_ClassSingleton.ColumnCount = 3;
			this.m_ClassSingleton.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.m_ClassSingleton.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			// Third column fixed at 285 pixels, holding the unit label.
			this.m_ClassSingleton.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 285F));
			this.m_ClassSingleton.Controls.Add(this.m_ValueSingleton, 0, 0);
			this.m_ClassSingleton.Controls.Add(this.wrapperSingleton, 1, 0);
			this.m_ClassSingleton.Controls.Add(this.definitionSingleton, 2, 0);
			this.m_ClassSingleton.Location = new System.Drawing.Point(6, 19);
			this.m_ClassSingleton.Name = "tableLayoutPanel8";
			this.m_ClassSingleton.RowCount = 1;
			this.m_ClassSingleton.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.m_ClassSingleton.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
			this.m_ClassSingleton.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
			this.m_ClassSingleton.Size = new System.Drawing.Size(467, 27);
			this.m_ClassSingleton.TabIndex = 8;
			// 
			// checkBoxDownloadSpeedLimit
			// 
			this.m_ValueSingleton.AutoSize = true;
			this.m_ValueSingleton.Location = new System.Drawing.Point(3, 3);
			this.m_ValueSingleton.Name = "checkBoxDownloadSpeedLimit";
			this.m_ValueSingleton.Size = new System.Drawing.Size(132, 17);
			this.m_ValueSingleton.TabIndex = 0;
			this.m_ValueSingleton.Text = "Limit Download Speed";
			this.m_ValueSingleton.UseVisualStyleBackColor = true;
			// CheckedChanged runs PopTest before Click runs SelectTest for the same user click.
			this.m_ValueSingleton.CheckedChanged += new System.EventHandler(this.PopTest);
			this.m_ValueSingleton.Click += new System.EventHandler(this.SelectTest);
			// 
			// numericUpDownDownloadSpeed
			// 
			this.wrapperSingleton.Location = new System.Drawing.Point(138, 0);
			this.wrapperSingleton.Margin = new System.Windows.Forms.Padding(0);
			// {1000000, 0, 0, 0} is 1000000, the upper bound that the load path does not clamp
			// against.
			this.wrapperSingleton.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
			// Minimum 50. InstantiateTest raises lower stored values to this.
			this.wrapperSingleton.Minimum = new decimal(new int[] {
            50,
            0,
            0,
            0});
			this.wrapperSingleton.Name = "numericUpDownDownloadSpeed";
			this.wrapperSingleton.Size = new System.Drawing.Size(58, 20);
			this.wrapperSingleton.TabIndex = 1;
			// Starts at 100. This value is kept only if loading assigns nothing else.
			this.wrapperSingleton.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
			// 
			// label1
			// 
			this.definitionSingleton.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.definitionSingleton.AutoSize = true;
			this.definitionSingleton.Location = new System.Drawing.Point(199, 0);
			this.definitionSingleton.Name = "label1";
			this.definitionSingleton.Size = new System.Drawing.Size(279, 27);
			this.definitionSingleton.TabIndex = 2;
			// Unit label for the download spinner.
			this.definitionSingleton.Text = "KB/s";
			this.definitionSingleton.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// tableLayoutPanel9
			// 
			this.m_RoleSingleton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.m_RoleSingleton.ColumnCount = 3;
			this.m_RoleSingleton.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.m_RoleSingleton.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			// Third column fixed at 299 pixels for the upload unit label.
			this.m_RoleSingleton.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 299F));
			this.m_RoleSingleton.Controls.Add(this._RecordSingleton, 0, 0);
			this.m_RoleSingleton.Controls.Add(this._BridgeSingleton, 0, 0);
			this.m_RoleSingleton.Controls.Add(this.m_RuleSingleton, 0, 0);
			this.m_RoleSingleton.Location = new System.Drawing.Point(6, 50);
			this.m_RoleSingleton.Name = "tableLayoutPanel9";
			this.m_RoleSingleton.RowCount = 1;
			this.m_RoleSingleton.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.m_RoleSingleton.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
			this.m_RoleSingleton.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
			this.m_RoleSingleton.Size = new System.Drawing.Size(467, 27);
			this.m_RoleSingleton.TabIndex = 9;
			// 
			// label2
			// 
			this._RecordSingleton.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this._RecordSingleton.AutoSize = true;
			this._RecordSingleton.Location = new System.Drawing.Point(185, 0);
			this._RecordSingleton.Name = "label2";
			this._RecordSingleton.Size = new System.Drawing.Size(293, 27);
			this._RecordSingleton.TabIndex = 2;
			this._RecordSingleton.Text = "KB/s";
			this._RecordSingleton.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// numericUpDownUploadSpeed
			// 
			this._BridgeSingleton.Location = new System.Drawing.Point(124, 0);
			this._BridgeSingleton.Margin = new System.Windows.Forms.Padding(0);
			this._BridgeSingleton.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
			// Same 50 minimum as the download spinner, and the load path clamps to it the same
			// way.
			this._BridgeSingleton.Minimum = new decimal(new int[] {
            50,
            0,
            0,
            0});
			this._BridgeSingleton.Name = "numericUpDownUploadSpeed";
			this._BridgeSingleton.Size = new System.Drawing.Size(58, 20);
			this._BridgeSingleton.TabIndex = 1;
			this._BridgeSingleton.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
			// 
			// checkBoxUploadSpeedLimit
			// 
			this.m_RuleSingleton.AutoSize = true;
			this.m_RuleSingleton.Location = new System.Drawing.Point(3, 3);
			this.m_RuleSingleton.Name = "checkBoxUploadSpeedLimit";
			this.m_RuleSingleton.Size = new System.Drawing.Size(118, 17);
			this.m_RuleSingleton.TabIndex = 0;
			this.m_RuleSingleton.Text = "Limit Upload Speed";
			this.m_RuleSingleton.UseVisualStyleBackColor = true;
			// Same two-handler pairing as the download box: PopTest on change and DefineTest on
			// click.
			this.m_RuleSingleton.CheckedChanged += new System.EventHandler(this.PopTest);
			this.m_RuleSingleton.Click += new System.EventHandler(this.DefineTest);
			// 
			// tableLayoutPanel14
			// 
			this._ParamsSingleton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this._ParamsSingleton.ColumnCount = 2;
			this._ParamsSingleton.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this._ParamsSingleton.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this._ParamsSingleton.Controls.Add(this._RefSingleton, 0, 0);
			this._ParamsSingleton.Location = new System.Drawing.Point(4, 495);
			this._ParamsSingleton.Name = "tableLayoutPanel14";
			this._ParamsSingleton.RowCount = 1;
			this._ParamsSingleton.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this._ParamsSingleton.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
			this._ParamsSingleton.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
			this._ParamsSingleton.Size = new System.Drawing.Size(476, 27);
			this._ParamsSingleton.TabIndex = 17;
			// 
			// checkBoxRecycleBin
			// 
			this._RefSingleton.AutoSize = true;
			this._RefSingleton.Location = new System.Drawing.Point(3, 3);
			this._RefSingleton.Name = "checkBoxRecycleBin";
			this._RefSingleton.Size = new System.Drawing.Size(417, 17);
			this._RefSingleton.TabIndex = 0;
			// Long text split over two literals. The label width of 417 fits the joined string.
			this._RefSingleton.Text = "Don\'t move local files to the recycle bin, remove the files immediately when delet" +
    "ed.";
			this._RefSingleton.UseVisualStyleBackColor = true;
			// 
			// tableLayoutPanel13
			// 
			this.m_AdvisorSingleton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.m_AdvisorSingleton.ColumnCount = 2;
			this.m_AdvisorSingleton.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.m_AdvisorSingleton.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.m_AdvisorSingleton.Controls.Add(this.m_IdentifierSingleton, 0, 0);
			this.m_AdvisorSingleton.Controls.Add(this.m_ObjectSingleton, 1, 0);
			this.m_AdvisorSingleton.Location = new System.Drawing.Point(0, 303);
			this.m_AdvisorSingleton.Name = "tableLayoutPanel13";
			this.m_AdvisorSingleton.RowCount = 1;
			this.m_AdvisorSingleton.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.m_AdvisorSingleton.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
			this.m_AdvisorSingleton.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
			this.m_AdvisorSingleton.Size = new System.Drawing.Size(476, 27);
			this.m_AdvisorSingleton.TabIndex = 13;
			// 
			// labelCommandLine
			// 
			this.m_IdentifierSingleton.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.m_IdentifierSingleton.AutoSize = true;
			this.m_IdentifierSingleton.Location = new System.Drawing.Point(3, 0);
			this.m_IdentifierSingleton.Name = "labelCommandLine";
			this.m_IdentifierSingleton.Size = new System.Drawing.Size(129, 27);
			this.m_IdentifierSingleton.TabIndex = 0;
			this.m_IdentifierSingleton.Text = "Command Line Password:";
			this.m_IdentifierSingleton.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// textBoxCommandLine
			// 
			this.m_ObjectSingleton.Location = new System.Drawing.Point(138, 3);
			this.m_ObjectSingleton.Name = "textBoxCommandLine";
			// Masks the command-line password and its placeholder.
			this.m_ObjectSingleton.PasswordChar = '*';
			this.m_ObjectSingleton.Size = new System.Drawing.Size(165, 20);
			this.m_ObjectSingleton.TabIndex = 1;
			// 
			// tableLayoutPanel12
			// 
			this._SingletonSingleton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this._SingletonSingleton.ColumnCount = 2;
			this._SingletonSingleton.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this._SingletonSingleton.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this._SingletonSingleton.Controls.Add(this.tokenizerSingleton, 0, 0);
			this._SingletonSingleton.Location = new System.Drawing.Point(3, 272);
			this._SingletonSingleton.Name = "tableLayoutPanel12";
			this._SingletonSingleton.RowCount = 1;
			this._SingletonSingleton.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this._SingletonSingleton.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
			this._SingletonSingleton.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
			this._SingletonSingleton.Size = new System.Drawing.Size(476, 27);
			this._SingletonSingleton.TabIndex = 12;
			// 
			// checkBoxCommandLine
			// 
			this.tokenizerSingleton.AutoSize = true;
			this.tokenizerSingleton.Location = new System.Drawing.Point(3, 3);
			this.tokenizerSingleton.Name = "checkBoxCommandLine";
			this.tokenizerSingleton.Size = new System.Drawing.Size(172, 17);
			this.tokenizerSingleton.TabIndex = 0;
			this.tokenizerSingleton.Text = "Enable Command Line Support";
			this.tokenizerSingleton.UseVisualStyleBackColor = true;
			// Click runs UpdateTest, which also enables or disables the password box.
			this.tokenizerSingleton.Click += new System.EventHandler(this.UpdateTest);
			// 
			// tableLayoutPanel22
			// 
			this.m_PageSingleton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.m_PageSingleton.ColumnCount = 3;
			this.m_PageSingleton.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.m_PageSingleton.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.m_PageSingleton.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 369F));
			this.m_PageSingleton.Controls.Add(this.m_CreatorSingleton, 1, 0);
			this.m_PageSingleton.Controls.Add(this.m_CustomerSingleton, 0, 0);
			this.m_PageSingleton.Location = new System.Drawing.Point(4, 49);
			this.m_PageSingleton.Name = "tableLayoutPanel22";
			this.m_PageSingleton.RowCount = 1;
			this.m_PageSingleton.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.m_PageSingleton.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
			this.m_PageSingleton.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
			this.m_PageSingleton.Size = new System.Drawing.Size(475, 27);
			this.m_PageSingleton.TabIndex = 21;
			// 
			// comboBoxTheme
			// 
			this.m_CreatorSingleton.DropDownHeight = 400;
			// DropDownList accepts only the three listed items, which is why an unknown stored
			// theme leaves no selection.
			this.m_CreatorSingleton.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_CreatorSingleton.DropDownWidth = 180;
			this.m_CreatorSingleton.FormattingEnabled = true;
			this.m_CreatorSingleton.IntegralHeight = false;
			// Item order matters: CompareTest relies on index 0 being "Auto".
			this.m_CreatorSingleton.Items.AddRange(new object[] {
            "Auto",
            "Light",
            "Dark"});
			this.m_CreatorSingleton.Location = new System.Drawing.Point(49, 3);
			this.m_CreatorSingleton.MaxDropDownItems = 24;
			this.m_CreatorSingleton.Name = "comboBoxTheme";
			this.m_CreatorSingleton.Size = new System.Drawing.Size(125, 21);
			this.m_CreatorSingleton.TabIndex = 1;
			// 
			// labelTheme
			// 
			this.m_CustomerSingleton.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.m_CustomerSingleton.AutoSize = true;
			this.m_CustomerSingleton.Location = new System.Drawing.Point(3, 0);
			this.m_CustomerSingleton.Name = "labelTheme";
			this.m_CustomerSingleton.Size = new System.Drawing.Size(40, 27);
			this.m_CustomerSingleton.TabIndex = 0;
			this.m_CustomerSingleton.Text = "Theme";
			this.m_CustomerSingleton.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// tableLayoutPanel4
			// 
			this._ModelSingleton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this._ModelSingleton.ColumnCount = 3;
			this._ModelSingleton.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this._ModelSingleton.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this._ModelSingleton.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 369F));
			this._ModelSingleton.Controls.Add(this.m_AttributeSingleton, 1, 0);
			this._ModelSingleton.Controls.Add(this._TokenSingleton, 0, 0);
			this._ModelSingleton.Controls.Add(this.expressionSingleton, 2, 0);
			this._ModelSingleton.Location = new System.Drawing.Point(4, 19);
			this._ModelSingleton.Name = "tableLayoutPanel4";
			this._ModelSingleton.RowCount = 1;
			this._ModelSingleton.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this._ModelSingleton.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
			this._ModelSingleton.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
			this._ModelSingleton.Size = new System.Drawing.Size(475, 27);
			this._ModelSingleton.TabIndex = 0;
			// 
			// comboBoxLanguage
			// 
			this.m_AttributeSingleton.DropDownHeight = 400;
			// Items come only from the data binding in InstantiateTest. None are added here.
			this.m_AttributeSingleton.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_AttributeSingleton.DropDownWidth = 180;
			this.m_AttributeSingleton.FormattingEnabled = true;
			this.m_AttributeSingleton.IntegralHeight = false;
			this.m_AttributeSingleton.Location = new System.Drawing.Point(64, 3);
			this.m_AttributeSingleton.MaxDropDownItems = 24;
			this.m_AttributeSingleton.Name = "comboBoxLanguage";
			this.m_AttributeSingleton.Size = new System.Drawing.Size(203, 21);
			this.m_AttributeSingleton.TabIndex = 1;
			// 
			// labelLanguage
			// 
			this._TokenSingleton.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this._TokenSingleton.AutoSize = true;
			this._TokenSingleton.Location = new System.Drawing.Point(3, 0);
			this._TokenSingleton.Name = "labelLanguage";
			this._TokenSingleton.Size = new System.Drawing.Size(55, 27);
			this._TokenSingleton.TabIndex = 0;
			this._TokenSingleton.Text = "Language";
			this._TokenSingleton.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// linkLabelGetMoreLanguages
			// 
			this.expressionSingleton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
			this.expressionSingleton.AutoSize = true;
			this.expressionSingleton.Location = new System.Drawing.Point(273, 0);
			this.expressionSingleton.Name = "linkLabelGetMoreLanguages";
			this.expressionSingleton.Size = new System.Drawing.Size(112, 27);
			this.expressionSingleton.TabIndex = 1;
			this.expressionSingleton.TabStop = true;
			this.expressionSingleton.Text = "Get More languages...";
			this.expressionSingleton.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// Link clicks run PrintTest.
			this.expressionSingleton.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.PrintTest);
			// 
			// tabPageLogs
			// 
			this.m_PropertySingleton.BackColor = System.Drawing.Color.White;
			// Logging page holding three rows: detailed log at y 17, log to file at y 50 and the
			// new-file row at y 83.
			this.m_PropertySingleton.Controls.Add(this.decoratorSingleton);
			this.m_PropertySingleton.Controls.Add(this.interceptorSingleton);
			this.m_PropertySingleton.Controls.Add(this._RegistrySingleton);
			this.m_PropertySingleton.Location = new System.Drawing.Point(4, 14);
			this.m_PropertySingleton.Name = "tabPageLogs";
			this.m_PropertySingleton.Padding = new System.Windows.Forms.Padding(3);
			this.m_PropertySingleton.Size = new System.Drawing.Size(494, 532);
			this.m_PropertySingleton.TabIndex = 1;
			this.m_PropertySingleton.Text = "Logs";
			// 
			// tableLayoutPanel23
			// 
			this.decoratorSingleton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.decoratorSingleton.ColumnCount = 3;
			this.decoratorSingleton.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.decoratorSingleton.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			// Third column fixed at 203 pixels, holding the MB unit label.
			this.decoratorSingleton.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 203F));
			this.decoratorSingleton.Controls.Add(this.managerSingleton, 0, 0);
			this.decoratorSingleton.Controls.Add(this._MessageSingleton, 1, 0);
			this.decoratorSingleton.Controls.Add(this.m_WriterSingleton, 2, 0);
			this.decoratorSingleton.Location = new System.Drawing.Point(4, 83);
			this.decoratorSingleton.Name = "tableLayoutPanel23";
			this.decoratorSingleton.RowCount = 1;
			this.decoratorSingleton.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.decoratorSingleton.Size = new System.Drawing.Size(470, 27);
			this.decoratorSingleton.TabIndex = 13;
			// 
			// checkBoxLogNewFile
			// 
			this.managerSingleton.AutoSize = true;
			this.managerSingleton.Location = new System.Drawing.Point(3, 3);
			this.managerSingleton.Name = "checkBoxLogNewFile";
			this.managerSingleton.Size = new System.Drawing.Size(196, 17);
			this.managerSingleton.TabIndex = 0;
			this.managerSingleton.Text = "Create a new file automatically after ";
			this.managerSingleton.UseVisualStyleBackColor = true;
			// 
			// numericUpDownLogFileSize
			// 
			this._MessageSingleton.Location = new System.Drawing.Point(202, 0);
			this._MessageSingleton.Margin = new System.Windows.Forms.Padding(0);
			// Log size range is 1 to 1000000, starting at 100, which matches the load default.
			this._MessageSingleton.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
			this._MessageSingleton.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this._MessageSingleton.Name = "numericUpDownLogFileSize";
			this._MessageSingleton.Size = new System.Drawing.Size(76, 20);
			this._MessageSingleton.TabIndex = 1;
			this._MessageSingleton.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
			// 
			// label3
			// 
			this.m_WriterSingleton.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.m_WriterSingleton.AutoSize = true;
			this.m_WriterSingleton.Location = new System.Drawing.Point(278, 7);
			this.m_WriterSingleton.Margin = new System.Windows.Forms.Padding(0);
			this.m_WriterSingleton.Name = "label3";
			this.m_WriterSingleton.Size = new System.Drawing.Size(23, 13);
			this.m_WriterSingleton.TabIndex = 2;
			this.m_WriterSingleton.Text = "MB";
			// 
			// tableLayoutPanel10
			// 
			this.interceptorSingleton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.interceptorSingleton.ColumnCount = 2;
			this.interceptorSingleton.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.interceptorSingleton.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.interceptorSingleton.Controls.Add(this._ParameterSingleton, 0, 0);
			this.interceptorSingleton.Location = new System.Drawing.Point(4, 17);
			this.interceptorSingleton.Name = "tableLayoutPanel10";
			this.interceptorSingleton.RowCount = 1;
			this.interceptorSingleton.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.interceptorSingleton.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
			this.interceptorSingleton.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
			this.interceptorSingleton.Size = new System.Drawing.Size(475, 27);
			this.interceptorSingleton.TabIndex = 10;
			// 
			// checkBoxLogLevel
			// 
			this._ParameterSingleton.AutoSize = true;
			this._ParameterSingleton.Location = new System.Drawing.Point(3, 3);
			this._ParameterSingleton.Name = "checkBoxLogLevel";
			this._ParameterSingleton.Size = new System.Drawing.Size(111, 17);
			this._ParameterSingleton.TabIndex = 0;
			this._ParameterSingleton.Text = "Detailed Log level";
			this._ParameterSingleton.UseVisualStyleBackColor = true;
			// 
			// tableLayoutPanel11
			// 
			this._RegistrySingleton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this._RegistrySingleton.ColumnCount = 3;
			this._RegistrySingleton.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			// The middle column takes the remaining width, so the path box stretches between the
			// check box and the browse button.
			this._RegistrySingleton.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this._RegistrySingleton.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this._RegistrySingleton.Controls.Add(this.m_WatcherSingleton, 0, 0);
			this._RegistrySingleton.Controls.Add(this.m_InstanceSingleton, 1, 0);
			this._RegistrySingleton.Controls.Add(this._DatabaseSingleton, 2, 0);
			this._RegistrySingleton.Location = new System.Drawing.Point(4, 50);
			this._RegistrySingleton.Name = "tableLayoutPanel11";
			this._RegistrySingleton.RowCount = 1;
			this._RegistrySingleton.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this._RegistrySingleton.Size = new System.Drawing.Size(475, 27);
			this._RegistrySingleton.TabIndex = 11;
			// 
			// checkBoxLogToFile
			// 
			this.m_WatcherSingleton.AutoSize = true;
			this.m_WatcherSingleton.Location = new System.Drawing.Point(3, 3);
			this.m_WatcherSingleton.Name = "checkBoxLogToFile";
			this.m_WatcherSingleton.Size = new System.Drawing.Size(72, 17);
			this.m_WatcherSingleton.TabIndex = 0;
			this.m_WatcherSingleton.Text = "Log to file";
			this.m_WatcherSingleton.UseVisualStyleBackColor = true;
			// Click runs the InsertTest gate.
			this.m_WatcherSingleton.Click += new System.EventHandler(this.InsertTest);
			// 
			// textBoxLogPath
			// 
			this.m_InstanceSingleton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.m_InstanceSingleton.Location = new System.Drawing.Point(81, 3);
			this.m_InstanceSingleton.Name = "textBoxLogPath";
			// Read-only so the folder can only be changed through the browse dialog.
			this.m_InstanceSingleton.ReadOnly = true;
			this.m_InstanceSingleton.Size = new System.Drawing.Size(310, 20);
			this.m_InstanceSingleton.TabIndex = 1;
			// 
			// buttonBrowseLog
			// 
			this._DatabaseSingleton.Location = new System.Drawing.Point(397, 3);
			this._DatabaseSingleton.Name = "buttonBrowseLog";
			this._DatabaseSingleton.Size = new System.Drawing.Size(75, 21);
			this._DatabaseSingleton.TabIndex = 2;
			this._DatabaseSingleton.Text = "Browse...";
			this._DatabaseSingleton.UseVisualStyleBackColor = true;
			// Browse runs CloneTest.
			this._DatabaseSingleton.Click += new System.EventHandler(this.CloneTest);
			// 
			// tabPageProxy
			// 
			this.queueSingleton.BackColor = System.Drawing.Color.White;
			// Proxy page with a single group box holding the label, the change button, two radio
			// buttons and the credential row.
			this.queueSingleton.Controls.Add(this._FieldSingleton);
			this.queueSingleton.Location = new System.Drawing.Point(4, 14);
			this.queueSingleton.Name = "tabPageProxy";
			this.queueSingleton.Padding = new System.Windows.Forms.Padding(3);
			this.queueSingleton.Size = new System.Drawing.Size(494, 532);
			this.queueSingleton.TabIndex = 2;
			this.queueSingleton.Text = "proxy";
			// 
			// groupBoxConnection
			// 
			this._FieldSingleton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this._FieldSingleton.Controls.Add(this._SerializerSingleton);
			this._FieldSingleton.Controls.Add(this._MapperSingleton);
			this._FieldSingleton.Controls.Add(this.globalSingleton);
			this._FieldSingleton.Controls.Add(this.m_IteratorSingleton);
			this._FieldSingleton.Controls.Add(this.m_DicSingleton);
			this._FieldSingleton.Location = new System.Drawing.Point(4, 16);
			this._FieldSingleton.Name = "groupBoxConnection";
			this._FieldSingleton.Size = new System.Drawing.Size(475, 189);
			this._FieldSingleton.TabIndex = 1;
			this._FieldSingleton.TabStop = false;
			this._FieldSingleton.Text = "Connection";
			// 
			// tableLayoutPanel17
			// 
			this._SerializerSingleton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this._SerializerSingleton.ColumnCount = 4;
			this._SerializerSingleton.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this._SerializerSingleton.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this._SerializerSingleton.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this._SerializerSingleton.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this._SerializerSingleton.Controls.Add(this._ParamSingleton, 0, 0);
			this._SerializerSingleton.Controls.Add(this.helperSingleton, 1, 0);
			this._SerializerSingleton.Controls.Add(this.processorSingleton, 2, 0);
			this._SerializerSingleton.Controls.Add(this.descriptorSingleton, 3, 0);
			this._SerializerSingleton.Location = new System.Drawing.Point(12, 141);
			this._SerializerSingleton.Name = "tableLayoutPanel17";
			this._SerializerSingleton.RowCount = 1;
			this._SerializerSingleton.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this._SerializerSingleton.Size = new System.Drawing.Size(456, 27);
			this._SerializerSingleton.TabIndex = 4;
			// 
			// labelProxyUser
			// 
			this._ParamSingleton.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this._ParamSingleton.AutoSize = true;
			this._ParamSingleton.Location = new System.Drawing.Point(3, 0);
			this._ParamSingleton.Name = "labelProxyUser";
			this._ParamSingleton.Size = new System.Drawing.Size(32, 27);
			this._ParamSingleton.TabIndex = 0;
			this._ParamSingleton.Text = "User:";
			this._ParamSingleton.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// textBoxProxyUser
			// 
			this.helperSingleton.Enabled = false;
			this.helperSingleton.Location = new System.Drawing.Point(41, 3);
			this.helperSingleton.Name = "textBoxProxyUser";
			this.helperSingleton.Size = new System.Drawing.Size(91, 20);
			this.helperSingleton.TabIndex = 1;
			// 
			// labelProxyPassword
			// 
			this.processorSingleton.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.processorSingleton.AutoSize = true;
			this.processorSingleton.Location = new System.Drawing.Point(138, 0);
			this.processorSingleton.Name = "labelProxyPassword";
			this.processorSingleton.Size = new System.Drawing.Size(56, 27);
			this.processorSingleton.TabIndex = 2;
			this.processorSingleton.Text = "Password:";
			this.processorSingleton.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// textBoxProxyPassword
			// 
			this.descriptorSingleton.Enabled = false;
			this.descriptorSingleton.Location = new System.Drawing.Point(200, 3);
			this.descriptorSingleton.Name = "textBoxProxyPassword";
			this.descriptorSingleton.PasswordChar = '*';
			this.descriptorSingleton.Size = new System.Drawing.Size(91, 20);
			this.descriptorSingleton.TabIndex = 3;
			// 
			// radioButtonProxyEnterUser
			// 
			this._MapperSingleton.AutoSize = true;
			this._MapperSingleton.Location = new System.Drawing.Point(7, 113);
			this._MapperSingleton.Name = "radioButtonProxyEnterUser";
			this._MapperSingleton.Size = new System.Drawing.Size(265, 17);
			this._MapperSingleton.TabIndex = 3;
			this._MapperSingleton.Text = "Specify user and password for proxy authentication";
			this._MapperSingleton.UseVisualStyleBackColor = true;
			// Either radio button's change updates the credential boxes.
			this._MapperSingleton.CheckedChanged += new System.EventHandler(this.DisableTest);
			// 
			// radioButtonProxyUseDefault
			// 
			this.globalSingleton.AutoSize = true;
			// Checked by default. InstantiateTest overrides it with the stored value.
			this.globalSingleton.Checked = true;
			this.globalSingleton.Location = new System.Drawing.Point(7, 86);
			this.globalSingleton.Name = "radioButtonProxyUseDefault";
			this.globalSingleton.Size = new System.Drawing.Size(400, 17);
			this.globalSingleton.TabIndex = 2;
			this.globalSingleton.TabStop = true;
			this.globalSingleton.Text = "Use default Windows user for proxy authentication or no authentication required";
			this.globalSingleton.UseVisualStyleBackColor = true;
			this.globalSingleton.CheckedChanged += new System.EventHandler(this.DestroyTest);
			// 
			// buttonProxy
			// 
			this.m_IteratorSingleton.AutoSize = true;
			this.m_IteratorSingleton.Location = new System.Drawing.Point(12, 54);
			this.m_IteratorSingleton.Name = "buttonProxy";
			this.m_IteratorSingleton.Size = new System.Drawing.Size(159, 23);
			this.m_IteratorSingleton.TabIndex = 1;
			this.m_IteratorSingleton.Text = "Change proxy settings";
			this.m_IteratorSingleton.UseVisualStyleBackColor = true;
			// Runs SearchTest to open the system proxy settings.
			this.m_IteratorSingleton.Click += new System.EventHandler(this.SearchTest);
			// 
			// labelProxy
			// 
			this.m_DicSingleton.Location = new System.Drawing.Point(9, 16);
			this.m_DicSingleton.Name = "labelProxy";
			this.m_DicSingleton.Size = new System.Drawing.Size(438, 34);
			this.m_DicSingleton.TabIndex = 0;
			this.m_DicSingleton.Text = "Air Explorer uses your computer proxy configuration to connect to the network";
			// 
			// tabPageeMail
			// 
			this._ContextSingleton.BackColor = System.Drawing.Color.White;
			// Mail page: info label at y 19, sender group at 52, server group at 156, destination
			// group at 299 and the test button at 398.
			this._ContextSingleton.Controls.Add(this.rulesSingleton);
			this._ContextSingleton.Controls.Add(this.consumerSingleton);
			this._ContextSingleton.Controls.Add(this._ConfigSingleton);
			this._ContextSingleton.Controls.Add(this.exporterSingleton);
			this._ContextSingleton.Controls.Add(this._ValSingleton);
			this._ContextSingleton.Location = new System.Drawing.Point(4, 14);
			this._ContextSingleton.Name = "tabPageeMail";
			this._ContextSingleton.Padding = new System.Windows.Forms.Padding(3);
			this._ContextSingleton.Size = new System.Drawing.Size(494, 532);
			this._ContextSingleton.TabIndex = 3;
			this._ContextSingleton.Text = "email";
			// 
			// groupBoxEmail
			// 
			this.rulesSingleton.Controls.Add(this.m_MappingSingleton);
			this.rulesSingleton.Controls.Add(this.visitorSingleton);
			this.rulesSingleton.Location = new System.Drawing.Point(6, 299);
			this.rulesSingleton.Name = "groupBoxEmail";
			this.rulesSingleton.Size = new System.Drawing.Size(475, 93);
			this.rulesSingleton.TabIndex = 8;
			this.rulesSingleton.TabStop = false;
			this.rulesSingleton.Text = "eMail";
			// 
			// tableLayoutPanel18
			// 
			this.m_MappingSingleton.ColumnCount = 2;
			this.m_MappingSingleton.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			// Second column takes the remaining width of the destination row.
			this.m_MappingSingleton.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.m_MappingSingleton.Controls.Add(this.m_ContainerSingleton, 1, 0);
			this.m_MappingSingleton.Controls.Add(this._ComposerSingleton, 0, 0);
			this.m_MappingSingleton.Location = new System.Drawing.Point(9, 19);
			this.m_MappingSingleton.Name = "tableLayoutPanel18";
			this.m_MappingSingleton.RowCount = 1;
			this.m_MappingSingleton.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.m_MappingSingleton.Size = new System.Drawing.Size(377, 30);
			this.m_MappingSingleton.TabIndex = 0;
			// 
			// textBoxDestination
			// 
			this.m_ContainerSingleton.Location = new System.Drawing.Point(139, 3);
			this.m_ContainerSingleton.Name = "textBoxDestination";
			this.m_ContainerSingleton.Size = new System.Drawing.Size(141, 20);
			this.m_ContainerSingleton.TabIndex = 1;
			// 
			// labelDestinationAddress
			// 
			this._ComposerSingleton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
			this._ComposerSingleton.AutoSize = true;
			this._ComposerSingleton.Location = new System.Drawing.Point(3, 0);
			this._ComposerSingleton.Name = "labelDestinationAddress";
			this._ComposerSingleton.Size = new System.Drawing.Size(130, 30);
			this._ComposerSingleton.TabIndex = 0;
			this._ComposerSingleton.Text = "Destination email address:";
			this._ComposerSingleton.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// tableLayoutPanel19
			// 
			this.visitorSingleton.ColumnCount = 2;
			this.visitorSingleton.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.visitorSingleton.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.visitorSingleton.Controls.Add(this._ConfigurationSingleton, 1, 0);
			this.visitorSingleton.Controls.Add(this.eventSingleton, 0, 0);
			this.visitorSingleton.Location = new System.Drawing.Point(9, 55);
			this.visitorSingleton.Name = "tableLayoutPanel19";
			this.visitorSingleton.RowCount = 1;
			this.visitorSingleton.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.visitorSingleton.Size = new System.Drawing.Size(377, 27);
			this.visitorSingleton.TabIndex = 1;
			// 
			// textBoxPrefix
			// 
			this._ConfigurationSingleton.Location = new System.Drawing.Point(158, 3);
			this._ConfigurationSingleton.Name = "textBoxPrefix";
			this._ConfigurationSingleton.Size = new System.Drawing.Size(141, 20);
			this._ConfigurationSingleton.TabIndex = 1;
			// 
			// checkBoxPrefix
			// 
			this.eventSingleton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
			this.eventSingleton.AutoSize = true;
			this.eventSingleton.Location = new System.Drawing.Point(3, 3);
			this.eventSingleton.Name = "checkBoxPrefix";
			this.eventSingleton.Size = new System.Drawing.Size(149, 21);
			this.eventSingleton.TabIndex = 0;
			this.eventSingleton.Text = "Add a prefix to the subject";
			this.eventSingleton.UseVisualStyleBackColor = true;
			// 
			// groupBoxServer
			// 
			this.consumerSingleton.Controls.Add(this.printerSingleton);
			this.consumerSingleton.Location = new System.Drawing.Point(7, 156);
			this.consumerSingleton.Name = "groupBoxServer";
			this.consumerSingleton.Size = new System.Drawing.Size(475, 136);
			this.consumerSingleton.TabIndex = 7;
			this.consumerSingleton.TabStop = false;
			this.consumerSingleton.Text = "SMTP Server";
			// 
			// tableLayoutPanel20
			// 
			this.printerSingleton.ColumnCount = 4;
			this.printerSingleton.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			// The server box column stretches, while the port label and port drop-down columns
			// size to their content.
			this.printerSingleton.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.printerSingleton.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.printerSingleton.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.printerSingleton.Controls.Add(this.attrSingleton, 0, 0);
			// SSL box sits alone in row 3, which has a fixed height of 20.
			this.printerSingleton.Controls.Add(this.m_ExceptionSingleton, 0, 3);
			this.printerSingleton.Controls.Add(this.m_ParserSingleton, 0, 1);
			this.printerSingleton.Controls.Add(this.m_MerchantSingleton, 1, 2);
			this.printerSingleton.Controls.Add(this._GetterSingleton, 0, 2);
			this.printerSingleton.Controls.Add(this.authenticationSingleton, 1, 1);
			this.printerSingleton.Controls.Add(this._InvocationSingleton, 1, 0);
			this.printerSingleton.Controls.Add(this._StructSingleton, 3, 0);
			this.printerSingleton.Controls.Add(this.m_ReaderSingleton, 2, 0);
			this.printerSingleton.Location = new System.Drawing.Point(5, 19);
			this.printerSingleton.Name = "tableLayoutPanel20";
			this.printerSingleton.RowCount = 4;
			this.printerSingleton.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.printerSingleton.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.printerSingleton.RowStyles.Add(new System.Windows.Forms.RowStyle());
			// Only the SSL row has a fixed height. The other three size to their content.
			this.printerSingleton.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
			this.printerSingleton.Size = new System.Drawing.Size(377, 104);
			this.printerSingleton.TabIndex = 1;
			// 
			// labelServer
			// 
			this.attrSingleton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
			this.attrSingleton.AutoSize = true;
			this.attrSingleton.Location = new System.Drawing.Point(3, 0);
			this.attrSingleton.Name = "labelServer";
			this.attrSingleton.Size = new System.Drawing.Size(41, 27);
			this.attrSingleton.TabIndex = 0;
			this.attrSingleton.Text = "Server:";
			this.attrSingleton.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// checkBoxEnableSSL
			// 
			this.m_ExceptionSingleton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
			this.m_ExceptionSingleton.AutoSize = true;
			this.m_ExceptionSingleton.Location = new System.Drawing.Point(0, 79);
			this.m_ExceptionSingleton.Margin = new System.Windows.Forms.Padding(0);
			this.m_ExceptionSingleton.Name = "checkBoxEnableSSL";
			this.m_ExceptionSingleton.Size = new System.Drawing.Size(82, 25);
			this.m_ExceptionSingleton.TabIndex = 8;
			this.m_ExceptionSingleton.Text = "Enable SSL";
			this.m_ExceptionSingleton.UseVisualStyleBackColor = true;
			// 
			// labelUser
			// 
			this.m_ParserSingleton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
			this.m_ParserSingleton.AutoSize = true;
			this.m_ParserSingleton.Location = new System.Drawing.Point(3, 27);
			this.m_ParserSingleton.Name = "labelUser";
			this.m_ParserSingleton.Size = new System.Drawing.Size(32, 26);
			this.m_ParserSingleton.TabIndex = 4;
			this.m_ParserSingleton.Text = "User:";
			this.m_ParserSingleton.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// textBoxPassEmail
			// 
			this.m_MerchantSingleton.Location = new System.Drawing.Point(85, 56);
			this.m_MerchantSingleton.Name = "textBoxPassEmail";
			this.m_MerchantSingleton.Size = new System.Drawing.Size(141, 20);
			this.m_MerchantSingleton.TabIndex = 7;
			// Uses the system password character rather than a fixed one.
			this.m_MerchantSingleton.UseSystemPasswordChar = true;
			// 
			// labelPassword
			// 
			this._GetterSingleton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
			this._GetterSingleton.AutoSize = true;
			this._GetterSingleton.Location = new System.Drawing.Point(3, 53);
			this._GetterSingleton.Name = "labelPassword";
			this._GetterSingleton.Size = new System.Drawing.Size(56, 26);
			this._GetterSingleton.TabIndex = 6;
			this._GetterSingleton.Text = "Password:";
			this._GetterSingleton.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// textBoxUser
			// 
			this.authenticationSingleton.Location = new System.Drawing.Point(85, 30);
			this.authenticationSingleton.Name = "textBoxUser";
			this.authenticationSingleton.Size = new System.Drawing.Size(141, 20);
			this.authenticationSingleton.TabIndex = 5;
			// 
			// textBoxServer
			// 
			this._InvocationSingleton.Location = new System.Drawing.Point(85, 3);
			this._InvocationSingleton.Name = "textBoxServer";
			this._InvocationSingleton.Size = new System.Drawing.Size(141, 20);
			this._InvocationSingleton.TabIndex = 1;
			// 
			// comboBoxPort
			// 
			this._StructSingleton.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._StructSingleton.FormattingEnabled = true;
			// Only these three ports can be chosen. Any other stored port leaves no selection, and
			// the test email then fails to parse the port.
			this._StructSingleton.Items.AddRange(new object[] {
            "25",
            "465",
            "587"});
			this._StructSingleton.Location = new System.Drawing.Point(287, 3);
			this._StructSingleton.Name = "comboBoxPort";
			this._StructSingleton.Size = new System.Drawing.Size(87, 21);
			this._StructSingleton.TabIndex = 3;
			// 
			// labelPort
			// 
			this.m_ReaderSingleton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
			this.m_ReaderSingleton.AutoSize = true;
			this.m_ReaderSingleton.Location = new System.Drawing.Point(252, 0);
			this.m_ReaderSingleton.Name = "labelPort";
			this.m_ReaderSingleton.Size = new System.Drawing.Size(29, 27);
			this.m_ReaderSingleton.TabIndex = 2;
			this.m_ReaderSingleton.Text = "Port:";
			this.m_ReaderSingleton.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// groupBoxFrom
			// 
			this._ConfigSingleton.Controls.Add(this._RegSingleton);
			this._ConfigSingleton.Location = new System.Drawing.Point(6, 52);
			this._ConfigSingleton.Name = "groupBoxFrom";
			this._ConfigSingleton.Size = new System.Drawing.Size(475, 97);
			this._ConfigSingleton.TabIndex = 6;
			this._ConfigSingleton.TabStop = false;
			this._ConfigSingleton.Text = "Email Address";
			// 
			// tableLayoutPanel21
			// 
			this._RegSingleton.ColumnCount = 2;
			this._RegSingleton.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this._RegSingleton.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			// Sender address sits in row 1 and sender name in row 0, each row taking half of the
			// 65-pixel height.
			this._RegSingleton.Controls.Add(this._ComparatorSingleton, 1, 1);
			this._RegSingleton.Controls.Add(this.indexerSingleton, 0, 1);
			this._RegSingleton.Controls.Add(this._StubSingleton, 0, 0);
			this._RegSingleton.Controls.Add(this._FilterSingleton, 1, 0);
			this._RegSingleton.Location = new System.Drawing.Point(6, 21);
			this._RegSingleton.Name = "tableLayoutPanel21";
			this._RegSingleton.RowCount = 2;
			this._RegSingleton.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this._RegSingleton.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this._RegSingleton.Size = new System.Drawing.Size(377, 65);
			this._RegSingleton.TabIndex = 0;
			// 
			// textBoxFrom
			// 
			this._ComparatorSingleton.Location = new System.Drawing.Point(73, 35);
			this._ComparatorSingleton.Name = "textBoxFrom";
			this._ComparatorSingleton.Size = new System.Drawing.Size(141, 20);
			this._ComparatorSingleton.TabIndex = 3;
			// 
			// labelFromAddress
			// 
			this.indexerSingleton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
			this.indexerSingleton.AutoSize = true;
			this.indexerSingleton.Location = new System.Drawing.Point(3, 32);
			this.indexerSingleton.Name = "labelFromAddress";
			this.indexerSingleton.Size = new System.Drawing.Size(60, 33);
			this.indexerSingleton.TabIndex = 2;
			this.indexerSingleton.Text = "From email:";
			this.indexerSingleton.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// labelFromName
			// 
			this._StubSingleton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
			this._StubSingleton.AutoSize = true;
			this._StubSingleton.Location = new System.Drawing.Point(3, 0);
			this._StubSingleton.Name = "labelFromName";
			this._StubSingleton.Size = new System.Drawing.Size(64, 32);
			this._StubSingleton.TabIndex = 0;
			this._StubSingleton.Text = "From Name:";
			this._StubSingleton.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// textBoxFromName
			// 
			this._FilterSingleton.Location = new System.Drawing.Point(73, 3);
			this._FilterSingleton.Name = "textBoxFromName";
			this._FilterSingleton.Size = new System.Drawing.Size(141, 20);
			this._FilterSingleton.TabIndex = 1;
			// 
			// buttonTest
			// 
			this.exporterSingleton.AutoSize = true;
			this.exporterSingleton.Location = new System.Drawing.Point(6, 398);
			this.exporterSingleton.Name = "buttonTest";
			this.exporterSingleton.Size = new System.Drawing.Size(90, 23);
			this.exporterSingleton.TabIndex = 9;
			this.exporterSingleton.Text = "Sent Test email";
			this.exporterSingleton.UseVisualStyleBackColor = true;
			// The test button runs CustomizeTest, which validates and then sends.
			this.exporterSingleton.Click += new System.EventHandler(this.CustomizeTest);
			// 
			// labelInfo
			// 
			this._ValSingleton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this._ValSingleton.Location = new System.Drawing.Point(4, 19);
			this._ValSingleton.Name = "labelInfo";
			this._ValSingleton.Size = new System.Drawing.Size(489, 30);
			this._ValSingleton.TabIndex = 5;
			this._ValSingleton.Text = "Air Explorer can send emails on certain events. Enter your email configuration he" +
    "re.";
			// 
			// tableLayoutPanel24
			// 
			this._ProcessSingleton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this._ProcessSingleton.ColumnCount = 2;
			this._ProcessSingleton.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this._ProcessSingleton.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			// Context-menu row at y 529, the lowest row on the General page.
			this._ProcessSingleton.Controls.Add(this.m_TestsSingleton, 0, 0);
			this._ProcessSingleton.Location = new System.Drawing.Point(4, 529);
			this._ProcessSingleton.Name = "tableLayoutPanel24";
			this._ProcessSingleton.RowCount = 1;
			this._ProcessSingleton.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this._ProcessSingleton.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
			this._ProcessSingleton.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
			this._ProcessSingleton.Size = new System.Drawing.Size(476, 27);
			this._ProcessSingleton.TabIndex = 22;
			// 
			// checkBoxShowContext
			// 
			this.m_TestsSingleton.AutoSize = true;
			this.m_TestsSingleton.Location = new System.Drawing.Point(3, 3);
			this.m_TestsSingleton.Name = "checkBoxShowContext";
			this.m_TestsSingleton.Size = new System.Drawing.Size(209, 17);
			this.m_TestsSingleton.TabIndex = 0;
			this.m_TestsSingleton.Text = "Show context menu to open a new tab";
			this.m_TestsSingleton.UseVisualStyleBackColor = true;
			// 
			// FormOptions
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			// Client area 604x614: strip width 102 plus page width 502 gives 604, and the buttons
			// at y 586 with height 23 end at 609.
			this.ClientSize = new System.Drawing.Size(604, 614);
			// The page container, the two buttons and the strip are added directly to the form.
			this.Controls.Add(this.m_PrototypeSingleton);
			this.Controls.Add(this._FacadeDatabase);
			this.Controls.Add(this.m_TagDatabase);
			this.Controls.Add(this._RequestSingleton);
			// Fixed dialog border without minimize or maximize boxes, kept out of the taskbar and
			// centred on its parent.
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormOptions";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Options";
			// Load runs VisitTest, which calls AwakeTest.
			this.Load += new System.EventHandler(this.VisitTest);
			// Each container resumes without an immediate layout, then PerformLayout applies the
			// pending layout once.
			this._RequestSingleton.ResumeLayout(false);
			this._RequestSingleton.PerformLayout();
			this.m_PrototypeSingleton.ResumeLayout(false);
			this.m_ServiceSingleton.ResumeLayout(false);
			this._ProxyDatabase.ResumeLayout(false);
			this._ProxyDatabase.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.procDatabase)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_WorkerDatabase)).EndInit();
			this.m_InterpreterSingleton.ResumeLayout(false);
			this.m_InterpreterSingleton.PerformLayout();
			this._FactorySingleton.ResumeLayout(false);
			this._FactorySingleton.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_ObserverSingleton)).EndInit();
			this.m_AnnotationSingleton.ResumeLayout(false);
			this.m_AnnotationSingleton.PerformLayout();
			this.listenerSingleton.ResumeLayout(false);
			this.listenerSingleton.PerformLayout();
			this.templateSingleton.ResumeLayout(false);
			this.templateSingleton.PerformLayout();
			this._MethodSingleton.ResumeLayout(false);
			this._MethodSingleton.PerformLayout();
			this._SchemaSingleton.ResumeLayout(false);
			this._StrategySingleton.ResumeLayout(false);
			this._StrategySingleton.PerformLayout();
			this.m_ClassSingleton.ResumeLayout(false);
			this.m_ClassSingleton.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.wrapperSingleton)).EndInit();
			this.m_RoleSingleton.ResumeLayout(false);
			this.m_RoleSingleton.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this._BridgeSingleton)).EndInit();
			this._ParamsSingleton.ResumeLayout(false);
			this._ParamsSingleton.PerformLayout();
			this.m_AdvisorSingleton.ResumeLayout(false);
			this.m_AdvisorSingleton.PerformLayout();
			this._SingletonSingleton.ResumeLayout(false);
			this._SingletonSingleton.PerformLayout();
			this.m_PageSingleton.ResumeLayout(false);
			this.m_PageSingleton.PerformLayout();
			this._ModelSingleton.ResumeLayout(false);
			this._ModelSingleton.PerformLayout();
			this.m_PropertySingleton.ResumeLayout(false);
			this.decoratorSingleton.ResumeLayout(false);
			this.decoratorSingleton.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this._MessageSingleton)).EndInit();
			this.interceptorSingleton.ResumeLayout(false);
			this.interceptorSingleton.PerformLayout();
			this._RegistrySingleton.ResumeLayout(false);
			this._RegistrySingleton.PerformLayout();
			this.queueSingleton.ResumeLayout(false);
			this._FieldSingleton.ResumeLayout(false);
			this._FieldSingleton.PerformLayout();
			this._SerializerSingleton.ResumeLayout(false);
			this._SerializerSingleton.PerformLayout();
			this._ContextSingleton.ResumeLayout(false);
			this._ContextSingleton.PerformLayout();
			this.rulesSingleton.ResumeLayout(false);
			this.m_MappingSingleton.ResumeLayout(false);
			this.m_MappingSingleton.PerformLayout();
			this.visitorSingleton.ResumeLayout(false);
			this.visitorSingleton.PerformLayout();
			this.consumerSingleton.ResumeLayout(false);
			this.printerSingleton.ResumeLayout(false);
			this.printerSingleton.PerformLayout();
			this._ConfigSingleton.ResumeLayout(false);
			this._RegSingleton.ResumeLayout(false);
			this._RegSingleton.PerformLayout();
			this._ProcessSingleton.ResumeLayout(false);
			this._ProcessSingleton.PerformLayout();
			// The form resumes last, after all its children have been laid out.
			this.ResumeLayout(false);
			this.PerformLayout();

		}

	}
}
