/*
 * Declares a contract for a settable Criteria predicate, a settable ActivePredicate predicate and
 * a settable current ItemNode.
 */
using System;

namespace PredicateHolders
{
    internal interface IPredicateHolder
    {
        Predicate<ItemCriteria> Criteria { get; set; }

        Predicate<ItemCriteria> ActivePredicate { get; set; }

        ItemNode CurrentNode { get; set; }
    }
}
