/*
 * Exposes a bool-returning method and Restore, which returns a ServerModelConsumer.
 */
using Renci.Consumers;

namespace Renci.Writers
{
    interface RegistryObserverWriter
    {
        [System.Runtime.CompilerServices.SpecialName]
        bool FlushBatchCreator();

        ServerModelConsumer Restore();
    }
}
