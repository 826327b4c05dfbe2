using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using AirExplorer.Expressions;

namespace AirExplorer.Listeners
{
    internal class ExceptionInterpreterListener : ListView
    {
        private const int CDDS_PREPAINT = 0x00000001;
        private const int CDDS_ITEMPREPAINT = 0x00010001;
        private const int CDRF_NOTIFYITEMDRAW = 0x00000020;

        protected override void WndProc(ref Message emitter)
        {
            // When this check is false, every message goes straight to default handling and the
            // list keeps its default drawing.
            if (!Renci.Instances.DicUtilsInstance.SearchIndexer().FindIndexer())
            {
               
                base.WndProc(ref emitter);
                return;
            }

            // catch WM_NOTIFY
            if (emitter.Msg == 0x004E)
            {
                // Only the shared header is read first, so the code can be checked before the
                // larger custom-draw structure is read from the same pointer.
                var nmhdr = (StatusBaseExpression.StrategyHelper)Marshal
                                .PtrToStructure(emitter.LParam, typeof(StatusBaseExpression.StrategyHelper));
                
                // we only want NM_CUSTOMDRAW messages
                if (nmhdr.templateHelper == -12)
                {
                    // marshal our NMLVCUSTOMDRAW structure and determine what
                    // sort of drawing this is
                    var nmcd = (StatusBaseExpression.TemplateAnnotationClass)Marshal
                                .PtrToStructure(emitter.LParam, typeof(StatusBaseExpression.TemplateAnnotationClass));

                    switch (nmcd._RequestHelper)
                    {
                        // NM_CUSTOMDRAW message issued before an item is drawn
                        case CDDS_ITEMPREPAINT:

                            // The colour is passed in Win32 COLORREF form, as
                            // ColorTranslator.ToWin32 produces.
                            StatusBaseExpression.PublishStub(nmcd.m_ClientHelper, ColorTranslator
                                        .ToWin32(Renci.Instances.DicUtilsInstance.SearchIndexer().CalcIndexer().ComputeBatchProxy));
                            // 0 is CDRF_DODEFAULT, so the control still draws the item itself.
                            emitter.Result = (IntPtr)0;
                            break;

                        // NM_CUSTOMDRAW message issued before the control draws;
                        // ask for per-item notifications
                        case CDDS_PREPAINT:
                            emitter.Result = (IntPtr)CDRF_NOTIFYITEMDRAW;

                           
                            // Returning here skips base handling, so the CDRF_NOTIFYITEMDRAW
                            // result is kept and per-item notifications follow.
                            return;
                    }
                }
            }
            base.WndProc(ref emitter);
        }
       
    }
}
