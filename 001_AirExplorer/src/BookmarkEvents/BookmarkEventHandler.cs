/*
 * Declares a delegate for events that pass a sender and a Bookmark.
 */
namespace BookmarkEvents
{
    internal delegate void BookmarkEventHandler(object sender, Bookmark bookmark);
}
