using System;
using System.Collections.Generic;
using System.IO;

namespace ZALRELIN.Serialization
{
	/// <summary>
	/// A property list dictionary. Values are plain .NET values (string, int, long for integers
	/// beyond int, double, bool, DateTime in UTC, byte[]), NSUID, NSDictionary or NSArray.
	/// </summary>
	public class NSDictionary : Dictionary<string, object>
	{
		/// <summary>
		/// The dictionary at the root of the file; null when the file does not exist or its root
		/// is not a dictionary. Binary or XML is told by the content; a file that is neither
		/// throws.
		/// </summary>
		public static NSDictionary FromFile(string path, NSPropertyListFormat format = NSPropertyListFormat.Binary)
		{
			if (!File.Exists(path))
			{
				return null;
			}
			return FromData(File.ReadAllBytes(path), format);
		}

		public static NSDictionary FromStream(Stream stream, NSPropertyListFormat format = NSPropertyListFormat.Binary)
		{
			using (var memory = new MemoryStream())
			{
				stream.CopyTo(memory);
				return FromData(memory.ToArray(), format);
			}
		}

		public static NSDictionary FromData(byte[] data, NSPropertyListFormat format)
		{
			return NSPropertyList.Parse(data) as NSDictionary;
		}

		public byte[] GetBytes(NSPropertyListFormat format)
		{
			return NSPropertyList.ToBytes(this, format);
		}

		public void Save(string path, NSPropertyListFormat format)
		{
			File.WriteAllBytes(path, GetBytes(format));
		}

		public void Save(Stream stream, NSPropertyListFormat format)
		{
			byte[] data = GetBytes(format);
			stream.Write(data, 0, data.Length);
		}

		/// <summary>
		/// The value under key, or null when the key is missing.
		/// </summary>
		public object TryGetValue(string key)
		{
			object value;
			return key != null && TryGetValue(key, out value) ? value : null;
		}

		/// <summary>
		/// The value under key as T; defaultValue when the key is missing or its value is of
		/// another kind. Numbers convert between the numeric types (an integer read as double, a
		/// long read as int when it fits).
		/// </summary>
		public T TryGetValue<T>(string key, T defaultValue)
		{
			object value = TryGetValue(key);
			object converted;
			if (value != null && NSPropertyList.TryConvert(value, typeof(T), out converted))
			{
				return (T)converted;
			}
			return defaultValue;
		}

		public string TryGetString(string key, string defaultValue = null)
		{
			return TryGetValue(key, defaultValue);
		}

		public NSDictionary TryGetDict(string key, NSDictionary defaultValue)
		{
			return TryGetValue(key, defaultValue);
		}

		public NSArray TryGetArray(string key, NSArray defaultValue = null)
		{
			return TryGetValue(key, defaultValue);
		}

		/// <summary>
		/// Finds the first key whose value equals value.
		/// </summary>
		public bool TryFindKey(object value, out string key)
		{
			foreach (var entry in this)
			{
				if (object.Equals(entry.Value, value))
				{
					key = entry.Key;
					return true;
				}
			}
			key = null;
			return false;
		}

		/// <summary>
		/// Puts a new dictionary under key, replacing any value there, and returns it.
		/// </summary>
		public NSDictionary AddDict(string key)
		{
			var dict = new NSDictionary();
			this[key] = dict;
			return dict;
		}

		/// <summary>
		/// Puts a new array holding items under key, replacing any value there, and returns it.
		/// </summary>
		public NSArray AddArray(string key, params object[] items)
		{
			var array = new NSArray(items);
			this[key] = array;
			return array;
		}

		/// <summary>
		/// The dictionary under key; a new one is put there when the key is missing or holds
		/// another kind of value.
		/// </summary>
		public NSDictionary CheckAddDict(string key)
		{
			return TryGetDict(key, null) ?? AddDict(key);
		}

		/// <summary>
		/// The array under key; a new one is put there when the key is missing or holds another
		/// kind of value.
		/// </summary>
		public NSArray CheckAddArray(string key)
		{
			return TryGetArray(key) ?? AddArray(key);
		}
	}
}
