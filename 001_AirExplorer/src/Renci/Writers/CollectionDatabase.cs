/*
 * A ListView with double buffering that sends a fixed StatusBaseExpression.AssetFilter message on
 * creation, focus, enter and selection change, and that handles one notification message itself
 * when the setting from DicUtilsInstance.SearchIndexer().FindIndexer() is on. Column widths and
 * display order are saved and restored under keys made from a caller prefix and the column index,
 * through StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer. The container built
 * by SortParser is released in Dispose.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using AirExplorer.Expressions;
using AirExplorer.Properties;
using Renci.Instances;

namespace Renci.Writers
{
    internal class CollectionDatabase : ListView
    {
        private IContainer schemaDatabase;

        /// <summary>
        /// Reading base.Handle here forces the window handle to be created during construction; the
        /// container constructor does not send this message.
        /// </summary>
        public CollectionDatabase()
        {
            this.SortParser();
            base.DoubleBuffered = true;
            StatusBaseExpression.AssetFilter(base.Handle, 295, new IntPtr(65537), IntPtr.Zero);
        }

        public CollectionDatabase(IContainer first)
        {
            first.Add(this);
            this.SortParser();
            base.DoubleBuffered = true;
        }

        protected override void WndProc(ref Message reference)
        {
            // With the setting off, every message gets default handling.
            if (!DicUtilsInstance.SearchIndexer().FindIndexer())
            {
                base.WndProc(ref reference);
                return;
            }
            // Only message 78 whose header field is -12 is handled; the same LParam is then read
            // again as the larger TemplateAnnotationClass struct.
            if (reference.Msg == 78 && ((StatusBaseExpression.StrategyHelper)Marshal.PtrToStructure(reference.LParam, typeof(StatusBaseExpression.StrategyHelper))).templateHelper == -12)
            {
                StatusBaseExpression.TemplateAnnotationClass templateAnnotationClass = (StatusBaseExpression.TemplateAnnotationClass)Marshal.PtrToStructure(reference.LParam, typeof(StatusBaseExpression.TemplateAnnotationClass));
                int num = templateAnnotationClass._RequestHelper;
                // For stage 1 the result is set to 32 and base handling is skipped.
                if (num == 1)
                {
                    reference.Result = new IntPtr(32);
                    return;
                }
                if (num == 65537)
                {
                    // For stage 65537 the color from CalcIndexer().ComputeBatchProxy goes to
                    // PublishStub with the struct's m_ClientHelper, then the message still reaches
                    // base.WndProc.
                    StatusBaseExpression.PublishStub(templateAnnotationClass.m_ClientHelper, ColorTranslator.ToWin32(DicUtilsInstance.SearchIndexer().CalcIndexer().ComputeBatchProxy));
                    reference.Result = IntPtr.Zero;
                }
            }
            base.WndProc(ref reference);
        }

        protected override void InitLayout()
        {
            base.InitLayout();
            // Failures of CancelStub are ignored so layout still completes.
            try
            {
                StatusBaseExpression.CancelStub(base.Handle, "explorer", null);
            }
            catch
            {
            }
        }

        protected override void OnGotFocus(EventArgs param)
        {
            base.OnGotFocus(param);
            StatusBaseExpression.AssetFilter(base.Handle, 295, new IntPtr(65537), IntPtr.Zero);
        }

        protected override void OnSelectedIndexChanged(EventArgs spec)
        {
            base.OnSelectedIndexChanged(spec);
            StatusBaseExpression.AssetFilter(base.Handle, 295, new IntPtr(65537), IntPtr.Zero);
        }

        protected override void OnEnter(EventArgs param)
        {
            base.OnEnter(param);
            StatusBaseExpression.AssetFilter(base.Handle, 295, new IntPtr(65537), IntPtr.Zero);
        }

        /// <summary>
        /// Stores each column's width and display index under prefix + "ColumnWidth-i" and prefix +
        /// "ColumnPosition-i", then calls FillAuthentication once after all values are written.
        /// </summary>
        public void ViewParser(string item)
        {
            for (int i = 0; i < base.Columns.Count; i++)
            {
                StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.InitInvocation(item + "ColumnWidth-" + i.ToString(), base.Columns[i].Width);
                StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.InitInvocation(item + "ColumnPosition-" + i.ToString(), base.Columns[i].DisplayIndex);
            }
            StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.FillAuthentication();
        }

        protected void DeleteParser(string first)
        {
            for (int i = 0; i < base.Columns.Count; i++)
            {
                // -1 marks a missing value; only widths from 1 to 1999 are applied, so 0 or 5000
                // leave the column as is.
                int num = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.ReadAuthentication(first + "ColumnWidth-" + i.ToString(), -1);
                int num2 = num;
                if (num != -1 && num2 < 2000 && num2 > 0)
                {
                    base.Columns[i].Width = num2;
                }
            }
        }

        /// <summary>
        /// Restores widths, then display order. If any column has no saved position, it returns
        /// with the order unchanged and the widths already applied.
        /// </summary>
        public void MoveParser(string spec)
        {
            this.DeleteParser(spec);
            SortedList sortedList = new SortedList();
            for (int i = 0; i < base.Columns.Count; i++)
            {
                int num = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.ReadAuthentication(spec + "ColumnPosition-" + i.ToString(), -1);
                if (num < 0)
                {
                    return;
                }
                // Duplicate positions are moved up to the next free key, e.g. saved 0,1,1 become
                // keys 0,1,2.
                while (sortedList.Contains(num))
                {
                    num++;
                }
                sortedList.Add(num, i);
            }
            // Keys are applied in ascending order, and positions past the end are clamped to the
            // last index, e.g. with three columns a saved 5 becomes 2.
            foreach (int num in sortedList.Keys)
            {
                int num2 = num;
                int num3 = num;
                if (num >= base.Columns.Count)
                {
                    num3 = base.Columns.Count - 1;
                }
                base.Columns[(int)sortedList[num2]].DisplayIndex = num3;
            }
        }

        protected override void Dispose(bool isfirst)
        {
            if (isfirst && this.schemaDatabase != null)
            {
                this.schemaDatabase.Dispose();
            }
            base.Dispose(isfirst);
        }

        private void SortParser()
        {
            this.schemaDatabase = new Container();
        }
    }
}
