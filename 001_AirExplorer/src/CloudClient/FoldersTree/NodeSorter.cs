using System;
using System.Collections;
using System.Windows.Forms;
using CloudClient.Model;

namespace CloudClient.FoldersTree
{
    public class NodeSorter : IComparer
    {
        /// <summary>
        /// Casts without a null check, so both arguments must be TreeNode instances or this throws.
        /// </summary>
        public int Compare(object a, object c)
        {
            TreeNode a_TreeNode = a as TreeNode;
            TreeNode c_TreeNode = c as TreeNode;

            // Returning 0 for the first root node keeps it from being ordered by text against any
            // other node.
            if (a_TreeNode.Parent == null && a_TreeNode.Level == 0 && a_TreeNode.Index == 0)
                return 0; // account node
            // The second root node gets the same treatment when its tag is a RecycleBin.
            if (a_TreeNode.Parent == null && a_TreeNode.Level == 0 && a_TreeNode.Index == 1 && a_TreeNode.Tag is RecycleBin)
                return 0; // recycle bin node
            if (c_TreeNode.Parent == null && c_TreeNode.Level == 0 && (c_TreeNode.Index == 0 || (c_TreeNode.Index == 1 && c_TreeNode.Tag is RecycleBin)))
                return 0; // account or recycle bin node as second argument
         
            // Culture-sensitive compare of the node text; both arguments are checked for
            // the pinned cases.
            return String.Compare(a_TreeNode.Text, c_TreeNode.Text);
        }
    }
}
