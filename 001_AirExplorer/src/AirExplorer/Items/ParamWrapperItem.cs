/*
 * Abstract AccountTokenList subclass whose concrete subclasses must implement Empty, which returns
 * a ServerModelConsumer.
 */
using AirExplorer.Items;
using AirExplorer.Lists;
using Renci.Consumers;

namespace AirExplorer.Items
{
    internal abstract class ParamWrapperItem : AccountTokenList
    {
        protected ParamWrapperItem()
        {
        }

        public abstract ServerModelConsumer Empty();
    }
}
