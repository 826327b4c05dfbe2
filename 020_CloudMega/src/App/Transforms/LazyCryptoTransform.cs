using System;
using System.Security.Cryptography;

namespace App.Transforms
{
  /// <summary>
  /// Creates the wrapped transform on first use; transforms that cannot be reused are disposed
  /// after their final block and made again next time.
  /// </summary>
  internal class LazyCryptoTransform : ICryptoTransform, IDisposable
  {
    private readonly Func<ICryptoTransform> factory;
    private ICryptoTransform cachedTransform;

    public LazyCryptoTransform(Func<ICryptoTransform> factory)
    {
      this.factory = factory;
    }

    public void Dispose()
    {
      cachedTransform?.Dispose();
    }

    public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
    {
      return this.Execute(transform => transform.TransformBlock(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset));
    }

    public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
    {
      byte[] result = this.Execute(transform => transform.TransformFinalBlock(inputBuffer, inputOffset, inputCount));
      if (cachedTransform != null && !cachedTransform.CanReuseTransform)
      {
        cachedTransform.Dispose();
        cachedTransform = null;
      }
      return result;
    }

    public int InputBlockSize => this.Execute(transform => transform.InputBlockSize);

    public int OutputBlockSize => this.Execute(transform => transform.OutputBlockSize);

    public bool CanTransformMultipleBlocks => this.Execute(transform => transform.CanTransformMultipleBlocks);

    public bool CanReuseTransform => this.Execute(transform => transform.CanReuseTransform);

    private T Execute<T>(Func<ICryptoTransform, T> action)
    {
      // The transform is cached until Dispose; one that cannot be reused is released after its
      // final block, so its chaining state lasts through the blocks before it.
      ICryptoTransform transform = cachedTransform ?? factory();
      try
      {
        return action(transform);
      }
      finally
      {
        cachedTransform = transform;
      }
    }
  }
}
