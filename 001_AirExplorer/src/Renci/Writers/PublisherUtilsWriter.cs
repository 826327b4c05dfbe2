/*
 * Two overloaded methods: one takes bytes or a long, the other takes bytes alone or with two ints.
 */
namespace Renci.Writers
{
    interface PublisherUtilsWriter
    {
        void InsertBatchVisitor(byte[] first);

        void InsertBatchVisitor(long maxdef);

        void CompareBatchVisitor(byte[] res);

        void CompareBatchVisitor(byte[] reference, int max_attr, int maxtemp);
    }
}
