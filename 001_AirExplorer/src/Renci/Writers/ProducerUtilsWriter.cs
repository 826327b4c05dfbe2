/*
 * Extends ValToken with one method that returns a StatusToken.
 */
using AirExplorer.Expressions;
using Renci.Common;

namespace Renci.Writers
{
    interface ProducerUtilsWriter : ValToken
    {
        StatusToken DeleteBatchCreator();
    }
}
