/*
 * Exposes a string-keyed dictionary of device information through IDeviceInfoDictionary's
 * non-generic members.
 */
namespace ZALRELIN.Device
{
	using System;
	using System.Collections;
	using System.Collections.Generic;

	public class DeviceInfoDictionary: Dictionary<string,object>, IDeviceInfoDictionary
	{
		public DeviceInfoDictionary()
		{
		}

		public DeviceInfoDictionary(Dictionary<string, object> dict): base(dict) { }

		/// <summary>
		/// Hides the generic enumerator, so foreach over a DeviceInfoDictionary variable yields
		/// DictionaryEntry values, not KeyValuePair.
		/// </summary>
		public new IDictionaryEnumerator GetEnumerator() 
		{
			return base.GetEnumerator();
		}

		#region IDeviceInfoDictionary Members

		ICollection IDeviceInfoDictionary.Keys
		{
			get { return this.Keys; }
		}

		ICollection IDeviceInfoDictionary.Values
		{
			get { return this.Values; }
		}

		bool IDeviceInfoDictionary.ContainsValue(Object value)
		{
			return base.ContainsValue(value);
		}

		#endregion
	}
}
