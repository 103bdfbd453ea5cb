using System;
using System.Collections;
using System.Reflection;
using System.Xml.Serialization;

namespace ZALRELIN.Serialization
{
	/// <summary>
	/// Maps an object's public fields onto a property list dictionary and back. A field's key is
	/// its name, or the name of its [XmlElement]. Nested classes become dictionaries and arrays
	/// become arrays.
	/// </summary>
	public class PListSerializer
	{
		public object Deserialize(NSDictionary dict, Type type)
		{
			object content = Activator.CreateInstance(type, true);
			Deserialize(dict, content, type);
			return content;
		}

		/// <summary>
		/// Fills content's fields from dict. A field whose key is missing, or whose value is of
		/// another kind than the field, keeps its value.
		/// </summary>
		public void Deserialize(NSDictionary dict, object content, Type type)
		{
			foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				object value;
				if (dict.TryGetValue(KeyOf(field), out value) && TryConvert(value, field.FieldType, out value))
				{
					field.SetValue(content, value);
				}
			}
		}

		/// <summary>
		/// Writes content's fields into output; a null field is left out.
		/// </summary>
		public void Serialize(NSDictionary output, Type type, object content)
		{
			foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				object value = field.GetValue(content);
				if (value != null)
				{
					output[KeyOf(field)] = ToValue(value);
				}
			}
		}

		static string KeyOf(FieldInfo field)
		{
			var element = (XmlElementAttribute)Attribute.GetCustomAttribute(field, typeof(XmlElementAttribute));
			return element != null && !string.IsNullOrEmpty(element.ElementName) ? element.ElementName : field.Name;
		}

		bool TryConvert(object value, Type type, out object result)
		{
			var dict = value as NSDictionary;
			if (dict != null && IsRecord(type))
			{
				result = Deserialize(dict, type);
				return true;
			}
			var array = value as NSArray;
			if (array != null && type.IsArray && type != typeof(byte[]))
			{
				Type itemType = type.GetElementType();
				Array items = Array.CreateInstance(itemType, array.Count);
				for (int i = 0; i < array.Count; i++)
				{
					object item;
					if (TryConvert(array[i], itemType, out item))
					{
						items.SetValue(item, i);
					}
				}
				result = items;
				return true;
			}
			return NSPropertyList.TryConvert(value, type, out result);
		}

		object ToValue(object value)
		{
			if (IsRecord(value.GetType()))
			{
				var dict = new NSDictionary();
				Serialize(dict, value.GetType(), value);
				return dict;
			}
			if (value is Enum)
			{
				return Convert.ToInt64(value);
			}
			var array = value as Array;
			if (array != null && !(value is byte[]))
			{
				var rs = new NSArray();
				foreach (object item in array)
				{
					rs.Add(item == null ? null : ToValue(item));
				}
				return rs;
			}
			return value;
		}

		/// <summary>
		/// A class of the caller's own, written as a dictionary of its fields.
		/// </summary>
		static bool IsRecord(Type type)
		{
			return type.IsClass && type != typeof(string) && !type.IsArray
				&& !typeof(IEnumerable).IsAssignableFrom(type) && type != typeof(NSUID);
		}
	}
}
