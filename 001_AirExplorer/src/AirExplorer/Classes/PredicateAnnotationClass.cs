/*
 * Shows a properties dialog for several selected files and folders, and totals their files,
 * folders and bytes in the background. The constructor builds the controls, fills the fixed fields
 * from the selection and starts a BackgroundWorker. Its DoWork thread puts selected folders on a
 * shared stack. CancelList and ComputeList pool items drain that stack, with at most eight folder
 * loads in flight, and push subfolders back onto it. The counters they share reach the UI through
 * ProgressChanged. A stop flag, set by the OK, Cancel and closing handlers, ends the walk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using System.ComponentModel;

using AirExplorer.Properties;
using AirExplorer.Lists;
using AirExplorer.Annotations;

namespace AirExplorer.Classes
{
	/// <summary>
	/// Description of FormMultiFolderProperties.
	/// </summary>
	internal class PredicateAnnotationClass : Form
	{
		/// <summary>
		/// Selected items the dialog describes. Set only when the constructor receives a non-null
		/// list, and read by every method that fills fields or walks folders.
		/// </summary>
		List<Annotations.PrototypeCode> m_AlgoTemplate;

        /// <summary>
        /// Running count of files found: selected files plus files inside walked folders. Reset at
        /// the start of each DoWork run and shown by RunList.
        /// </summary>
        int m_FieldTemplate;
        /// <summary>
        /// Number of folders popped from the walk stack, counting both selected folders and their
        /// subfolders. Reset at the start of each run.
        /// </summary>
        int serializerTemplate;
        /// <summary>
        /// Running total of file sizes in bytes. It is 64-bit, so totals past 2 GB fit.
        /// </summary>
        Int64 m_ParamTemplate;
        /// <summary>
        /// Folder loads queued by ComputeList that have not yet finished. Changed with Interlocked
        /// and capped at eight by CancelList; the DoWork wait loop keeps going while it is above
        /// zero.
        /// </summary>
        int helperTemplate = 0;
        /// <summary>
        /// Stop flag polled by the wait loop, the pool items and RunList. Set by the OK, Cancel and
        /// FormClosing handlers and never cleared.
        /// </summary>
        bool m_ProcessorTemplate;
        /// <summary>
        /// True until the first RunWorkerCompleted, which uses it to run the whole count one more
        /// time.
        /// </summary>
        bool descriptorTemplate = true;

		/// <summary>
		/// ResolveList must run first because every later step writes to the controls it creates. A
		/// null list returns right after it, leaving placeholder texts such as "button1" on the
		/// buttons and starting no worker.
		/// </summary>
		public PredicateAnnotationClass(List<Annotations.PrototypeCode> def)
		{
            ResolveList();

            if (def == null)
                return;

            m_AlgoTemplate = def;
			
            // Each read-only value box is passed to IncludeStub before any text is written to it.
            Listeners.FacadeIdentifier.IncludeStub(_PropertyTemplate);
            Listeners.FacadeIdentifier.IncludeStub(visitorTemplate);
            Listeners.FacadeIdentifier.IncludeStub(m_ConfigurationTemplate);
            Listeners.FacadeIdentifier.IncludeStub(consumerTemplate);
            Listeners.FacadeIdentifier.IncludeStub(rulesTemplate);
            Listeners.FacadeIdentifier.IncludeStub(m_StructTemplate);
            Listeners.FacadeIdentifier.IncludeStub(_ConfigTemplate);

            // SortList sets the fixed captions, then ForgotList fills the values and starts the
            // background count, so the worker starts only after the fields are set.
            SortList();
            ForgotList();
		}

        /// <summary>
        /// Replaces the placeholder captions of the buttons, the General tab and the field labels
        /// with the text InterruptTest returns for each key. Field labels get a trailing colon.
        /// </summary>
        private void SortList()
        {
            _GlobalTemplate.Text = Filter.RuleListenerFilter.MoveTest().InterruptTest("OK");
            _MappingTemplate.Text = Filter.RuleListenerFilter.MoveTest().InterruptTest("CONTAINS") + ":";
            m_EventTemplate.Text = Filter.RuleListenerFilter.MoveTest().InterruptTest("PATH") + ":";
            m_ComposerTemplate.Text = Filter.RuleListenerFilter.MoveTest().InterruptTest("SIZE") + ":";
            containerTemplate.Text = Filter.RuleListenerFilter.MoveTest().InterruptTest("TYPE") + ":";
            _IteratorTemplate.Text = Filter.RuleListenerFilter.MoveTest().InterruptTest("GENERAL");
            m_AuthenticationTemplate.Text = Filter.RuleListenerFilter.MoveTest().InterruptTest("CANCEL");
            _ReaderTemplate.Text = Filter.RuleListenerFilter.MoveTest().InterruptTest("ACCOUNT") + ":";
            m_InvocationTemplate.Text = Filter.RuleListenerFilter.MoveTest().InterruptTest("CLOUD") + ":";
        }

		/// <summary>
		/// Returns the type text for one item. All folders share the text for the ".FOLDER" key;
		/// other items get what DestroyReader returns for their Name. ForgotList compares these
		/// strings to decide whether the whole selection has one type.
		/// </summary>
		string GetList(Annotations.PrototypeCode first)
		{
			if (first is Lists.AccountTokenList)
				return Renci.Common.HelperAdvisor.VisitReader().DestroyReader(".FOLDER");
			else
				return Renci.Common.HelperAdvisor.VisitReader().DestroyReader(first.Name);
		}

		/// <summary>
		/// Fills the General tab from the selection, then starts the worker. Location, Cloud and
		/// Account come from the first item only. Any exception stops filling at that point and is
		/// swallowed. With an empty selection the [0] index throws, so the later boxes stay blank
		/// and the worker is not started.
		/// </summary>
		void ForgotList()
		{
            try
            {
                // Kinds are counted by type test, so an item that is neither type counts in
                // neither. For example, 3 files and 2 folders give "3 FILES, 2 FOLDERS", with the
                // key texts in place of the words.
                int countFiles = m_AlgoTemplate.Count(i => i is AirExplorer.Lists.MapperCode);
                int countFolders = m_AlgoTemplate.Count(i => i is AirExplorer.Lists.AccountTokenList);
                string stats = countFiles.ToString() + " " + Filter.RuleListenerFilter.MoveTest().InterruptTest("FILES") + ", " + countFolders.ToString() + " " + Filter.RuleListenerFilter.MoveTest().InterruptTest("FOLDERS");

                // Form caption is the PROPERTIES text followed by every selected name joined with
                // commas, for example "PROPERTIES: a.txt,b.txt,Docs".
                string names = string.Join(",", m_AlgoTemplate.Select(c => c.Name).ToArray());
                Text = Filter.RuleListenerFilter.MoveTest().InterruptTest("PROPERTIES") + ": " + names;

                _GlobalTemplate.Text = Filter.RuleListenerFilter.MoveTest().InterruptTest("OK");
                
                _PropertyTemplate.Text = stats;

                // Header icon is the image InsertStatus returns for the given image name and size
                // 32.
                m_ServiceTemplate.Image = Renci.Common.RuleStrategy.InsertStatus("multfiles32x32.png", 32, this, null);

                // Contains and Size start empty; RunList writes them as the worker reports
                // progress.
                visitorTemplate.Text = "";
                // The null-conditional leaves Location empty when PostMap returns null.
                m_ConfigurationTemplate.Text = m_AlgoTemplate[0].PostMap()?.OrderBatchCreator();

                consumerTemplate.Text = "";

                // Starts from the first item's type. Any item that differs replaces it with
                // "Multiple types", and that literal then differs from every later type string, so
                // it stays. For example, two files of one type plus a folder give "Multiple
                // types".
                string position = GetList(m_AlgoTemplate[0]);
                foreach (Annotations.PrototypeCode i in m_AlgoTemplate)
                {
                    if (GetList(i) != position)
                        position = "Multiple types";
                }
                rulesTemplate.Text = position;

                // Cloud name comes from the first item's SetupMap only.
                m_StructTemplate.Text = m_AlgoTemplate[0].SetupMap().Name;

           		// Account is filled only when ChangeConfig returns a result for the first item;
           		// otherwise the box keeps its empty text.
           		var s = AirExplorer.Properties.PredicateCandidateProperty.PublishConfig().ChangeConfig(m_AlgoTemplate[0]);
           		if (s != null)
                    _ConfigTemplate.Text = s.Account.DisplayName;
           		
           		// Started last so every field above is filled first. RunWorkerAsync runs
           		// InterruptList on a pool thread.
           		parserTemplate.RunWorkerAsync();
            }
            catch { }
		}

		/// <summary>
		/// DoWork handler. It recounts everything from zero, so CheckList can run it a second time.
		/// Selected files are summed here at once. Selected folders go on a stack that CancelList
		/// and ComputeList drain together, while this thread polls every 300 ms. caller.Result is
		/// set to null only on the stop path.
		/// </summary>
		void InterruptList(object init, DoWorkEventArgs caller)
		{
			m_FieldTemplate = 0;
            serializerTemplate = 0;
            m_ParamTemplate = 0L;
			
			// Shared work stack. It is also the lock object that guards pops, pushes and the
			// counter updates in the pool items.
			Stack<Lists.AccountTokenList> folders = new Stack<Lists.AccountTokenList>();
			foreach (Annotations.PrototypeCode c in m_AlgoTemplate)
			{
                // Selected files are counted from their own Size without loading anything; every
                // other item goes on the stack as a folder.
                if (c is Lists.MapperCode)
                {
                    m_FieldTemplate++;
                    m_ParamTemplate += c.Size;
                }
                else
                    // Selected folders
                    folders.Push(c as Lists.AccountTokenList);
			}

			if (folders.Count == 0) 
			{
				// When only files are selected, there is no walk, so the totals are pushed
				// straight to the labels through ProgressChanged.
				ReadList();
				return;
			}

			// Zeroed before the first CancelList, which queues loads only while this count is
			// below eight.
			helperTemplate = 0;

			// Queues up to eight asynchronous loads or handles folders inline. After that,
			// draining continues from the pool items as each load ends.
			CancelList(folders);
			
			int num = folders.Count;
			// Waits while folders remain on the stack or any load is still running. A running load
			// may push subfolders, so an empty stack alone doesn't mean the walk is done.
			while (num > 0 || helperTemplate > 0)
			{
				// Count is read under the same lock the pool items push under.
				lock (folders)
				{
					num = folders.Count;
				}        

				// The stop flag, not CancellationPending, ends the wait. Pool items already queued
				// keep running and check the flag themselves.
				if (m_ProcessorTemplate)
				{               
					caller.Result = null;
					break;
				}

				// Polling interval. Completion is noticed within about 300 ms of the walk ending
				// or the flag being set.
				Thread.Sleep(300);
			}
			
		}
		
		/// <summary>
		/// Loads one folder on a thread-pool item. It retries Refresh up to the value
		/// ReadAuthentication gives for "MaxRetries" (with 6 passed as the second argument), then
		/// adds the folder's files and pushes its subfolders onto result. At the end it decrements
		/// the in-flight count and calls CancelList for more work, which keeps the walk moving
		/// without the DoWork thread.
		/// </summary>
		void ComputeList(Lists.AccountTokenList first, Stack<Lists.AccountTokenList> result)
		{
			// асинхронно контент каждой папки
			Interlocked.Increment(ref helperTemplate);
			ThreadPool.QueueUserWorkItem(x => 
			                             	{
			                             		// Becomes true on the first successful Refresh.
			                             		bool b = false;
			                             		
			                             		int m = AirExplorer.Properties.StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.ReadAuthentication("MaxRetries", 6);
			                             		int i = 1;
			                             		while (!b)
			                             		{
			                             			// Attempts run for i = 1 to m; once i passes m the
			                             			// folder is given up.
			                             			if (i > m)
			                             				break;
			                             			
			                             			// A failed attempt i sleeps 3^i × 300 ms: 900 ms,
			                             			// then 2.7 s, then 8.1 s, and so on. With m = 6, all
			                             			// failures add up to 327.6 s, including a sleep
			                             			// after the last attempt.
			                             			if (!(b = (bool)first.Refresh()))
			                             				Thread.Sleep((int)Math.Pow(3, i) * 300);
			                             			
			                             			i++;
			                             		}
			                             		
			                             		if (b)
			                             		{
			                             			// On success, the results count only if no stop was
			                             			// requested.
			                             			if (!m_ProcessorTemplate)
			                             			{
			                             				// Counter updates and pushes happen under the stack
			                             				// lock, so they don't interleave with CancelList
			                             				// popping or another item pushing.
			                             				lock (result)
			                             				{
			                             					m_FieldTemplate += first.Files.Count;
			                             					// Sizes of the files directly in this folder only.
			                             					// Each subfolder adds its own when it is popped and
			                             					// handled.
			                             					m_ParamTemplate += first.Files.Sum(f => f.Size);
			                             					
			                             					foreach (var c in first.DestroyMap())
			                             						result.Push(c);
			                             				}
			                             				// Checked again because the flag may have been set
			                             				// while the lock was awaited.
			                             				if (!m_ProcessorTemplate)
			                             					ReadList();
			                             			}
			                             			else
			                             			{
			                             				// Stop path: leaves the in-flight count and returns
			                             				// without pulling more work, so the walk winds down.
			                             				Interlocked.Decrement(ref helperTemplate);
			                             				return;
			                             			}
			                             		}
			                             		
			                             		// Reached after success or after every retry failed.
			                             		// A failed folder still counts in serializerTemplate
			                             		// but adds no files or subfolders.
			                             		Interlocked.Decrement(ref helperTemplate);
			                             		// Continues draining the stack from this pool thread
			                             		// now that a load slot is free.
			                             		CancelList(result);
			                             	});
		}
		
		/// <summary>
		/// Asks the worker to raise ProgressChanged, which runs RunList; RunList does not read the
		/// -1 percentage. Any exception from ReportProgress is swallowed, so a report from a pool
		/// item that finishes after DoWork has returned doesn't end that thread.
		/// </summary>
		void ReadList()
		{
			try
			{
				parserTemplate.ReportProgress(-1);
			}
			catch {}
		}

		
		/// <summary>
		/// Pops folders while fewer than eight loads are in flight and the stack is not empty,
		/// holding the stack lock for the whole loop. Each pop counts one folder. When PatchMap is
		/// true the folder is loaded asynchronously by ComputeList; otherwise its current Files and
		/// subfolders are used at once. For example, with 10 folders needing loads, 8 are queued
		/// and 2 wait until a load ends and calls back in.
		/// </summary>
		void CancelList(Stack<Lists.AccountTokenList> v)
		{			
			lock (v)
			{	
				while (helperTemplate < 8)
				{
					if (v.Count <= 0)
						break;
					
					var a = v.Pop();
					
					serializerTemplate++;
					if (a.PatchMap())
						ComputeList(a, v);
					else
                    {
                        foreach (var c in a.Files)
                        {
                            m_FieldTemplate++;
                            m_ParamTemplate += c.Size;
                        }

                        foreach (var c in a.DestroyMap())
                            lock (v)
                            {
                                v.Push(c);
                            }
                       
                        // Reports after each inline folder unless a stop was requested.
                        if (!m_ProcessorTemplate)
                        	ReadList();
                    }
				}
			}
		}

		
		/// <summary>
		/// ProgressChanged handler. Size shows the FillIndexer text followed by the raw byte count,
		/// for example "… (1048576 bytes)". Contains shows the file and folder counts, for example
		/// "12 FILES, 3 FOLDERS" with the key texts for the words. Nothing is written after a stop.
		/// </summary>
		void RunList(object last, ProgressChangedEventArgs vis)
		{
			if (!m_ProcessorTemplate)
			{
				consumerTemplate.Text = Listeners.FacadeIdentifier.FillIndexer(m_ParamTemplate) + " (" + m_ParamTemplate.ToString() + " bytes)";
				visitorTemplate.Text = m_FieldTemplate.ToString() + " " + Filter.RuleListenerFilter.MoveTest().InterruptTest("FILES") + ", " + serializerTemplate.ToString() + " " + Filter.RuleListenerFilter.MoveTest().InterruptTest("FOLDERS");
			}
		}
		
		/// <summary>
		/// OK handler. It asks each tab that carries a Tag to commit through CountBatchProxy, whose
		/// result is cast to bool. On the first failure it shows the SetMock text and returns,
		/// leaving the dialog open and the worker running. Only when every tagged tab succeeds does
		/// it stop the walk and close.
		/// </summary>
		void WriteList(object config, EventArgs caller)
		{
            foreach (TabPage c in exceptionTemplate.TabPages)
            {
                if (c.Tag != null)
                {
                   var a = (c.Tag as Renci.Instances.VisitorUtilsInstance).CountBatchProxy();
                    if (!(bool)a)
                    {
                        Renci.Instances.ContainerStrategy.ShowMessage("Error saving properties: " + a.SetMock(), Listeners.AuthenticationInterpreterListener.InitProducer(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        return;
                    }
                }
            }
			
            // Flag is set before CancelAsync and Close so the wait loop, the pool items and
            // RunList all see it.
            m_ProcessorTemplate = true;
			parserTemplate.CancelAsync();
			Close();
		}

		
		/// <summary>
		/// RunWorkerCompleted handler. It hides both progress icons and, on the first completion
		/// only, starts the worker again, which recounts from zero; later completions leave the
		/// totals as they are.
		/// </summary>
		void CheckList(object param, RunWorkerCompletedEventArgs attr)
		{
			getterTemplate.Visible = false;
			_MerchantTemplate.Visible = false;
			if (descriptorTemplate)
			{
				descriptorTemplate = false;
				parserTemplate.RunWorkerAsync();
			}
		}
		
		/// <summary>
		/// FormClosing handler. It runs for every way the form closes, including the title-bar
		/// button, and sets the flag that the wait loop and pool items stop on.
		/// </summary>
		void ExcludeList(object key, FormClosingEventArgs b)
		{
			m_ProcessorTemplate = true;
			parserTemplate.CancelAsync();
		}
		
		/// <summary>
		/// Cancel handler: stops the walk and closes without asking the tabs to commit.
		/// </summary>
		void CollectList(object key, EventArgs cust)
		{
			m_ProcessorTemplate = true;
			parserTemplate.CancelAsync();
			Close();
		}

		
		void RemoveList(Annotations.PrototypeCode last)
		{
            List<Renci.Instances.VisitorUtilsInstance> definition = last.PopBatchDescriptor();

            if (definition == null)
                return;

			foreach (Renci.Instances.VisitorUtilsInstance i in definition) 
			{
				var tab = new TabPage(i.CalcCallback()) { Tag = i };
                tab.BackColor = System.Drawing.Color.Transparent;
                tab.UseVisualStyleBackColor = true;
                tab.Controls.Add(i.DisableCallback());
				i.DisableCallback().Dock = DockStyle.Fill;
				
				exceptionTemplate.TabPages.Add(tab);
			}
		}

        #region [Designer generated code]
        /// <summary>
        /// When disposing explicitly, disposes the component container if one exists, then lets
        /// Form dispose its controls.
        /// </summary>
        protected override void Dispose(bool removeinstance)
        {
            if (removeinstance && mapperTemplate != null)
                mapperTemplate.Dispose();

            base.Dispose(removeinstance);
        }
        System.ComponentModel.IContainer mapperTemplate;

        Button _GlobalTemplate;
        TabPage _IteratorTemplate;
        FlowLayoutPanel _DicTemplate;
        TableLayoutPanel _PrototypeTemplate;
        PictureBox m_ServiceTemplate;
        TextBox _PropertyTemplate;
        Label _QueueTemplate;
        TableLayoutPanel m_ContextTemplate;
        TextBox rulesTemplate;
        Label _MappingTemplate;
        Label containerTemplate;
        Label m_ComposerTemplate;
        TextBox visitorTemplate;
        TextBox m_ConfigurationTemplate;
        Label m_EventTemplate;
        TextBox consumerTemplate;
        Label m_PrinterTemplate;
        TableLayoutPanel attrTemplate;
        TabControl exceptionTemplate;
        PictureBox _MerchantTemplate;
        PictureBox getterTemplate;
        Button m_AuthenticationTemplate;
        Label m_InvocationTemplate;
        TextBox m_StructTemplate;
        Label _ReaderTemplate;
        TextBox _ConfigTemplate;

        /// <summary>
        /// Runs the folder walk. Its DoWork, ProgressChanged and RunWorkerCompleted events are
        /// wired in ResolveList to InterruptList, RunList and CheckList.
        /// </summary>
        BackgroundWorker parserTemplate;

		/// <summary>
		/// Creates and lays out every control. Layout is suspended, and the picture boxes are put
		/// in BeginInit, while properties are set; both are ended in matching pairs at the end, so
		/// layout runs once. The button captions set here are placeholders that SortList
		/// overwrites.
		/// </summary>
		void ResolveList()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PredicateAnnotationClass));

            this._GlobalTemplate = new Button();
            this._IteratorTemplate = new TabPage();
            this._DicTemplate = new FlowLayoutPanel();
            this._PrototypeTemplate = new TableLayoutPanel();
            this.m_ServiceTemplate = new PictureBox();
            this._PropertyTemplate = new TextBox();
            this._QueueTemplate = new Label();
            this.m_ContextTemplate = new TableLayoutPanel();
            this._ReaderTemplate = new Label();
            this.rulesTemplate = new TextBox();
            this._MappingTemplate = new Label();
            this.containerTemplate = new Label();
            this.m_ComposerTemplate = new Label();
            this.visitorTemplate = new TextBox();
            this._MerchantTemplate = new PictureBox();
            this.getterTemplate = new PictureBox();
            this.m_ConfigurationTemplate = new TextBox();
            this.m_EventTemplate = new Label();
            this.consumerTemplate = new TextBox();
            this.m_InvocationTemplate = new Label();
            this.m_StructTemplate = new TextBox();
            this._ConfigTemplate = new TextBox();
            this.m_PrinterTemplate = new Label();
            this.attrTemplate = new TableLayoutPanel();
            this.exceptionTemplate = new TabControl();
            this.parserTemplate = new System.ComponentModel.BackgroundWorker();
            this.m_AuthenticationTemplate = new Button();
            this._IteratorTemplate.SuspendLayout();
            this._DicTemplate.SuspendLayout();
            this._PrototypeTemplate.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_ServiceTemplate)).BeginInit();
            this.m_ContextTemplate.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._MerchantTemplate)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.getterTemplate)).BeginInit();
            this.exceptionTemplate.SuspendLayout();
            this.SuspendLayout();
            this._GlobalTemplate.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this._GlobalTemplate.Location = new System.Drawing.Point(211, 446);
            this._GlobalTemplate.Name = "buttonOK";
            this._GlobalTemplate.Size = new System.Drawing.Size(75, 23);
            this._GlobalTemplate.TabIndex = 1;
            this._GlobalTemplate.Text = "button1";
            this._GlobalTemplate.UseVisualStyleBackColor = true;
            // Clicking OK runs WriteList, which commits the tabs before closing.
            this._GlobalTemplate.Click += new System.EventHandler(this.WriteList);
            this._IteratorTemplate.Controls.Add(this._DicTemplate);
            this._IteratorTemplate.Location = new System.Drawing.Point(4, 22);
            this._IteratorTemplate.Name = "tabPage1";
            this._IteratorTemplate.Padding = new Padding(3);
            this._IteratorTemplate.Size = new System.Drawing.Size(360, 411);
            this._IteratorTemplate.TabIndex = 0;
            this._IteratorTemplate.Text = "General";
            this._IteratorTemplate.UseVisualStyleBackColor = true;
            this._DicTemplate.Controls.Add(this._PrototypeTemplate);
            this._DicTemplate.Controls.Add(this._QueueTemplate);
            this._DicTemplate.Controls.Add(this.m_ContextTemplate);
            this._DicTemplate.Controls.Add(this.m_PrinterTemplate);
            this._DicTemplate.Controls.Add(this.attrTemplate);
            this._DicTemplate.Dock = DockStyle.Fill;
            this._DicTemplate.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this._DicTemplate.Location = new System.Drawing.Point(3, 3);
            this._DicTemplate.Name = "flowLayoutPanel1";
            this._DicTemplate.Size = new System.Drawing.Size(354, 405);
            this._DicTemplate.TabIndex = 0;
            // Header row: the icon sits in an auto-sized column and the name box fills the rest.
            this._PrototypeTemplate.AutoSize = true;
            this._PrototypeTemplate.ColumnCount = 2;
            this._PrototypeTemplate.ColumnStyles.Add(new ColumnStyle());
            this._PrototypeTemplate.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this._PrototypeTemplate.Controls.Add(this.m_ServiceTemplate, 0, 0);
            this._PrototypeTemplate.Controls.Add(this._PropertyTemplate, 1, 0);
            this._PrototypeTemplate.Location = new System.Drawing.Point(3, 3);
            this._PrototypeTemplate.Name = "tableLayoutPanel1";
            this._PrototypeTemplate.RowCount = 1;
            this._PrototypeTemplate.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this._PrototypeTemplate.Size = new System.Drawing.Size(348, 54);
            this._PrototypeTemplate.TabIndex = 1;
            this.m_ServiceTemplate.Location = new System.Drawing.Point(3, 3);
            this.m_ServiceTemplate.Name = "pictureBoxIcon";
            this.m_ServiceTemplate.Size = new System.Drawing.Size(48, 48);
            this.m_ServiceTemplate.SizeMode = PictureBoxSizeMode.AutoSize;
            this.m_ServiceTemplate.TabIndex = 0;
            this.m_ServiceTemplate.TabStop = false;
            this._PropertyTemplate.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)));
            this._PropertyTemplate.BorderStyle = BorderStyle.None;
            this._PropertyTemplate.Location = new System.Drawing.Point(57, 15);
            this._PropertyTemplate.Margin = new Padding(3, 15, 3, 3);
            this._PropertyTemplate.Name = "textBoxFileName";
            this._PropertyTemplate.ReadOnly = true;
            this._PropertyTemplate.Size = new System.Drawing.Size(288, 13);
            this._PropertyTemplate.TabIndex = 0;
            // A one-pixel-high bordered label draws a horizontal separator line; m_PrinterTemplate
            // below does the same.
            this._QueueTemplate.BorderStyle = BorderStyle.Fixed3D;
            this._QueueTemplate.Location = new System.Drawing.Point(7, 70);
            this._QueueTemplate.Margin = new Padding(7, 10, 3, 10);
            this._QueueTemplate.Name = "label1";
            this._QueueTemplate.Size = new System.Drawing.Size(343, 1);
            this._QueueTemplate.TabIndex = 2;
            // Field grid, with positions given as (column, row): Type in row 0, Location row 1,
            // Size row 2, Contains row 3, Cloud row 4, Account row 5. The third, 25-pixel column
            // holds the progress icons beside Size and Contains; the boxes without an icon span
            // two columns.
            this.m_ContextTemplate.AutoSize = true;
            this.m_ContextTemplate.ColumnCount = 3;
            this.m_ContextTemplate.ColumnStyles.Add(new ColumnStyle());
            this.m_ContextTemplate.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.m_ContextTemplate.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 25F));
            this.m_ContextTemplate.Controls.Add(this._ReaderTemplate, 0, 5);
            this.m_ContextTemplate.Controls.Add(this.rulesTemplate, 1, 0);
            this.m_ContextTemplate.Controls.Add(this._MappingTemplate, 0, 3);
            this.m_ContextTemplate.Controls.Add(this.containerTemplate, 0, 0);
            this.m_ContextTemplate.Controls.Add(this.m_ComposerTemplate, 0, 2);
            this.m_ContextTemplate.Controls.Add(this.visitorTemplate, 1, 3);
            this.m_ContextTemplate.Controls.Add(this._MerchantTemplate, 2, 2);
            this.m_ContextTemplate.Controls.Add(this.getterTemplate, 2, 3);
            this.m_ContextTemplate.Controls.Add(this.m_ConfigurationTemplate, 1, 1);
            this.m_ContextTemplate.Controls.Add(this.m_EventTemplate, 0, 1);
            this.m_ContextTemplate.Controls.Add(this.consumerTemplate, 1, 2);
            this.m_ContextTemplate.Controls.Add(this.m_InvocationTemplate, 0, 4);
            this.m_ContextTemplate.Controls.Add(this.m_StructTemplate, 1, 4);
            this.m_ContextTemplate.Controls.Add(this._ConfigTemplate, 1, 5);
            this.m_ContextTemplate.Location = new System.Drawing.Point(3, 84);
            this.m_ContextTemplate.Name = "tableLayoutPanel3";
            this.m_ContextTemplate.RowCount = 6;
            this.m_ContextTemplate.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.m_ContextTemplate.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.m_ContextTemplate.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.m_ContextTemplate.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.m_ContextTemplate.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.m_ContextTemplate.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.m_ContextTemplate.Size = new System.Drawing.Size(348, 119);
            this.m_ContextTemplate.TabIndex = 3;
            this._ReaderTemplate.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)));
            this._ReaderTemplate.AutoSize = true;
            this._ReaderTemplate.Location = new System.Drawing.Point(3, 99);
            this._ReaderTemplate.Name = "labelAccount";
            this._ReaderTemplate.Size = new System.Drawing.Size(50, 20);
            this._ReaderTemplate.TabIndex = 10;
            this._ReaderTemplate.Text = "Account:";
            this._ReaderTemplate.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.rulesTemplate.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)));
            this.rulesTemplate.BorderStyle = BorderStyle.None;
            this.m_ContextTemplate.SetColumnSpan(this.rulesTemplate, 2);
            this.rulesTemplate.Location = new System.Drawing.Point(71, 3);
            this.rulesTemplate.Name = "textBoxType";
            this.rulesTemplate.ReadOnly = true;
            this.rulesTemplate.Size = new System.Drawing.Size(273, 13);
            this.rulesTemplate.TabIndex = 1;
            this._MappingTemplate.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)));
            this._MappingTemplate.AutoSize = true;
            this._MappingTemplate.Location = new System.Drawing.Point(3, 59);
            this._MappingTemplate.Name = "labelContains";
            this._MappingTemplate.Size = new System.Drawing.Size(51, 20);
            this._MappingTemplate.TabIndex = 6;
            this._MappingTemplate.Text = "Contains:";
            this._MappingTemplate.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.containerTemplate.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)));
            this.containerTemplate.AutoSize = true;
            this.containerTemplate.Location = new System.Drawing.Point(3, 0);
            this.containerTemplate.Name = "labelType";
            this.containerTemplate.Size = new System.Drawing.Size(62, 20);
            this.containerTemplate.TabIndex = 0;
            this.containerTemplate.Text = "Type of file:";
            this.containerTemplate.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.m_ComposerTemplate.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)));
            this.m_ComposerTemplate.AutoSize = true;
            this.m_ComposerTemplate.Location = new System.Drawing.Point(3, 39);
            this.m_ComposerTemplate.Name = "labelSize";
            this.m_ComposerTemplate.Size = new System.Drawing.Size(30, 20);
            this.m_ComposerTemplate.TabIndex = 4;
            this.m_ComposerTemplate.Text = "Size:";
            this.m_ComposerTemplate.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.visitorTemplate.BorderStyle = BorderStyle.None;
            this.visitorTemplate.Location = new System.Drawing.Point(71, 62);
            this.visitorTemplate.Name = "textBoxContains";
            this.visitorTemplate.ReadOnly = true;
            this.visitorTemplate.Size = new System.Drawing.Size(249, 13);
            this.visitorTemplate.TabIndex = 7;
            // Both progress icons stay visible during the first count, until CheckList hides them.
            this._MerchantTemplate.Image = CloudClient.Properties.Resources.progress16x16;
            this._MerchantTemplate.Location = new System.Drawing.Point(323, 39);
            this._MerchantTemplate.Margin = new Padding(0);
            this._MerchantTemplate.Name = "pictureBox2";
            this._MerchantTemplate.Size = new System.Drawing.Size(16, 16);
            this._MerchantTemplate.SizeMode = PictureBoxSizeMode.AutoSize;
            this._MerchantTemplate.TabIndex = 8;
            this._MerchantTemplate.TabStop = false;
            this.getterTemplate.Image = CloudClient.Properties.Resources.progress16x16;
            this.getterTemplate.Location = new System.Drawing.Point(323, 59);
            this.getterTemplate.Margin = new Padding(0);
            this.getterTemplate.Name = "pictureBox1";
            this.getterTemplate.Size = new System.Drawing.Size(16, 16);
            this.getterTemplate.SizeMode = PictureBoxSizeMode.AutoSize;
            this.getterTemplate.TabIndex = 7;
            this.getterTemplate.TabStop = false;
            this.m_ConfigurationTemplate.BorderStyle = BorderStyle.None;
            this.m_ContextTemplate.SetColumnSpan(this.m_ConfigurationTemplate, 2);
            this.m_ConfigurationTemplate.Location = new System.Drawing.Point(71, 23);
            this.m_ConfigurationTemplate.Name = "textBoxLocation";
            this.m_ConfigurationTemplate.ReadOnly = true;
            this.m_ConfigurationTemplate.Size = new System.Drawing.Size(273, 13);
            this.m_ConfigurationTemplate.TabIndex = 3;
            this.m_EventTemplate.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)));
            this.m_EventTemplate.AutoSize = true;
            this.m_EventTemplate.Location = new System.Drawing.Point(3, 20);
            this.m_EventTemplate.Name = "labelLocation";
            this.m_EventTemplate.Size = new System.Drawing.Size(51, 19);
            this.m_EventTemplate.TabIndex = 2;
            this.m_EventTemplate.Text = "Location:";
            this.m_EventTemplate.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.consumerTemplate.BorderStyle = BorderStyle.None;
            this.consumerTemplate.Location = new System.Drawing.Point(71, 42);
            this.consumerTemplate.Name = "textBoxSize";
            this.consumerTemplate.ReadOnly = true;
            this.consumerTemplate.Size = new System.Drawing.Size(249, 13);
            this.consumerTemplate.TabIndex = 5;
            this.m_InvocationTemplate.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)));
            this.m_InvocationTemplate.AutoSize = true;
            this.m_InvocationTemplate.Location = new System.Drawing.Point(3, 79);
            this.m_InvocationTemplate.Name = "labelCloud";
            this.m_InvocationTemplate.Size = new System.Drawing.Size(37, 20);
            this.m_InvocationTemplate.TabIndex = 8;
            this.m_InvocationTemplate.Text = "Cloud:";
            this.m_InvocationTemplate.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.m_StructTemplate.BorderStyle = BorderStyle.None;
            this.m_ContextTemplate.SetColumnSpan(this.m_StructTemplate, 2);
            this.m_StructTemplate.Location = new System.Drawing.Point(71, 82);
            this.m_StructTemplate.Name = "textBoxCloud";
            this.m_StructTemplate.ReadOnly = true;
            this.m_StructTemplate.Size = new System.Drawing.Size(273, 13);
            this.m_StructTemplate.TabIndex = 9;
            this._ConfigTemplate.BorderStyle = BorderStyle.None;
            this.m_ContextTemplate.SetColumnSpan(this._ConfigTemplate, 2);
            this._ConfigTemplate.Location = new System.Drawing.Point(71, 102);
            this._ConfigTemplate.Name = "textBoxAccount";
            this._ConfigTemplate.ReadOnly = true;
            this._ConfigTemplate.Size = new System.Drawing.Size(273, 13);
            this._ConfigTemplate.TabIndex = 11;
            this.m_PrinterTemplate.BorderStyle = BorderStyle.Fixed3D;
            this.m_PrinterTemplate.Location = new System.Drawing.Point(7, 216);
            this.m_PrinterTemplate.Margin = new Padding(7, 10, 3, 10);
            this.m_PrinterTemplate.Name = "label3";
            this.m_PrinterTemplate.Size = new System.Drawing.Size(343, 1);
            this.m_PrinterTemplate.TabIndex = 4;
            // Has no child controls here and starts at zero size; AutoSize lets it grow with
            // whatever is added.
            this.attrTemplate.AutoSize = true;
            this.attrTemplate.ColumnCount = 2;
            this.attrTemplate.ColumnStyles.Add(new ColumnStyle());
            this.attrTemplate.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.attrTemplate.Location = new System.Drawing.Point(3, 230);
            this.attrTemplate.Name = "tableLayoutPanel4";
            this.attrTemplate.RowCount = 1;
            this.attrTemplate.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.attrTemplate.Size = new System.Drawing.Size(0, 0);
            this.attrTemplate.TabIndex = 0;
            // WriteList walks this control's pages. General is the only page added here.
            this.exceptionTemplate.Anchor = ((AnchorStyles)(((((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right))));
            this.exceptionTemplate.Controls.Add(this._IteratorTemplate);
            this.exceptionTemplate.Location = new System.Drawing.Point(3, 3);
            this.exceptionTemplate.Name = "tabControl1";
            this.exceptionTemplate.SelectedIndex = 0;
            this.exceptionTemplate.Size = new System.Drawing.Size(368, 437);
            this.exceptionTemplate.TabIndex = 0;
            // Both flags are needed, because ReportProgress and CancelAsync throw
            // InvalidOperationException when their flag is false.
            this.parserTemplate.WorkerReportsProgress = true;
            this.parserTemplate.WorkerSupportsCancellation = true;
            this.parserTemplate.DoWork += new DoWorkEventHandler(this.InterruptList);
            this.parserTemplate.ProgressChanged += new ProgressChangedEventHandler(this.RunList);
            this.parserTemplate.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.CheckList);
            this.m_AuthenticationTemplate.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.m_AuthenticationTemplate.Location = new System.Drawing.Point(292, 446);
            this.m_AuthenticationTemplate.Name = "buttonCancel";
            this.m_AuthenticationTemplate.Size = new System.Drawing.Size(75, 23);
            this.m_AuthenticationTemplate.TabIndex = 2;
            this.m_AuthenticationTemplate.Text = "button1";
            this.m_AuthenticationTemplate.UseVisualStyleBackColor = true;
            this.m_AuthenticationTemplate.Click += new System.EventHandler(this.CollectList);
            // Pressing Enter in the dialog triggers OK through AcceptButton.
            this.AcceptButton = this._GlobalTemplate;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(374, 473);
            this.Controls.Add(this.m_AuthenticationTemplate);
            this.Controls.Add(this.exceptionTemplate);
            this.Controls.Add(this._GlobalTemplate);
            // Fixed border with no maximize or minimize box, centred on the parent form.
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormMultiFolderProperties";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Properties";
            // Closing by any route runs ExcludeList to stop the walk.
            this.FormClosing += new FormClosingEventHandler(this.ExcludeList);
            this._IteratorTemplate.ResumeLayout(false);
            this._DicTemplate.ResumeLayout(false);
            this._DicTemplate.PerformLayout();
            this._PrototypeTemplate.ResumeLayout(false);
            this._PrototypeTemplate.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_ServiceTemplate)).EndInit();
            this.m_ContextTemplate.ResumeLayout(false);
            this.m_ContextTemplate.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._MerchantTemplate)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.getterTemplate)).EndInit();
            this.exceptionTemplate.ResumeLayout(false);
            this.ResumeLayout(false);
		}
		#endregion

	}
}
