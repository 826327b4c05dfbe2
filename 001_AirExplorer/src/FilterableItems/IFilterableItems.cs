/*
 * Declares an IItemBase that filters by an ItemCriteria predicate, returning a FilterResult.
 */
using System;

namespace FilterableItems
{
    internal interface IFilterableItems : IItemBase
    {
        FilterResult Filter(Predicate<ItemCriteria> predicate);
    }
}
