using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using PList = Claunia.PropertyList;

namespace ZALRELIN.Serialization
{
	/// <summary>
	/// A property list whose root may be any value: a dictionary, an array, data, ... plist-cil
	/// reads and writes the binary and XML forms; this class turns its objects into the values
	/// NSDictionary and NSArray hold, and back.
	/// </summary>
	public class NSPropertyList
	{
		public NSPropertyList(object content)
		{
			this.ContentObject = content;
		}

		public object ContentObject { get; private set; }

		public NSDataType ContectType
		{
			get
			{
				object content = this.ContentObject;
				if (content is NSDictionary)
					return NSDataType.NSDictionary;
				if (content is byte[])
					return NSDataType.Data;
				if (content is string)
					return NSDataType.String;
				if (content is DateTime)
					return NSDataType.Date;
				if (content is ICollection)
					return NSDataType.NSArray;
				return NSDataType.Number;
			}
		}

		public NSDictionary ContentDict
		{
			get { return this.ContentObject as NSDictionary; }
		}

		public NSArray ContentArray
		{
			get { return this.ContentObject as NSArray; }
		}

		public byte[] GetBytes(NSPropertyListFormat format)
		{
			return ToBytes(this.ContentObject, format);
		}

		/// <summary>
		/// Reads a binary or XML property list, told apart by its content.
		/// </summary>
		public static NSPropertyList FromData(byte[] data, NSPropertyListFormat format = NSPropertyListFormat.Binary)
		{
			return new NSPropertyList(Parse(data));
		}

		/// <summary>
		/// Binary when the file starts with the binary property list header, else Xml.
		/// </summary>
		public static NSPropertyListFormat GetFileFormat(string path)
		{
			byte[] header = new byte[6];
			int read;
			using (var stream = File.OpenRead(path))
			{
				read = stream.Read(header, 0, header.Length);
			}
			return read == header.Length && Encoding.ASCII.GetString(header) == "bplist"
				? NSPropertyListFormat.Binary
				: NSPropertyListFormat.Xml;
		}

		internal static object Parse(byte[] data)
		{
			return FromPList(PList.PropertyListParser.Parse(data));
		}

		internal static byte[] ToBytes(object content, NSPropertyListFormat format)
		{
			bool binary = format == NSPropertyListFormat.Binary;
			PList.NSObject root = ToPList(content, binary);
			if (binary)
			{
				return PList.BinaryPropertyListWriter.WriteToArray(root);
			}
			return Encoding.UTF8.GetBytes(root.ToXmlPropertyList());
		}

		static object FromPList(PList.NSObject value)
		{
			var dict = value as PList.NSDictionary;
			if (dict != null)
			{
				// A keyed archive written as XML keeps its references as {CF$UID: n}.
				PList.NSObject uid;
				if (dict.Count == 1 && dict.TryGetValue("CF$UID", out uid) && uid is PList.NSNumber)
				{
					return new NSUID(((PList.NSNumber)uid).ToInt());
				}
				var rs = new NSDictionary();
				foreach (var entry in dict)
				{
					rs[entry.Key] = FromPList(entry.Value);
				}
				return rs;
			}
			var array = value as PList.NSArray;
			if (array != null)
			{
				var rs = new NSArray();
				foreach (var item in array)
				{
					rs.Add(FromPList(item));
				}
				return rs;
			}
			var set = value as PList.NSSet;
			if (set != null)
			{
				var rs = new NSArray();
				foreach (PList.NSObject item in set.AllObjects())
				{
					rs.Add(FromPList(item));
				}
				return rs;
			}
			var number = value as PList.NSNumber;
			if (number != null)
			{
				if (number.isBoolean())
					return number.ToBool();
				if (number.isReal())
					return number.ToDouble();
				long l = number.ToLong();
				if (l >= int.MinValue && l <= int.MaxValue)
					return (int)l;
				return l;
			}
			if (value is PList.NSString)
				return ((PList.NSString)value).Content;
			if (value is PList.NSData)
				return ((PList.NSData)value).Bytes;
			if (value is PList.NSDate)
			{
				DateTime date = ((PList.NSDate)value).Date;
				return date.Kind == DateTimeKind.Local ? date.ToUniversalTime() : DateTime.SpecifyKind(date, DateTimeKind.Utc);
			}
			if (value is PList.UID)
				return new NSUID((int)((PList.UID)value).ToUInt64());
			return null;
		}

