using System;

namespace Renci.Schemes
{
	/// <summary>RequestTokenizer.cs</summary>
	internal class RequestTokenizer : EventArgs
	{
		#region class member declarations
		/// <summary>
		/// The key of the changed entry. It cannot be changed after construction.
		/// </summary>
		private string m_ClientTokenizer;
		/// <summary>
		/// The new value. Listeners may overwrite it through PostInvocation, and the setter stores
		/// whatever it holds afterwards.
		/// </summary>
		private object importerTokenizer;
		/// <summary>
		/// The value before the change, null when the key was absent.
		/// </summary>
		private object threadTokenizer;
		#endregion

		#region Class properties
		/// <value>Property <c>Key</c> represents the List id in the prefences file that
		/// was changed due to some function.</value>
		/// <summary>This read-only property accesses the List id of the event.</summary>
		public string Key
		{
			get
			{
				return m_ClientTokenizer;
			}
		}
		/// <summary>Retrieves the new value associated with the event.</summary>
		[System.Runtime.CompilerServices.SpecialName()]
		public object ManageInvocation()
		{
			return importerTokenizer;
		}

		/// <summary>Sets the new value associated with the event.</summary>
		[System.Runtime.CompilerServices.SpecialName()]
		public void PostInvocation(object res)
		{
			// The setter compares the new value by reference, so any boxed value set here is
			// written back, even one equal to the old value.
			importerTokenizer = res;
		}
		/// <summary>Retrieves the old value associated with the event.</summary>
		/// <returns>The old value associated with the event.</returns>
		[System.Runtime.CompilerServices.SpecialName()]
		public object SetupInvocation()
		{
			return threadTokenizer;
		}
		#endregion
		//Class Constructors
		#region Class Constructors
		/// <summary>Creates an instance of an RequestTokenizer (Renci.Preferences)
		/// event argument</summary>
		/// <param name="def">def is a string that represents the List id
		/// in the prefences file that has been changed due to some function.</param>
		/// <param name="counter">counter is an object that represents the previous value
		/// in the preferences frile</param>
		/// <param name="field">field is an object that represents the current or new
		/// value in the preferences file (after the initial data has been transfered).</param>
		public RequestTokenizer(string def, object counter, object @field)
		{
			m_ClientTokenizer = def;
			threadTokenizer = counter;
			importerTokenizer = @field;
		}
		#endregion
	}
}
