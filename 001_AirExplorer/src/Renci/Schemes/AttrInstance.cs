/*
 * Holds a color palette for the WinForms interface and applies it across a form's control tree,
 * choosing which colors to set by control type. OrderException colors a form, switches its title
 * bar through a DWM window attribute, and can hand the form's controls to PublishException.
 * PublishException walks the collection recursively and sends each control to a helper for its
 * type. Several helpers take their colors from the object returned by
 * DicUtilsInstance.SearchIndexer().CalcIndexer() rather than from this instance, and flags from
 * the same SearchIndexer() decide whether native dark styling is attempted.
 */
using AirExplorer.Classes;
using AirExplorer.Expressions;
using AirExplorer.Roles;
using KRBTabControl.Consumers;
using Renci.Common;
using Renci.Instances;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Renci.Schemes
{
    internal abstract class AttrInstance
    {
        /// <summary>
        /// The flag values combine bitwise, so Noborder | AlternateBack is 3, and None (0) means no
        /// flag is set.
        /// </summary>
        [Flags]
        internal enum ToolbarAttributes
        {
            None = 0,
            Noborder = 1,
            AlternateBack = 2
        }

        /// <summary>
        /// Palette slots that the virtual getters below return unchanged; a subclass can override a
        /// getter to supply a different color.
        /// </summary>
        private readonly Color m_ExceptionInstance;
        private readonly Color parserInstance;
        private readonly Color _MerchantInstance;
        private readonly Color getterInstance;
        private readonly Color _AuthenticationInstance;
        private readonly Color m_InvocationInstance;
        private readonly Color structInstance;
        private readonly Color readerInstance;
        private readonly Color m_ConfigInstance;
        private readonly Color _RegInstance;
        private readonly Color _ComparatorInstance;
        private readonly ToolStripProfessionalRenderer indexerInstance;

        /// <summary>
        /// Used as the background color for forms, tool strips, tab pages, list views, tree views
        /// and status strips.
        /// </summary>
        public virtual Color ConcatBatchProxy
        {
            get
            {
                return this.m_ExceptionInstance;
            }
        }

        /// <summary>
        /// Used as the foreground color, and in FlushException also as the tree view's line color.
        /// </summary>
        public virtual Color ComputeBatchProxy
        {
            get
            {
                return this.parserInstance;
            }
        }

        /// <summary>
        /// Supplies the LinkColor that EnableException applies.
        /// </summary>
        public virtual Color InvokeBatchProxy()
        {
            return this._MerchantInstance;
        }

        /// <summary>
        /// Background for list boxes, and for SplitContainer panels when read through the
        /// CalcIndexer object.
        /// </summary>
        public virtual Color MoveBatchProxy()
        {
            return this.getterInstance;
        }

        public virtual Color ViewBatchProxy()
        {
            return this._AuthenticationInstance;
        }

        public virtual Color ExcludeBatchProxy()
        {
            return this.m_InvocationInstance;
        }

        public virtual Color ValidateBatchProxy
        {
            get
            {
                return this.structInstance;
            }
        }

        public virtual Color VisitBatchProxy()
        {
            return this.readerInstance;
        }

        public virtual Color FindBatchProxy()
        {
            return this.m_ConfigInstance;
        }

        public virtual Color ListBatchProxy()
        {
            return this._RegInstance;
        }

        public virtual Color LogoutBatchProxy()
        {
            return this._ComparatorInstance;
        }

        public virtual ToolStripProfessionalRenderer CompareBatchProxy()
        {
            return this.indexerInstance;
        }

        /// <summary>
        /// Nothing happens when FindIndexer() is false, or when PatchIndexer() is false while
        /// DisableIndexer() is true. Otherwise the attribute value is 1 if PatchIndexer() is true
        /// and 0 if not, passed as a 4-byte integer.
        /// </summary>
        public void ResetException(Form setup)
        {
            if (!DicUtilsInstance.SearchIndexer().FindIndexer())
            {
                return;
            }
            if (!DicUtilsInstance.SearchIndexer().PatchIndexer() && DicUtilsInstance.SearchIndexer().DisableIndexer())
            {
                return;
            }
            int num = DicUtilsInstance.SearchIndexer().PatchIndexer() ? 1 : 0;
            // Reading setup.Handle creates the window handle if it does not exist yet. If the call
            // with the pre-20H1 attribute id returns nonzero, the same value is sent again with
            // the current attribute id.
            if (StatusBaseExpression.TestStub(setup.Handle, StatusBaseExpression.DwmWindowAttribute.DWMWA_USE_IMMERSIVE_DARK_MODE_BEFORE_20H1, ref num, 4) != 0)
            {
                StatusBaseExpression.TestStub(setup.Handle, StatusBaseExpression.DwmWindowAttribute.DWMWA_USE_IMMERSIVE_DARK_MODE, ref num, 4);
            }
        }

        public void SetupException(ToolStrip v)
        {
            v.BackColor = this.ConcatBatchProxy;
            v.ForeColor = this.ComputeBatchProxy;
        }

        public void EnableException(LinkLabel asset)
        {
            asset.LinkColor = this.InvokeBatchProxy();
        }

        /// <summary>
        /// Colors the form and applies the title-bar setting; only when loadvisitor is true does it
        /// recurse into the child controls.
        /// </summary>
        public void OrderException(Form config, bool loadvisitor)
        {
            config.BackColor = this.ConcatBatchProxy;
            config.ForeColor = this.ComputeBatchProxy;
            this.ResetException(config);
            if (loadvisitor)
            {
                this.PublishException(config.Controls);
            }
        }

        /// <summary>
        /// Reads its colors from the CalcIndexer object, not from this instance, and sets both
        /// panels separately so each one matches the container.
        /// </summary>
        public void ConnectException(SplitContainer splitContainer)
        {
            splitContainer.BackColor = DicUtilsInstance.SearchIndexer().CalcIndexer().MoveBatchProxy();
            splitContainer.ForeColor = DicUtilsInstance.SearchIndexer().CalcIndexer().ComputeBatchProxy;
            splitContainer.Panel1.BackColor = DicUtilsInstance.SearchIndexer().CalcIndexer().MoveBatchProxy();
            splitContainer.Panel2.BackColor = DicUtilsInstance.SearchIndexer().CalcIndexer().MoveBatchProxy();
            splitContainer.Panel1.ForeColor = DicUtilsInstance.SearchIndexer().CalcIndexer().ComputeBatchProxy;
            splitContainer.Panel2.ForeColor = DicUtilsInstance.SearchIndexer().CalcIndexer().ComputeBatchProxy;
        }

        public void InvokeException(StatusStrip def)
        {
            def.BackColor = DicUtilsInstance.SearchIndexer().CalcIndexer().ConcatBatchProxy;
            def.ForeColor = DicUtilsInstance.SearchIndexer().CalcIndexer().ComputeBatchProxy;
        }

        /// <summary>
        /// Any exception from FillStub is swallowed, so a failed native styling call leaves the
        /// control with only its managed colors.
        /// </summary>
        private void ChangeException(IntPtr item, bool wanttoken)
        {
            try
            {
                StatusBaseExpression.FillStub(item, wanttoken);
            }
            catch
            {
            }
        }

        /// <summary>
        /// The test PatchIndexer() || !DisableIndexer() is the complement of the early return in
        /// ResetException, so list views get native styling in exactly the cases where the title
        /// bar is set. The same styling then goes to the handle returned for LVM_GETHEADER, which
        /// in Win32 is the list view's column header, and that header gets its own CancelStub call
        /// with "ItemsView".
        /// </summary>
        public void MapException(ListView res)
        {
            res.BackColor = DicUtilsInstance.SearchIndexer().CalcIndexer().ConcatBatchProxy;
            res.ForeColor = DicUtilsInstance.SearchIndexer().CalcIndexer().ComputeBatchProxy;
            if (DicUtilsInstance.SearchIndexer().FindIndexer())
            {
                if (DicUtilsInstance.SearchIndexer().PatchIndexer() || !DicUtilsInstance.SearchIndexer().DisableIndexer())
                {
                    this.ChangeException(res.Handle, DicUtilsInstance.SearchIndexer().PatchIndexer());
                }
            }
            // This call runs whether or not the native styling above ran.
            StatusBaseExpression.CancelStub(res.Handle, "explorer", null);
            if (DicUtilsInstance.SearchIndexer().FindIndexer())
            {
                if (DicUtilsInstance.SearchIndexer().PatchIndexer() || !DicUtilsInstance.SearchIndexer().DisableIndexer())
                {
                    IntPtr intPtr;
                    intPtr = StatusBaseExpression.ExcludeStub(res.Handle, StatusBaseExpression.LVM_GETHEADER, IntPtr.Zero, IntPtr.Zero);
                    this.ChangeException(intPtr, DicUtilsInstance.SearchIndexer().PatchIndexer());
                    StatusBaseExpression.CancelStub(intPtr, "ItemsView", null);
                }
            }
        }

        /// <summary>
        /// Follows the same sequence as MapException without the header step: managed colors first,
        /// native styling only under the SearchIndexer() gate, then CancelStub with "explorer" in
        /// every case.
        /// </summary>
        public void FlushException(TreeView treeView)
        {
            treeView.BackColor = DicUtilsInstance.SearchIndexer().CalcIndexer().ConcatBatchProxy;
            treeView.ForeColor = DicUtilsInstance.SearchIndexer().CalcIndexer().ComputeBatchProxy;
            treeView.LineColor = DicUtilsInstance.SearchIndexer().CalcIndexer().ComputeBatchProxy;
            if (DicUtilsInstance.SearchIndexer().FindIndexer())
            {
                if (DicUtilsInstance.SearchIndexer().PatchIndexer() || !DicUtilsInstance.SearchIndexer().DisableIndexer())
                {
                    this.ChangeException(treeView.Handle, DicUtilsInstance.SearchIndexer().PatchIndexer());
                }
            }
            StatusBaseExpression.CancelStub(treeView.Handle, "explorer", null);
        }

        /// <summary>
        /// The base versions leave buttons, radio buttons and check boxes unchanged.
        /// PublishException still routes them here, so a subclass can override these.
        /// </summary>
        public virtual void InitBatchProxy(Button res)
        {
        }

        public virtual void InitBatchProxy(RadioButton instance)
        {
        }

        public virtual void InitBatchProxy(CheckBox init)
        {
        }

        /// <summary>
        /// Group boxes get the foreground color and their children are themed recursively; the
        /// background color is left as it is.
        /// </summary>
        public virtual void InitBatchProxy(GroupBox config)
        {
            config.ForeColor = this.ComputeBatchProxy;
            this.PublishException(config.Controls);
        }

        /// <summary>
        /// Each tab page gets the background color and its controls are themed; the TabControl
        /// itself is not recolored.
        /// </summary>
        public void AddException(TabControl setup)
        {
            foreach (object obj in setup.TabPages)
            {
                TabPage tabPage = (TabPage)obj;
                tabPage.BackColor = this.ConcatBatchProxy;
                this.PublishException(tabPage.Controls);
            }
        }

        public void ListException(ListBox asset)
        {
            asset.BackColor = this.MoveBatchProxy();
            asset.ForeColor = this.ComputeBatchProxy;
        }

        /// <summary>
        /// Themes the controls on each page returned by OrderFacade(); the control's own colors are
        /// not set here.
        /// </summary>
        public virtual void InitBatchProxy(AccountStrategyConsumer info)
        {
            foreach (TabPage obj in info.OrderFacade())
            {
                this.PublishException(obj.Controls);
            }
        }

        /// <summary>
        /// The branches are tested in order and only the first match runs, so a type that derives
        /// from an earlier listed type never reaches its own branch. Only some branches recurse:
        /// forms, AccountStrategyConsumer pages, tab pages, group boxes, CallbackStrategy and a
        /// ToolStripContainer's content panel. Any control that matches no branch falls to the last
        /// one, which themes its children; for example, a Panel holding a Button passes the Button
        /// to InitBatchProxy.
        /// </summary>
        public void PublishException(Control.ControlCollection spec)
        {
            foreach (object obj in spec)
            {
                Control control = (Control)obj;
                if (control is ToolStrip)
                {
                    this.SetupException(control as ToolStrip);
                }
                else if (control is Form)
                {
                    this.OrderException(control as Form, true);
                }
                else if (control is ToolStripPanel)
                {
                    (control as ToolStripPanel).BackColor = this.ConcatBatchProxy;
                }
                else if (control is ToolStripContentPanel)
                {
                    (control as ToolStripContentPanel).BackColor = this.ConcatBatchProxy;
                }
                else if (control is AccountStrategyConsumer)
                {
                    this.InitBatchProxy(control as AccountStrategyConsumer);
                }
                else if (control is Button)
                {
                    this.InitBatchProxy(control as Button);
                }
                else if (control is TabControl)
                {
                    this.AddException(control as TabControl);
                }
                else if (control is GroupBox)
                {
                    this.InitBatchProxy(control as GroupBox);
                }
                else if (control is ListBox)
                {
                    this.ListException(control as ListBox);
                }
                else if (control is RadioButton)
                {
                    this.InitBatchProxy(control as RadioButton);
                }
                else if (control is CheckBox)
                {
                    this.InitBatchProxy(control as CheckBox);
                }
                else if (control is LinkLabel)
                {
                    this.EnableException(control as LinkLabel);
                }
                else if (control is UtilsBaseRole)
                {
                    this.FillException(control as UtilsBaseRole);
                }
                else if (control is CollectionAnnotationClass)
                {
                    this.TestException(control as CollectionAnnotationClass);
                }
                else if (control is CallbackStrategy)
                {
                    (control as CallbackStrategy).BackColor = this.ConcatBatchProxy;
                    this.PublishException((control as CallbackStrategy).Controls);
                }
                else if (control is ToolStripContainer)
                {
                    (control as ToolStripContainer).TopToolStripPanel.BackColor = this.ConcatBatchProxy;
                    (control as ToolStripContainer).ContentPanel.BackColor = this.ConcatBatchProxy;
                    // Only the content panel's controls are walked; apart from it, only the top
                    // tool strip panel is recolored.
                    this.PublishException((control as ToolStripContainer).ContentPanel.Controls);
                }
                else if (control is ListView)
                {
                    // List views are not recursed into; MapException styles them, including the
                    // native header step.
                    this.MapException(control as ListView);
                }
                else if (control.Controls != null)
                {
                    this.PublishException(control.Controls);
                }
            }
        }

        /// <summary>
        /// Hands the work entirely to the control's PushSetter; no palette color is passed.
        /// </summary>
        private void TestException(CollectionAnnotationClass item)
        {
            item.PushSetter();
        }

        /// <summary>
        /// Hands the work entirely to ResetExporter; no palette color is passed.
        /// </summary>
        private void FillException(UtilsBaseRole asset)
        {
            asset.ResetExporter();
        }
    }
}
