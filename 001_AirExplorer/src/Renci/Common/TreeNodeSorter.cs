using System;
using System.Collections;
using System.Windows.Forms;
using CloudClient.Model;

namespace Renci.Common
{
    /// <summary>
    /// Comparer for TreeView.TreeViewNodeSorter, which hands it TreeNode objects; nodes order by
    /// label text except the two special top-level nodes.
    /// </summary>
    public class TreeNodeSorter : IComparer
    {

        public int Compare(object x, object y)
        {
            var tnThisx = x as TreeNode;
            var tnThisy = y as TreeNode;

            // A special node compares equal whether it comes first or second.
            if (tnThisx.Parent == null && tnThisx.Level == 0 && tnThisx.Index == 0)
            {
                return 0; //Parameters System Node
            }

            if (tnThisx.Parent == null && tnThisx.Level == 0 && tnThisx.Index == 1 && tnThisx.Tag is RecycleBin)
            {
                return 0; //Parameters Wrapper Node
            }

            if (tnThisy.Parent == null && tnThisy.Level == 0 && (tnThisy.Index == 0 || (tnThisy.Index == 1 && tnThisy.Tag is RecycleBin)))
            {
                return 0; //Parameters System or Wrapper Node as y
            }

            // string.Compare uses the current culture.
            return string.Compare(tnThisx.Text, tnThisy.Text);
        }
    }
}
