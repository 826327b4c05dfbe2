/*
 * Declares a delegate for callbacks that receive an ItemContainer and an integer index.
 */
namespace IndexedItemCallbacks
{
    internal delegate void IndexedItemHandler(ItemContainer param, int index);
}
