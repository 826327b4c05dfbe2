/*
 * Orders TreeNode objects for sorting, passing either their IssuerCollection tags'
 * OrderBatchCreator() values or their Text to StatusBaseExpression.FlushStub. Pairs that can't be
 * compared count as equal.
 */
using AirExplorer.Expressions;
using AirExplorer.Serialization;
using System.Collections;
using System.Windows.Forms;

namespace Renci.Consumers
{
    public class ProducerModelConsumer : IComparer
    {
        public int Compare(object x, object y)
        {
            try
            {
                TreeNode tn1 = x as TreeNode;
                TreeNode tn2 = y as TreeNode;

                // A null or non-TreeNode argument makes the pair count as equal.
                if (tn1 != null && tn2 != null)
                {
                    IssuerCollection ic1 = tn1.Tag as IssuerCollection;
                    IssuerCollection ic2 = tn2.Tag as IssuerCollection;

                    // Tag values decide only when both tags are IssuerCollection and both results
                    // have length 3; a length-3 and a length-2 result fall back to Text.
                    if (ic1 != null && ic2 != null && ic1.OrderBatchCreator().Length == 3 && ic2.OrderBatchCreator().Length == 3)
                    {
                        return StatusBaseExpression.FlushStub(ic1.OrderBatchCreator(), ic2.OrderBatchCreator());
                    }

                    return StatusBaseExpression.FlushStub(tn1.Text, tn2.Text);
                }

                return 0;
            }
            catch
            {
                // Any exception counts the pair as equal instead of aborting the sort.
                return 0;
            }

        }
    }
}
