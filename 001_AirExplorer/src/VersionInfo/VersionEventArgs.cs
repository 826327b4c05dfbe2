/*
 * Event data carrying a version string, fixed when the arguments are constructed.
 */
using System;

namespace VersionInfo
{
	class VersionEventArgs : EventArgs
	{
		private string version;

		public string Version
		{
			get
			{
				return this.version;
			}
		}

		public VersionEventArgs(string version)
		{
			this.version = version;
		}
	}
}
