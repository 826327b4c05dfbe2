using System;
using System.Runtime.InteropServices;
using AirExplorer.Roles;

namespace AirExplorer.Services
{
	/// <summary>
	/// Wrapper class for automatically freeing IntPtr structures
	/// </summary>
	/// <remarks>This is necessary if you are marshalling Strings that need to be treated as hglobal or cotaskmem, 
	/// because the marshaller doesn't mark native strings for automatic cleanup.
	/// http://www.pinvoke.net/
	/// </remarks>
	internal sealed class AccountTokenizer : IDisposable
	{
		/// <summary>
		/// Owned unmanaged pointer. It is freed with the method recorded below, and mixing up the
		/// methods corrupts the heap.
		/// </summary>
		private IntPtr _PublisherTokenizer;
		private CloudClient.AllocMethod m_InfoTokenizer;
		
		internal AccountTokenizer(IntPtr config, CloudClient.AllocMethod map)
		{
			m_InfoTokenizer = map;
			_PublisherTokenizer = config;
		}

		/// <summary>
		/// Free all resources.
		/// </summary>
		~AccountTokenizer()
		{
			SelectStruct(false);
		}

		/// <summary>
		/// isres is true for an explicit Dispose. The finalizer passes false, so it never calls
		/// SuppressFinalize.
		/// </summary>
		private void SelectStruct(bool isres)
		{
			if (_PublisherTokenizer != IntPtr.Zero)
			{
				if (m_InfoTokenizer == CloudClient.AllocMethod.HGlobal)
				{
					Marshal.FreeHGlobal(_PublisherTokenizer);
				}

				else if (m_InfoTokenizer == CloudClient.AllocMethod.CoTaskMem)
				{
					Marshal.FreeCoTaskMem(_PublisherTokenizer);
				}

				// Zeroing the pointer makes repeated Dispose calls, or Dispose followed by
				// finalization, harmless.
				_PublisherTokenizer = IntPtr.Zero;
			}

			if (isres)
			{
				GC.SuppressFinalize(this);
			}
		}
		
		/// <summary>
		/// Free the instance variable.
		/// </summary>
		public void Dispose()
		{
			SelectStruct(true);
		}
	
		/// <summary>
		/// Lets the wrapper be passed straight where an IntPtr is expected. After Dispose this
		/// yields zero.
		/// </summary>
		public static implicit operator IntPtr(AccountTokenizer instance)
		{
			return instance._PublisherTokenizer;
		}
	}
}
