/*
 * Builds a sequential struct for a native call. The constructor copies an
 * InterceptorListenerFilter into newly allocated unmanaged memory, points _BroadcasterTokenizer at
 * it and fills the other fields with fixed choices or zero pointers. Dispose reads that copy back,
 * releases the GUID buffer it refers to, destroys the copied structure and frees the block, so it
 * should run once per constructed value.
 */
using AirExplorer.Filter;
using Renci.Common;
using System;
using System.Runtime.InteropServices;

namespace AirExplorer.Roles
{
	// Define WinTrust Data Structure
	[StructLayout(LayoutKind.Sequential)]
	internal struct ServerTokenizer : IDisposable
	{
		/// <summary>
		/// Size of this structure in bytes
		/// </summary>
		public uint mockTokenizer;

		public IntPtr callbackTokenizer;

		public IntPtr taskTokenizer;

		public CloudClient.UiChoice m_StateTokenizer;

		public CloudClient.RevocationCheckFlags m_SpecificationTokenizer;

		public CloudClient.UnionChoice m_ItemTokenizer;

		/// <summary>
		/// Optional: Information about the subject's file
		/// </summary>
		public IntPtr _BroadcasterTokenizer;

		public CloudClient.StateAction _IssuerTokenizer;

		public IntPtr reponseTokenizer;

		private IntPtr _RepositoryTokenizer;

		public CloudClient.TrustProviderFlags connectionTokenizer;

		public CloudClient.UIContext poolTokenizer;

		public ServerTokenizer(InterceptorListenerFilter instance)
		{
			// Marshal.SizeOf gives the unmanaged layout size, and that is the value stored in the
			// size field.
			mockTokenizer = (uint)Marshal.SizeOf(typeof(ServerTokenizer));

			_BroadcasterTokenizer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(InterceptorListenerFilter)));
			// false because the fresh block holds nothing to clean up. The caller's value keeps
			// the same GUID pointer, so only one of the two should be disposed.
			Marshal.StructureToPtr(instance, _BroadcasterTokenizer, false);

			m_ItemTokenizer = CloudClient.UnionChoice.File;

			//Set null
			callbackTokenizer = IntPtr.Zero;

			taskTokenizer = IntPtr.Zero;

			m_StateTokenizer = CloudClient.UiChoice.NoUI;

			m_SpecificationTokenizer = CloudClient.RevocationCheckFlags.None;

			_IssuerTokenizer = CloudClient.StateAction.Ignore;

			reponseTokenizer = IntPtr.Zero;

			_RepositoryTokenizer = IntPtr.Zero;

			connectionTokenizer = CloudClient.TrustProviderFlags.Safer;

			poolTokenizer = CloudClient.UIContext.Execute;
		}
		
		public void Dispose()
		{
			RegisterStruct(true);
		}

		private void RegisterStruct(bool istask)
		{
			// The block holds an InterceptorListenerFilter only when the choice is File, which the
			// constructor always sets. The copy read back shares its GUID pointer, so its Dispose
			// frees that buffer, and DestroyStructure then frees the marshalled path string.
			if (m_ItemTokenizer == CloudClient.UnionChoice.File)
			{
				InterceptorListenerFilter trustFileInfo = (InterceptorListenerFilter)Marshal.PtrToStructure(_BroadcasterTokenizer, typeof(InterceptorListenerFilter));
				trustFileInfo.Dispose();
				Marshal.DestroyStructure(_BroadcasterTokenizer, typeof(InterceptorListenerFilter));
			}
			// The block is freed last, after its contents have been released.
			Marshal.FreeHGlobal(_BroadcasterTokenizer);
		}
	}
}
