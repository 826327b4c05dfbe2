/*
 * Event data holding a key, the value before a change and a current value that handlers can
 * replace through SetValue; GetOriginalValue always returns what the constructor received.
 */
using System;
using System.Runtime.CompilerServices;

namespace Events
{
	internal class KeyValueEventArgs : EventArgs
	{
		private string _key;

		private object _value;

		private object _originalValue;

		public string Key
		{
			get
			{
				return _key;
			}
		}

		[SpecialName]
		public object GetValue()
		{
			return _value;
		}

		[SpecialName]
		public void SetValue(object value)
		{
			_value = value;
		}

		[SpecialName]
		public object GetOriginalValue()
		{
			return _originalValue;
		}

		public KeyValueEventArgs(string key, object originalValue, object value)
		{
			_key = key;
			_originalValue = originalValue;
			_value = value;
		}
	}
}
