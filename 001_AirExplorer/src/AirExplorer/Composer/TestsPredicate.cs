/*
 * The constructor passes three things to base-class calls, in this order: the fixed key
 * "COLLABORATORS", the caller's info string and the given user control. The class also overrides
 * CountBatchProxy.
 */
using System.Windows.Forms;
using Renci.Instances;
using Renci.Consumers;
using AirExplorer.Expressions;

namespace AirExplorer.Composer
{
    public class TestsPredicate :VisitorUtilsInstance
    {
        #region Constructor

        public TestsPredicate(string info, UserControl cont) 
        {
            
           VerifyCallback("COLLABORATORS");
           ReflectCallback( info);
           SetCallback(cont);
        }

        #endregion

        #region Methods

        public override ServerModelConsumer CountBatchProxy()
        {
            return true;
        }
        #endregion

       
    }
}
