/*
 * Copies a string into COM task memory as UTF-16, holds the pointer in a SafeHandle that frees it
 * with FreeCoTaskMem, and reads it back as a managed string.
 */
using System;
using System.IO.Compression;
using System.Resources;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace NativeStringInterop
{
	internal sealed partial class NativeStringHandle : SafeHandle
	{
		private NativeStringHandle() : base(IntPtr.Zero, true)
		{
		}

		/// <summary>
		/// The pointer must come from COM task memory, because ReleaseHandle frees it with
		/// FreeCoTaskMem.
		/// </summary>
		public NativeStringHandle(IntPtr handle) : this()
		{
			this.SetHandle(handle);
		}

		public NativeStringHandle(string value) : this()
		{
			this.SetHandle(Marshal.StringToCoTaskMemUni(value));
		}

		public static implicit operator string(NativeStringHandle handle)
		{
			return handle.ToString();
		}

		public override bool IsInvalid
		{
			get
			{
				// A zero pointer counts as invalid, so ReleaseHandle is not called for it.
				return this.handle == IntPtr.Zero;
			}
		}

		protected override bool ReleaseHandle()
		{
			Marshal.FreeCoTaskMem(this.handle);
			return true;
		}

		public override string ToString()
		{
			return Marshal.PtrToStringUni(this.handle);
		}
	}
}
