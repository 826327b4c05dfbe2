using System;
using System.Runtime.InteropServices;
using AirExplorer.Roles;

namespace AirExplorer.Filter
{
	// Define WinTrust File Info Structure
	[StructLayout(LayoutKind.Sequential)]
	internal struct InterceptorListenerFilter : IDisposable
	{
		/// <summary>
		/// Size of this structure in bytes
		/// </summary>
		public uint _ProducerTokenizer;
		/// <summary>
		/// Path of the file to verify
		/// </summary>
		[MarshalAs(UnmanagedType.LPTStr)]
		public String m_StatusTokenizer;
		/// <summary>
		/// Optional file handle. Zero makes WinTrust open the file by path.
		/// </summary>
		public IntPtr m_AdapterTokenizer;
		/// <summary>
		/// Optional: Pointer to the subject GUID
		/// </summary>
		public IntPtr m_ResolverTokenizer;
		/// <summary>
		/// Passing Guid.Empty leaves the subject GUID pointer null.
		/// </summary>
		public InterceptorListenerFilter(String first, Guid token)
		{
			// WinTrust uses this size field to check which version of the structure it was given.
			_ProducerTokenizer = (uint)Marshal.SizeOf(typeof(InterceptorListenerFilter));
			m_StatusTokenizer = first;

			if (token != Guid.Empty)
			{
				// 16 bytes is the size of a Guid. This block belongs to the struct and is freed in
				// Dispose.
				m_ResolverTokenizer = Marshal.AllocHGlobal(16);
				Marshal.StructureToPtr(token, m_ResolverTokenizer, true);
			}
			else
			{
				m_ResolverTokenizer = IntPtr.Zero;
			}

			m_AdapterTokenizer = IntPtr.Zero;
		}
		
		/// <summary>
		/// This is a struct, so copies share the same unmanaged pointer. Dispose only one copy, or
		/// the block is freed twice.
		/// </summary>
		public void Dispose()
		{
			NewStruct(true);
		}

		private void NewStruct(bool isfirst)
		{
			if (m_ResolverTokenizer != IntPtr.Zero)
			{
				Marshal.DestroyStructure(m_ResolverTokenizer, typeof(Guid));
				// The pointer is not reset to zero afterwards, so a second Dispose on the same
				// copy frees it again.
				Marshal.FreeHGlobal(m_ResolverTokenizer);
			}
		}
	}
}
