using System;

namespace AirExplorer.Classes
{
	/// <summary>MethodAnnotationClass.cs</summary>
	internal class MethodAnnotationClass : EventArgs
	{
		#region Class Member Declarations
		/// <summary>
		/// May be null when the file had no version read yet, for example when it does not exist.
		/// </summary>
		private string _SerializerTokenizer;
		#endregion
		//Class Properties
		#region Class Properties
		/// <value>Property <c>Version</c> represents the Preferences version that
		/// was read from the preferences file.</value>
		/// <summary>This read-only property accesses the Preferences version.</summary>
		public string Version
		{
			get
			{
				return _SerializerTokenizer;
			}
		}
		#endregion
		//Class Constructors
		#region Class Constructors
		/// <summary>Creates an instance of an MethodAnnotationClass (Renci.Preferences)
		/// event argument</summary>
		/// <param name="instance">instance is a string that represents the Preferences
		/// version.</param>
		public MethodAnnotationClass(string instance)
		{
			// Kept as the raw text from the file's root "version" attribute, with no parsing or
			// checks.
			_SerializerTokenizer = instance;
		}
		#endregion
	}
}
