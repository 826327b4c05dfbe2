/*
 * A delegate type for callbacks that take a single bool state value.
 */
namespace StateCallbacks
{
    internal delegate void StateChangedHandler(bool state);
}
