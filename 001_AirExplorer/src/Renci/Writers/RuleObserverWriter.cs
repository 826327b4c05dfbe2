/*
 * Event-handler-shaped delegate that receives the sender and a CustomerSchema argument.
 */
using AirExplorer.Items;

namespace Renci.Writers
{
    public delegate void RuleObserverWriter(object sender, CustomerSchema e);
}
