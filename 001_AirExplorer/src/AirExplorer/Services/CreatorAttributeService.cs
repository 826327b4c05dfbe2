using System;
using System.Security.Cryptography;

namespace AirExplorer.Services
{
    /// <summary>
    /// Wraps an ICryptoTransform made on demand by the factory, keeping one instance only while it
    /// reports CanReuseTransform.
    /// </summary>
    internal class CreatorAttributeService : ICryptoTransform
    {
        private readonly Func<ICryptoTransform> singletonRecord;
        private ICryptoTransform tokenizerRecord;

        public CreatorAttributeService(Func<ICryptoTransform> init)
        {
            singletonRecord = init;
        }

        public void Dispose()
        {
            tokenizerRecord?.Dispose();
        }

        public int TransformBlock(byte[] item, int num_attr, int size_state, byte[] spec2, int indexOf_setup3)
        {
            return VisitIterator(x => x.TransformBlock(item, num_attr, size_state, spec2, indexOf_setup3));
        }

        public byte[] TransformFinalBlock(byte[] init, int idx_visitor, int previous_proc)
        {
            return VisitIterator(x => x.TransformFinalBlock(init, idx_visitor, previous_proc));
        }

        public int InputBlockSize => VisitIterator(x => x.InputBlockSize);

        public int OutputBlockSize => VisitIterator(x => x.OutputBlockSize);

        public bool CanTransformMultipleBlocks => VisitIterator(x => x.CanTransformMultipleBlocks);

        public bool CanReuseTransform => VisitIterator(x => x.CanReuseTransform);

        private T VisitIterator<T>(Func<ICryptoTransform, T> init)
        {
            // A kept transform is used again; otherwise the factory makes a fresh one for this
            // single call.
            ICryptoTransform transform = tokenizerRecord ?? singletonRecord();
            try
            {
                return init(transform);
            }
            finally
            {
                // A transform that cannot be reused is disposed after each call, so every call
                // builds a new one; a reusable one is kept for the next call and for Dispose.
                if (!transform.CanReuseTransform)
                {
                    transform.Dispose();
                }
                else
                {
                    tokenizerRecord = transform;
                }
            }
        }
    }
}
