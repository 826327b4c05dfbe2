/*
 * Declares a parameterless delegate that takes no arguments and returns nothing.
 */
namespace ActionCallbacks
{
    internal delegate void ActionCallback();
}
