/*
 * A delegate type for callbacks that take a single int argument named sparame.
 */
namespace ProgressCallbacks
{
    internal delegate void ProgressChangedHandler(int sparame);
}
