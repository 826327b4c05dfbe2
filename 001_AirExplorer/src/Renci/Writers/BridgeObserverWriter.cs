/*
 * Callback delegate with no parameters and no return value.
 */
namespace Renci.Writers
{
    delegate void BridgeObserverWriter();
}
