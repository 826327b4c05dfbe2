/*
 * Holds two tree-node predicates and an inner object for a filter. The accessors only store and
 * return them; they do not apply or combine them.
 */
namespace App.Filters
{

    internal class NodeFilter : kTdvcrZM8Euw4kbwU6W.FilterBase
    {
        /// <summary>
        /// Null until SetIncludePredicate is called. The getter returns whatever was stored, null
        /// included.
        /// </summary>
        private System.Predicate<eUeBVYZAEYpVkcovtZG.TreeNode> includePredicate;
        private System.Predicate<eUeBVYZAEYpVkcovtZG.TreeNode> excludePredicate;
        /// <summary>
        /// Replaced as a whole by SetInnerFilter, with no copy or null check.
        /// </summary>
        private pVAwFUO2cyr1NqA7eD3.ErrorBase innerFilter;

        public System.Predicate<eUeBVYZAEYpVkcovtZG.TreeNode> GetIncludePredicate()
        {
            return includePredicate;
        }

        public void SetIncludePredicate(System.Predicate<eUeBVYZAEYpVkcovtZG.TreeNode> value)
        {
            includePredicate = value;
        }

        public System.Predicate<eUeBVYZAEYpVkcovtZG.TreeNode> GetExcludePredicate()
        {
            return excludePredicate;
        }

        public void SetExcludePredicate(System.Predicate<eUeBVYZAEYpVkcovtZG.TreeNode> value)
        {
            excludePredicate = value;
        }

        public pVAwFUO2cyr1NqA7eD3.ErrorBase GetInnerFilter()
        {
            return innerFilter;
        }

        public void SetInnerFilter(pVAwFUO2cyr1NqA7eD3.ErrorBase value)
        {
            innerFilter = value;
        }
    }
}
