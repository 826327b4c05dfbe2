/*
 * Declares an int-keyed lookup returning ValObserverSchema and a read-only int property.
 */
using Renci.Schemes;

namespace Renci.Writers
{
    interface ConnectionUtilsWriter
    {
        ValObserverSchema PopBatchMapping(int rowasset);

        int CustomizeBatchMapping { get; }
    }
}
