/*
 * Declares an IItemBase that also yields a sequence of ItemNode values through GetItems.
 */
using System.Collections.Generic;

namespace CloudItemSources
{
    internal interface ICloudItemSource : IItemBase
    {
        IEnumerable<ItemNode> GetItems();
    }
}
