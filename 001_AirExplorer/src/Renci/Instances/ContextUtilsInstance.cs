/*
 * Implements a two-sided location toolbar: each side has an icon label, a read-only text box and a
 * browse drop-down, with an exchange button between the sides and a delete button at the end. The
 * browse menus are rebuilt each time they open, listing "My Computer" and the known accounts;
 * picking an entry opens either a local folder dialog or an account dialog. Whatever the dialog
 * returns goes through RateTests, which stores it for its side, updates the text and icon, and
 * raises the change event when the stored object differs. The delete button only forwards its
 * click to subscribers of a separate event, and ResolveProcess enables or disables the interactive
 * buttons together.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CloudClient;
using AirExplorer.Expressions;
using Renci.Common;
using AirExplorer.Items;
using Renci.Consumers;
using AirExplorer.Annotations;
using AirExplorer.Services;
using AirExplorer.Filter;
using AirExplorer.Actions;
using Renci.Instances;
using AirExplorer.Properties;
using CloudClient.Interfaces;
using AirExplorer.Serialization;

namespace Renci.Instances
{
    public class ContextUtilsInstance : UserControl
    {
        /// <summary>
        /// Location of the left side, read by IncludeTests and written by PrintTests; null means
        /// nothing is chosen and the side shows the generic icon.
        /// </summary>
        ExceptionDispatcherSerializer _CreatorCollection;
        /// <summary>
        /// Location of the right side, read by NewTests and written by RegisterTests.
        /// </summary>
        ExceptionDispatcherSerializer _CustomerCollection;
        [SpecialName]
        public ExceptionDispatcherSerializer IncludeTests()
        {
            return _CreatorCollection;
        }
        [SpecialName]
        void PrintTests(ExceptionDispatcherSerializer v)
        {
            _CreatorCollection = v;
        }
        [SpecialName]
        public ExceptionDispatcherSerializer NewTests()
        {
            return _CustomerCollection;
        }
        [SpecialName]
        void RegisterTests(ExceptionDispatcherSerializer task)
        {
            _CustomerCollection = task;
        }
        /// <summary>
        /// Subscribers to the delete request; PatchTests adds them, PopTests removes them, and
        /// CompareTests invokes them when the delete button is clicked.
        /// </summary>
        EventHandler _DecoratorCollection;
        /// <summary>
        /// Exposes the inner ToolStrip built in CallTests.
        /// </summary>
        [SpecialName]
        public ToolStrip DefineTests()
        {
            return _WriterCollection;
        }
        [SpecialName]
        public void PatchTests(EventHandler res)
        {
            EventHandler v;
            EventHandler vc;
            // Lock-free add: the loop combines the handler onto a snapshot and publishes the
            // result only if the field still holds that snapshot. If another thread changed the
            // field in between, CompareExchange returns the newer value and the loop retries with
            // it, so no concurrent subscription is lost.
            do
            {
                vc = _DecoratorCollection;
                v = (EventHandler)Delegate.Combine(vc, res);
            }
            while (System.Threading.Interlocked.CompareExchange(ref _DecoratorCollection, v, vc) != vc);
        }
        [SpecialName]
        public void PopTests(EventHandler key)
        {
            EventHandler v;
            EventHandler vc;
            // Same retry loop as PatchTests, using Delegate.Remove; removing a handler that is not
            // subscribed leaves the list as it was.
            do
            {
                vc = _DecoratorCollection;
                v = (EventHandler)Delegate.Remove(vc, key);
            }
            while (System.Threading.Interlocked.CompareExchange(ref _DecoratorCollection, v, vc) != vc);
        }
        public ContextUtilsInstance(ExceptionDispatcherSerializer value, ExceptionDispatcherSerializer ord)
        {
            // CallTests must run first because the following lines use the controls it creates;
            // RevertProcess then replaces the designer texts with localized ones.
            CallTests();
            _WriterCollection.BackColor = Color.White;
            m_ProducerCollection.Image = RuleStrategy.InsertStatus("intercambiar16x16.png", 16, this);
            RevertProcess();
            // No handler can be attached to the change event yet, so m_ManagerCollection is null
            // here and these initial assignments raise nothing.
            RateTests(value, true);
            RateTests(ord, false);
        }
        /// <summary>
        /// Change subscribers, added by ReflectTests and removed by CreateTests. RateTests raises
        /// the event with null EventArgs when a side receives a different object.
        /// </summary>
        EventHandler m_ManagerCollection;
        [SpecialName]
        public void ReflectTests(EventHandler i)
        {
            EventHandler d;
            EventHandler totd3;
            do
            {
                totd3 = m_ManagerCollection;
                d = (EventHandler)Delegate.Combine(totd3, i);
            }
            while (System.Threading.Interlocked.CompareExchange(ref m_ManagerCollection, d, totd3) != totd3);
        }
        [SpecialName]
        public void CreateTests(EventHandler v)
        {
            EventHandler d;
            EventHandler totd3;
            do
            {
                totd3 = m_ManagerCollection;
                d = (EventHandler)Delegate.Remove(totd3, v);
            }
            while (System.Threading.Interlocked.CompareExchange(ref m_ManagerCollection, d, totd3) != totd3);
        }
        /// <summary>
        /// Toggles the exchange button, both browse buttons and the delete button together. The
        /// exchange button starts disabled in CallTests, so it stays off until this is called with
        /// true.
        /// </summary>
        public void ResolveProcess(bool containstask)
        {
            m_ProducerCollection.Enabled = containstask;
            _InitializerCollection.Enabled = containstask;
            serverCollection.Enabled = containstask;
            callbackCollection.Enabled = containstask;
        }
        /// <summary>
        /// True only when both sides hold a location; for example, left set and right null gives
        /// false.
        /// </summary>
        public bool CountProcess()
        {
            if (IncludeTests() == null) return false;
            return (NewTests() != null);
        }
        void RevertProcess()
        {
            // Texts are looked up by key through RuleListenerFilter, and the two browse buttons
            // get "..." appended.
            m_ProducerCollection.Text = RuleListenerFilter.MoveTest().InterruptTest("EXCHANGELEFTRIGHT");
            _InitializerCollection.Text = RuleListenerFilter.MoveTest().InterruptTest("BROWSE") + "...";
            serverCollection.Text = RuleListenerFilter.MoveTest().InterruptTest("BROWSE") + "...";
        }
        /// <summary>
        /// calcconnection true targets the left side (_CreatorCollection, textBoxLeft,
        /// labelLeftCloud), and false targets the right side. The old value is compared by
        /// reference before it is replaced, and that result decides whether the change event fires
        /// at the end.
        /// </summary>
        void RateTests(ExceptionDispatcherSerializer config, bool calcconnection)
        {
            bool totd14 = false;
            ToolStripLabel t;
            if (!calcconnection)
            {
                if (NewTests() != config)
                {
                    totd14 = true;
                }
                RegisterTests(config);
                // A null location clears the text box; otherwise it shows the value of
                // OrderBatchCreator.
                m_ResolverCollection.Text = (config != null) ? config.OrderBatchCreator() : null;
                t = adapterCollection;
            }
            else
            {
                if (IncludeTests() != config)
                {
                    totd14 = true;
                }
                PrintTests(config);
                _TestsCollection.Text = (config != null) ? config.OrderBatchCreator() : null;
                t = processCollection;
            }
            if (config != null)
            {
                // Local locations get the computer icon and are refreshed. Other locations look up
                // a DefinitionTokenizer and use its provider image, falling back to all16x16.png
                // when the lookup returns null.
                if (config is InitializerAttributeService)
                {
                    t.Image = (Image)HelperAdvisor.VisitReader().VerifyReader(".MYCOMPUTER", ThumbSize.Small).ToBitmap();
                    (config as InitializerAttributeService).Refresh(false);
                }
                else
                {
                    DefinitionTokenizer explorer = PredicateCandidateProperty.PublishConfig().ChangeConfig(config as PrototypeCode);
                    t.Image = (explorer != null) ? explorer.Provider.PublishMap() : RuleStrategy.InsertStatus("all16x16.png", 16, this);
                }
            }
            else
            {
                t.Image = RuleStrategy.InsertStatus("all16x16.png", 16, this);
            }
            // The event fires only after the text and icon are updated, so handlers see the new
            // state. Storing the same instance again raises nothing.
            if (totd14)
            {
                if (m_ManagerCollection != null)
                {
                    m_ManagerCollection(this, null);
                }
            }
        }
        /// <summary>
        /// With no account (value null), this shows the EventToken dialog preset to connection, and
        /// on OK wraps the dialog's UpdateClass result in a new InitializerAttributeService. With
        /// an account, it shows the ParserDispatcherSerializer dialog instead and returns its
        /// SelectedItem. Cancel returns null in both cases. istemp selects the file-or-folder
        /// prompt over the folder prompt; every caller here passes false.
        /// </summary>
        ExceptionDispatcherSerializer ConcatTests(SerializerPredicate value, string connection, bool istemp)
        {
            if (value == null)
            {
                EventToken d = new EventToken
                {
                    Description = istemp ? RuleListenerFilter.MoveTest().InterruptTest("SELECTFILEORFOLDER") : RuleListenerFilter.MoveTest().InterruptTest("SELECTFOLDER")
                };
                d.ReflectClass(true);
                d.PostClass(istemp);
                d.VerifyClass(true);
                d.SetClass(true);
                d.PatchClass(connection);
                d.StopClass(true);
                if (d.ShowDialog() == DialogResult.OK)
                {
                    return new InitializerAttributeService(d.UpdateClass(), null);
                }
                else
                {
                    return null;
                }
            }
            else
            {
                // The using block disposes the dialog once SelectedItem has been read.
                using (ParserDispatcherSerializer serializer = new ParserDispatcherSerializer(value, connection, istemp, true))
                {
                    if (serializer.ShowDialog() == DialogResult.OK)
                    {
                        return serializer.SelectedItem;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
        }
        /// <summary>
        /// Click handlers of the "My Computer" entry: PushTests serves the left menu and
        /// PrepareTests the right.
        /// </summary>
        void PushTests(object setup, EventArgs selection)
        {
            LoginTests(true);
        }
        void PrepareTests(object first, EventArgs pol)
        {
            LoginTests(false);
        }
        void LoginTests(bool identopen)
        {
            // The current path is offered as the dialog's start only when the side already holds
            // an InitializerAttributeService; otherwise an empty string is passed. A cancelled
            // dialog returns null and leaves the side unchanged.
            ExceptionDispatcherSerializer set = (identopen) ? IncludeTests() : NewTests();
            ExceptionDispatcherSerializer s = ConcatTests(null, (set != null && set is InitializerAttributeService) ? set.OrderBatchCreator() : "", false);
            if (s != null)
            {
                RateTests(s, identopen);
            }
        }
        /// <summary>
        /// Click handlers of account entries; the account travels in the Tag set by LogoutTests.
        /// </summary>
        void QueryTests(object value, EventArgs cust)
        {
            AssetTests((value as ToolStripMenuItem).Tag as SerializerPredicate, true);
        }
        void RestartTests(object task, EventArgs attr)
        {
            AssetTests((task as ToolStripMenuItem).Tag as SerializerPredicate, false);
        }
        void AssetTests(SerializerPredicate spec, bool iscol)
        {
            ExceptionDispatcherSerializer set = (iscol) ? IncludeTests() : NewTests();
            string connection = "";
            if (set != null)
            {
                // The current path is reused as the start only when the tokenizer for the side's
                // location has the chosen account. When no tokenizer is found, ?. yields null,
                // which does not equal a non-null spec, so the start stays empty.
                DefinitionTokenizer v = PredicateCandidateProperty.PublishConfig().ChangeConfig(set as PrototypeCode);
                if (v?.Account == spec)
                {
                    connection = set.OrderBatchCreator();
                }
            }
            ExceptionDispatcherSerializer s = ConcatTests(spec, connection, false);
            if (s != null)
            {
                RateTests(s, iscol);
            }
        }
        /// <summary>
        /// Serves as the DropDownOpening handler of both browse buttons and tells them apart by
        /// comparing the sender with the left button by reference. The menu is cleared and rebuilt
        /// on each opening: "My Computer", a separator, then one entry per account, with handlers
        /// chosen for the matching side.
        /// </summary>
        void LogoutTests(object ident, EventArgs result)
        {
            bool totd6 = ident == _InitializerCollection;
            ToolStripDropDownButton d = (ToolStripDropDownButton)ident;
            d.DropDownItems.Clear();
            ToolStripMenuItem v = new ToolStripMenuItem(StatusBaseExpression.ConcatFilter(Environment.SpecialFolder.MyComputer));
            v.Tag = null;
            v.Image = (Image)HelperAdvisor.VisitReader().VerifyReader(".MYCOMPUTER", ThumbSize.Small).ToBitmap();
            if (totd6)
            {
                v.Click += PushTests;
            }
            else
            {
                v.Click += PrepareTests;
            }
            d.DropDownItems.Add(v);
            d.DropDownItems.Add(new ToolStripSeparator());
            foreach (SerializerPredicate mp in SchemaCandidateProperty.InitParser().List)
            {
                ToolStripMenuItem decorator = new ToolStripMenuItem(mp.DisplayName + " - " + mp.Provider);
                decorator.Tag = mp;
                decorator.ToolTipText = mp.Name;
                if (totd6)
                {
                    decorator.Click += QueryTests;
                }
                else
                {
                    decorator.Click += RestartTests;
                }
                // An account is listed only when its provider has an image index of 0 or more in
                // MessageModelConsumer's image list; accounts whose provider gets a negative index
                // are left out of the menu.
                int index = -1;
                if ((index = MessageModelConsumer.LogoutGetter().LoginGetter(mp.Provider)) >= 0)
                {
                    Image img = MessageModelConsumer.LogoutGetter().QueryGetter().Images[index];
                    decorator.Image = (Image)img;
                    d.DropDownItems.Add(decorator);
                }
            }
        }
        void InstantiateTests(object item, EventArgs cont)
        {
            // The left value is saved first because the first RateTests call overwrites it. Each
            // call may raise the change event: swapping two different locations A and B raises it
            // twice, while identical objects on both sides raise it zero times.
            var connection = IncludeTests();
            RateTests(NewTests(), true);
            RateTests(connection, false);
        }
        /// <summary>
        /// Passes the delete button's click, with its EventArgs, to the delete subscribers.
        /// </summary>
        void CompareTests(object task, EventArgs done)
        {
            if (_DecoratorCollection != null)
            {
                _DecoratorCollection(this, done);
            }
        }
        [SpecialName]
        public bool InsertTests()
        {
            // Reports whether the delete button is shown.
            return callbackCollection.Visible;
        }
        [SpecialName]
        public void SearchTests(bool checki)
        {
            // The separator before the delete button is hidden together with it, so no trailing
            // separator remains.
            callbackCollection.Visible = checki;
            mockCollection.Visible = checki;
        }
        protected override void Dispose(bool isdef)
        {
            // The container is disposed only when isdef is true, which in the Dispose pattern
            // means the call came from Dispose rather than the finalizer.
            if (isdef)
                if (messageCollection != null)
                    messageCollection.Dispose();
            base.Dispose(isdef);
        }
        /// <summary>
        /// Builds the controls designer-style; layout is suspended while properties are set and
        /// resumed at the end, so the strip lays out once.
        /// </summary>
        void CallTests()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ContextUtilsInstance));
            this._WriterCollection = new System.Windows.Forms.ToolStrip();
            this.processCollection = new System.Windows.Forms.ToolStripLabel();
            this._TestsCollection = new System.Windows.Forms.ToolStripTextBox();
            this._InitializerCollection = new System.Windows.Forms.ToolStripDropDownButton();
            this._SetterCollection = new System.Windows.Forms.ToolStripSeparator();
            this.m_ProducerCollection = new System.Windows.Forms.ToolStripButton();
            this.m_StatusCollection = new System.Windows.Forms.ToolStripSeparator();
            this.adapterCollection = new System.Windows.Forms.ToolStripLabel();
            this.m_ResolverCollection = new System.Windows.Forms.ToolStripTextBox();
            this.serverCollection = new System.Windows.Forms.ToolStripDropDownButton();
            this.mockCollection = new System.Windows.Forms.ToolStripSeparator();
            this.callbackCollection = new System.Windows.Forms.ToolStripButton();
            this._WriterCollection.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this._WriterCollection.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            // The array order is the on-screen order: left label, text, browse, separator,
            // exchange, separator, right label, text, browse, separator, delete.
            this._WriterCollection.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.processCollection,
            this._TestsCollection,
            this._InitializerCollection,
            this._SetterCollection,
            this.m_ProducerCollection,
            this.m_StatusCollection,
            this.adapterCollection,
            this.m_ResolverCollection,
            this.serverCollection,
            this.mockCollection,
            this.callbackCollection});
            this._WriterCollection.Location = new System.Drawing.Point(0, 0);
            this._WriterCollection.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
            this._WriterCollection.Name = "toolStrip1";
            this._WriterCollection.Size = new System.Drawing.Size(1041, 25);
            this._WriterCollection.Stretch = true;
            this._WriterCollection.TabIndex = 3;
            this._WriterCollection.Text = "toolStrip1";
            // 
            // labelLeftCloud
            // 
            this.processCollection.Margin = new System.Windows.Forms.Padding(5, 1, 0, 2);
            this.processCollection.Name = "labelLeftCloud";
            this.processCollection.Size = new System.Drawing.Size(0, 22);
            // 
            // textBoxLeft
            // 
            this._TestsCollection.Font = new System.Drawing.Font("Segoe UI", 9F);
            this._TestsCollection.Name = "textBoxLeft";
            this._TestsCollection.ReadOnly = true;
            this._TestsCollection.Size = new System.Drawing.Size(380, 25);
            // 
            // toolStripDropDownButtonBrowseLeft
            // 
            this._InitializerCollection.Image = global::CloudClient.Properties.Resources.explorar16x16;
            this._InitializerCollection.ImageTransparentColor = System.Drawing.Color.Magenta;
            this._InitializerCollection.Name = "toolStripDropDownButtonBrowseLeft";
            this._InitializerCollection.Size = new System.Drawing.Size(83, 22);
            this._InitializerCollection.Tag = "0";
            this._InitializerCollection.Text = "Browse...";
            // Both browse buttons share this handler; LogoutTests tells them apart by the sender.
            this._InitializerCollection.DropDownOpening += new System.EventHandler(this.LogoutTests);
            // 
            // toolStripSeparator1
            // 
            this._SetterCollection.Name = "toolStripSeparator1";
            this._SetterCollection.Size = new System.Drawing.Size(6, 25);
            // 
            // ButtonExchange
            // 
            this.m_ProducerCollection.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            // The button stays disabled until ResolveProcess enables it.
            this.m_ProducerCollection.Enabled = false;
            this.m_ProducerCollection.Image = ((System.Drawing.Image)(resources.GetObject("ButtonExchange.Image")));
            this.m_ProducerCollection.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_ProducerCollection.Margin = new System.Windows.Forms.Padding(10, 1, 10, 2);
            this.m_ProducerCollection.Name = "ButtonExchange";
            this.m_ProducerCollection.Size = new System.Drawing.Size(23, 22);
            this.m_ProducerCollection.Text = "toolStripButton1";
            this.m_ProducerCollection.Click += new System.EventHandler(this.InstantiateTests);
            // 
            // toolStripSeparator2
            // 
            this.m_StatusCollection.Name = "toolStripSeparator2";
            this.m_StatusCollection.Size = new System.Drawing.Size(6, 25);
            // 
            // labelRightCloud
            // 
            this.adapterCollection.Name = "labelRightCloud";
            this.adapterCollection.Size = new System.Drawing.Size(0, 22);
            // 
            // textBoxRight
            // 
            this.m_ResolverCollection.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.m_ResolverCollection.Name = "textBoxRight";
            this.m_ResolverCollection.ReadOnly = true;
            this.m_ResolverCollection.Size = new System.Drawing.Size(380, 25);
            // 
            // toolStripDropDownButtonBrowseRight
            // 
            this.serverCollection.Image = global::CloudClient.Properties.Resources.explorar16x16;
            this.serverCollection.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.serverCollection.Name = "toolStripDropDownButtonBrowseRight";
            this.serverCollection.Size = new System.Drawing.Size(83, 22);
            this.serverCollection.Tag = "1";
            this.serverCollection.Text = "Browse...";
            this.serverCollection.DropDownOpening += new System.EventHandler(this.LogoutTests);
            // 
            // toolStripSeparatorDelete
            // 
            this.mockCollection.Name = "toolStripSeparatorDelete";
            this.mockCollection.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripButtonRemoveToolbar
            // 
            this.callbackCollection.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.callbackCollection.Image = global::CloudClient.CloudBoxcom.Properties.Resources.borrar16x16;
            this.callbackCollection.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.callbackCollection.Name = "toolStripButtonRemoveToolbar";
            this.callbackCollection.Size = new System.Drawing.Size(23, 22);
            this.callbackCollection.Text = "Delete";
            this.callbackCollection.Click += new System.EventHandler(this.CompareTests);
            // 
            // SyncToolbar
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._WriterCollection);
            this.Name = "SyncToolbar";
            this.Size = new System.Drawing.Size(1041, 44);
            this._WriterCollection.ResumeLayout(false);
            this._WriterCollection.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        ToolStrip _WriterCollection;
        System.ComponentModel.IContainer messageCollection;
        ToolStripLabel processCollection;
        ToolStripTextBox _TestsCollection;
        ToolStripDropDownButton _InitializerCollection;
        ToolStripSeparator _SetterCollection;
        ToolStripButton m_ProducerCollection;
        ToolStripSeparator m_StatusCollection;
        ToolStripLabel adapterCollection;
        ToolStripTextBox m_ResolverCollection;
        ToolStripDropDownButton serverCollection;
        ToolStripSeparator mockCollection;
        ToolStripButton callbackCollection;
    }
}
