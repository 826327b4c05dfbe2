using System;
using System.Security.Cryptography;

namespace AirExplorer.Services
{
    /// <summary>
    /// Wraps an ICryptoTransform made on demand by the factory, keeping one instance until its final
    /// block, and beyond that only while it reports CanReuseTransform.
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
            byte[] result = VisitIterator(x => x.TransformFinalBlock(init, idx_visitor, previous_proc));
            if (tokenizerRecord != null && !tokenizerRecord.CanReuseTransform)
            {
                tokenizerRecord.Dispose();
                tokenizerRecord = null;
            }
            return result;
        }

        public int InputBlockSize => VisitIterator(x => x.InputBlockSize);

        public int OutputBlockSize => VisitIterator(x => x.OutputBlockSize);

        public bool CanTransformMultipleBlocks => VisitIterator(x => x.CanTransformMultipleBlocks);

        public bool CanReuseTransform => VisitIterator(x => x.CanReuseTransform);

        private T VisitIterator<T>(Func<ICryptoTransform, T> init)
        {
            // A kept transform is used again; otherwise the factory makes a fresh one, which is
            // kept for the following calls.
            ICryptoTransform transform = tokenizerRecord ?? singletonRecord();
            try
            {
                return init(transform);
            }
            finally
            {
                // The transform is kept for the next call and for Dispose; one that cannot be
                // reused is released after its final block.
                tokenizerRecord = transform;
            }
        }
    }
}