		/// <summary>
		/// A null dictionary value is left out; a null array item is written as an empty string,
		/// so that the indexes of the items after it (a keyed archive's references) stay. XML has
		/// no reference type: a reference is written as {CF$UID: n}, as Apple's XML does.
		/// </summary>
		static PList.NSObject ToPList(object value, bool binary)
		{
			if (value == null)
				return new PList.NSString(string.Empty);
			var dict = value as NSDictionary;
			if (dict != null)
			{
				var rs = new PList.NSDictionary();
				foreach (var entry in dict)
				{
					if (entry.Value != null)
					{
						rs.Add(entry.Key, ToPList(entry.Value, binary));
					}
				}
				return rs;
			}
			if (value is string)
				return new PList.NSString((string)value);
			if (value is byte[])
				return new PList.NSData((byte[])value);
			if (value is bool)
				return new PList.NSNumber((bool)value);
			if (value is NSUID)
			{
				int uid = ((NSUID)value).Value;
				if (binary)
					return new PList.UID((ulong)uid);
				var reference = new PList.NSDictionary();
				reference.Add("CF$UID", new PList.NSNumber(uid));
				return reference;
			}
			if (value is DateTime)
			{
				DateTime date = (DateTime)value;
				return new PList.NSDate(date.Kind == DateTimeKind.Utc ? date : date.ToUniversalTime());
			}
			if (value is double || value is float || value is decimal)
				return new PList.NSNumber(Convert.ToDouble(value, CultureInfo.InvariantCulture));
			if (value is Enum || IsInteger(value))
				return new PList.NSNumber(Convert.ToInt64(value, CultureInfo.InvariantCulture));
			var items = value as IEnumerable;
			if (items != null)
			{
				var list = new System.Collections.Generic.List<PList.NSObject>();
				foreach (object item in items)
				{
					list.Add(ToPList(item, binary));
				}
				return new PList.NSArray(list.ToArray());
			}
			throw new ArgumentException("A property list cannot hold a " + value.GetType().Name);
		}

		static bool IsInteger(object value)
		{
			switch (Convert.GetTypeCode(value))
			{
				case TypeCode.SByte:
				case TypeCode.Byte:
				case TypeCode.Int16:
				case TypeCode.UInt16:
				case TypeCode.Int32:
				case TypeCode.UInt32:
				case TypeCode.Int64:
				case TypeCode.UInt64:
					return true;
			}
			return false;
		}

		/// <summary>
		/// value as type: itself when it is one already, a number as another numeric type (when
		/// it fits), an integer as an enum; anything else fails.
		/// </summary>
		internal static bool TryConvert(object value, Type type, out object result)
		{
			result = null;
			if (value == null)
				return false;
			if (type.IsInstanceOfType(value))
			{
				result = value;
				return true;
			}
			bool number = value is double || value is float || IsInteger(value);
			if (!number)
				return false;
			try
			{
				if (type.IsEnum)
				{
					result = Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture));
					return true;
				}
				switch (Type.GetTypeCode(type))
				{
					case TypeCode.SByte:
					case TypeCode.Byte:
					case TypeCode.Int16:
					case TypeCode.UInt16:
					case TypeCode.Int32:
					case TypeCode.UInt32:
					case TypeCode.Int64:
					case TypeCode.UInt64:
					case TypeCode.Single:
					case TypeCode.Double:
					case TypeCode.Decimal:
						result = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
						return true;
				}
			}
			catch (OverflowException)
			{
			}
			return false;
		}
	}
}
