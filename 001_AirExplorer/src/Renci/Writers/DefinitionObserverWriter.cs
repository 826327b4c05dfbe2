using System;

namespace Renci.Writers
{
	/// <summary>DefinitionObserverWriter.cs</summary>
	internal class DefinitionObserverWriter : EventArgs
	{
		#region Class Member Declarations
		private string _AlgoTokenizer;
		/// <summary>
		/// Starts as the constructor's value, null in ForgotAuthentication. A null left here means
		/// no default, and nothing is cached.
		/// </summary>
		private object _FieldTokenizer;
		#endregion
		//Class Properties
		#region Class Properties
		/// <value>Property <c>Key</c> represents the List id in the prefences file that
		/// was requested due to some function.</value>
		/// <summary>This read-only property accesses the List id of the event.</summary>
		public string Key
		{
			get
			{
				return _AlgoTokenizer;
			}
		}
		/// <value>Property <c>Value</c> represents the default value for the
		/// the Key in the prefences file that was requested</value>
		/// <summary>This read/write property accesses the default value for the List id in the preferences file.</summary>
		public object Value
		{
			get
			{
				return _FieldTokenizer;
			}
			set
			{
				// Handlers run in order, so a later handler's value replaces an earlier one.
				_FieldTokenizer = value;
			}
		}
		#endregion
		//Class Constructors
		#region Class Constructors
		/// <summary>Creates an instance of an DefinitionObserverWriter (Renci.Preferences)
		/// event argument</summary>
		/// <param name="init">init is a string that represents the List id
		/// in the prefences file that was requested due to some function.</param>
		/// <param name="cont">cont is an object that represents the value
		/// in the preferences frile (if any).</param>
		public DefinitionObserverWriter(string init, object cont)
		{
			_AlgoTokenizer = init;
			// cont is the starting answer; handlers may replace it.
			_FieldTokenizer = cont;
		}
		#endregion
	}
}
