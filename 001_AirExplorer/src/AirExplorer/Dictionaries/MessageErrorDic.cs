/*
 * Extension helpers that tune WinForms list views and controls through native window messages and
 * reflection. Column sort arrows are set by reading and rewriting each header column's format,
 * icon spacing and another list-view setting are each sent as a single message, and double
 * buffering is switched through the control's non-public property. Each message call reads the
 * control's Handle, so the native window is created first if it does not exist yet.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using AirExplorer.Expressions;
using AirExplorer.Listeners;

namespace AirExplorer.Dictionaries
{
    static class MessageErrorDic
    {
        public static void SetupStub(this ListView param, short attr, short dic_count)
        {
            const uint LVM_SETICONSPACING = 0x1000 + 53;
            // RevertIndexer combines the two shorts into one value, which is passed as the
            // message's lParam; wParam is unused.
            StatusBaseExpression.ExcludeStub(param.Handle, LVM_SETICONSPACING, IntPtr.Zero, (IntPtr)FacadeIdentifier.RevertIndexer(attr, dic_count));
        }

        public static void DoubleBuffered(this Control control, bool enable)
        {
            // DoubleBuffered is protected on Control, so only a non-public instance lookup finds
            // it, and the inherited search lets this work on derived control types.
            PropertyInfo doubleBufferPropertyInfo = control.GetType().GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic);
            doubleBufferPropertyInfo.SetValue(control, enable, null);
        }

        public static void EnableStub(this ListView ident, int tokenY, SortOrder role)
        {
            // The handle returned here is the target of every column read and write below, rather
            // than the list view itself.
            IntPtr lvHeader = StatusBaseExpression.ExcludeStub(ident.Handle, 4127U, IntPtr.Zero, IntPtr.Zero);            
            for (int i = 0; i <= ident.Columns.Count - 1; i++)
            {
                IntPtr iptrItem = new IntPtr(i);
                // Only the format field is requested, and the read fills in its current flags, so
                // alignment and other format bits survive the rewrite below.
                var lvcol = new StatusBaseExpression.TaskBaseExpression { _ExceptionHelper = StatusBaseExpression.TaskBaseExpression.Mask.Format };
                IntPtr iListViewHeader = StatusBaseExpression.CollectStub(lvHeader, 0x1200U + 11U, iptrItem, ref lvcol);
                bool hr = iListViewHeader == IntPtr.Zero;
                // For example, with tokenY 2 and Descending, column 2 gets SortDown and loses
                // SortUp, and every other column loses both; None clears all columns.
                if ((role != SortOrder.None) && (tokenY == i))
                {
                    switch (role)
                    {
                        case SortOrder.Ascending:
                            lvcol._InvocationHelper &= (~StatusBaseExpression.TaskBaseExpression.Format.SortDown); 
                            lvcol._InvocationHelper |= StatusBaseExpression.TaskBaseExpression.Format.SortUp; 
                            break;
                        case SortOrder.Descending:
                            lvcol._InvocationHelper &= (~StatusBaseExpression.TaskBaseExpression.Format.SortUp); 
                            lvcol._InvocationHelper |= StatusBaseExpression.TaskBaseExpression.Format.SortDown; break;
                    }
                }
                else
                {
                    lvcol._InvocationHelper &= (~StatusBaseExpression.TaskBaseExpression.Format.SortUp);
                    lvcol._InvocationHelper &= (~StatusBaseExpression.TaskBaseExpression.Format.SortDown);
                }
                hr = StatusBaseExpression.CollectStub(lvHeader, 4620U, iptrItem, ref lvcol) == IntPtr.Zero;
            }
        }

        public static void OrderStub(this ListView first) { ConnectStub(first, -1, 2, 2); }


        public static void ConnectStub(this ListView list, int ordmin, int statelow, int column_res2)
        {
            StatusBaseExpression.ServiceHelper structure = default(StatusBaseExpression.ServiceHelper);
            structure._MappingHelper = statelow;
            structure.m_RulesHelper = column_res2;
            // The HandleRef keeps the list from being collected while the native call runs.
            StatusBaseExpression.CheckStub(new System.Runtime.InteropServices.HandleRef(list, list.Handle), 4139, ordmin, ref structure);
        }
    }
}
