/*
 * Stores a block size and wraps a supplied key/iv delegate, so each key first goes through
 * FilterAttributeService.ResetParam before the delegate runs.
 */
using System;
using AirExplorer.Annotations;
using AirExplorer.Services;

namespace AirExplorer.Lists
{
    public class ResolverTokenList
    {
        public int BlockSize { get; private set; }

        public Func<byte[], byte[], PrinterValueAnnotation> Default { get; private set; }

        public ResolverTokenList(int blockSize, Func<byte[], byte[], PrinterValueAnnotation> @default)
        {
            this.BlockSize = blockSize;
            // The wrapper reads BlockSize when it is called: BlockSize 128 passes 16 to
            // ResetParam, and iv passes through unchanged.
            this.Default =
                new Func<byte[], byte[], PrinterValueAnnotation>(
                    (key, iv) => @default(FilterAttributeService.ResetParam(key, this.BlockSize / 8), iv));
        }
    }
}
