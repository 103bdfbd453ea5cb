using System;

namespace ZALRELIN.Serialization
{
	/// <summary>
	/// A keyed archive: a property list whose $objects array holds the archived objects and whose
	/// $top dictionary names the root ones. Values refer to objects by NSUID (their index in
	/// $objects; 0 is "$null"). An object is a dictionary whose $class refers to a class record
	/// with $classname and $classes; its other keys are its fields.
	/// </summary>
	public class NSKeyedArchiver : INSCoder
	{
		private readonly NSArray objects;
		// The object whose fields are read or written: $top, or the object being decoded.
		private NSDictionary current;

		NSKeyedArchiver(NSDictionary archive)
		{
			this.objects = archive.TryGetArray("$objects");
			this.current = archive.TryGetDict("$top", null);
		}

		/// <summary>
		/// The archive in the file; null when the file does not exist or holds no dictionary.
		/// </summary>
		public static NSKeyedArchiver FromFile(string path)
		{
			NSDictionary archive = NSDictionary.FromFile(path);
			return archive == null ? null : new NSKeyedArchiver(archive);
		}

		public static NSKeyedArchiver FromData(byte[] data)
		{
			NSDictionary archive = NSDictionary.FromData(data, NSPropertyListFormat.Binary);
			return archive == null ? null : new NSKeyedArchiver(archive);
		}

		/// <summary>
		/// The object stored under key in the current object, decoded as T: an INSCoderable whose
		/// ClassName is the archived class name, an NSDictionary (NS.keys / NS.objects), an
		/// NSArray (NS.objects), a string, data, a date or a number. default(T) when the key is
		/// missing, the object is "$null", or it cannot be decoded as T.
		/// </summary>
		public T DecodeObject<T>(string key)
		{
			object value;
			object rs;
			if (this.current != null && this.current.TryGetValue(key, out value)
				&& NSPropertyList.TryConvert(Decode(value, typeof(T)), typeof(T), out rs))
			{
				return (T)rs;
			}
			return default(T);
		}

		public string DecodeString(string key)
		{
			return DecodeObject<string>(key);
		}

		/// <summary>
		/// Appends value to $objects and stores its reference under key in the current object.
		/// </summary>
		public void EncodeString(string key, string value)
		{
			if (this.current == null || this.objects == null)
			{
				return;
			}
			if (value == null)
			{
				this.current[key] = new NSUID(0);
			}
			else
			{
				this.current[key] = new NSUID(this.objects.Add(value));
			}
		}

		object Resolve(object value)
		{
			var uid = value as NSUID;
			if (uid == null)
			{
				return value;
			}
			if (this.objects == null || uid.Value <= 0 || uid.Value >= this.objects.Count)
			{
				return null;
			}
			return this.objects[uid.Value];
		}

		object Decode(object value, Type type)
		{
			object obj = Resolve(value);
			var dict = obj as NSDictionary;
			if (dict == null || !dict.ContainsKey("$class"))
			{
				return obj;
			}
			var classRecord = Resolve(dict["$class"]) as NSDictionary;
			string className = classRecord != null ? classRecord.TryGetString("$classname") : null;

			if (typeof(INSCoderable).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface)
			{
				var coderable = (INSCoderable)Activator.CreateInstance(type, true);
				if (coderable.ClassName != className)
				{
					return null;
				}
				NSDictionary parent = this.current;
				this.current = dict;
				try
				{
					coderable.InitWithCoder(this);
				}
				finally
				{
					this.current = parent;
				}
				return coderable;
			}

			NSArray keys = dict.TryGetArray("NS.keys");
			NSArray values = dict.TryGetArray("NS.objects");
			if (keys != null && values != null)
			{
				var rs = new NSDictionary();
				for (int i = 0; i < keys.Count && i < values.Count; i++)
				{
					var itemKey = Decode(keys[i], typeof(string)) as string;
					if (itemKey != null)
					{
						rs[itemKey] = Decode(values[i], typeof(object));
					}
				}
				return rs;
			}
			if (values != null)
			{
				var rs = new NSArray();
				foreach (object item in values)
				{
					rs.Add(Decode(item, typeof(object)));
				}
				return rs;
			}
			if (dict.ContainsKey("NS.string"))
			{
				return Decode(dict["NS.string"], typeof(string));
			}
			if (dict.ContainsKey("NS.data"))
			{
				return Decode(dict["NS.data"], typeof(byte[]));
			}
			object seconds;
			if (dict.ContainsKey("NS.time") && NSPropertyList.TryConvert(dict["NS.time"], typeof(double), out seconds))
			{
				return new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds((double)seconds);
			}
			return null;
		}
	}

	public static class NSCoderHelper
	{
		/// <summary>
		/// The object stored under key, decoded into a new T; default(T) when there is no archive,
		/// no such key, or the archived class is not T's ClassName.
		/// </summary>
		public static T DecodeObject<T>(NSKeyedArchiver archiver, string key) where T : INSCoderable, new()
		{
			return archiver == null ? default(T) : archiver.DecodeObject<T>(key);
		}
	}
}
