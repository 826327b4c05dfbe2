using AirExplorer.Annotations;
using AirExplorer.Expressions;
using AirExplorer.Lists;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Renci.Common
{
    /// <summary>
    /// Orders file list rows; m_FacadeParams picks the key (0 name, 1 size, 2 WriteMock value, 3
    /// DestroyReader result of the name) and tagParams false reverses the order.
    /// </summary>
    class WorkerParams : IComparer<KeyValuePair<PrototypeCode, ListViewItem>>
    {
        public int m_FacadeParams;
        public bool tagParams = true;

        public int Compare(KeyValuePair<PrototypeCode, ListViewItem> xpar, KeyValuePair<PrototypeCode, ListViewItem> ypar)
        {
            int cmp;

            try
            {
                // An AccountTokenList key always sorts before a MapperCode key, checked before the
                // swap so the direction never changes it.
                if (xpar.Key is AccountTokenList && ypar.Key is MapperCode) return -1;
                if (ypar.Key is AccountTokenList && xpar.Key is MapperCode) return 1;

                if (!tagParams)
                {
                    var temp = xpar;
                    xpar = ypar;
                    ypar = temp;
                }

                PrototypeCode xItem = xpar.Key;
                PrototypeCode yItem = ypar.Key;

                int result = 1;
                switch (m_FacadeParams)
                {
                    case 0:
                        // An empty or null ConnectMap result falls back to Name.
                        string xValue = !string.IsNullOrEmpty(xItem.ConnectMap()) ? xItem.ConnectMap() : xItem.Name;
                        string yValue = !string.IsNullOrEmpty(yItem.ConnectMap()) ? yItem.ConnectMap() : yItem.Name;
                        result = StatusBaseExpression.FlushStub(xValue, yValue);
                        break;
                    case 1:
                        result = xItem.Size.CompareTo(yItem.Size);
                        break;
                    case 2:
                        result = xItem.WriteMock().CompareTo(yItem.WriteMock());
                        break;
                    case 3:
                        string xValueC = HelperAdvisor.VisitReader().DestroyReader(xItem.Name);
                        string yValueC = HelperAdvisor.VisitReader().DestroyReader(yItem.Name);
                        result = xValueC.CompareTo(yValueC);
                        break;
                }

                // Any exception during comparison makes the pair compare equal rather than
                // aborting the sort.
                cmp = result;
            }
            catch
            {
                cmp = 0;
            }

            return cmp;
        }
    }
}
