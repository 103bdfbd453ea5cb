using System.Collections;

namespace ZALRELIN.Serialization
{
	/// <summary>
	/// A property list array; its items are values as NSDictionary holds them.
	/// </summary>
	public class NSArray : ArrayList
	{
		public NSArray()
		{
		}

		public NSArray(ICollection items)
			: base(items)
		{
		}

		/// <summary>
		/// Appends a new dictionary and returns it.
		/// </summary>
		public NSDictionary AddDict()
		{
			var dict = new NSDictionary();
			Add(dict);
			return dict;
		}

		/// <summary>
		/// Appends a reference to the object at index uid of a keyed archive's $objects.
		/// </summary>
		public void AddUID(int uid)
		{
			Add(new NSUID(uid));
		}
	}
}
