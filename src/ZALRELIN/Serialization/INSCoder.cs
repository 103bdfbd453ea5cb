namespace ZALRELIN.Serialization
{
	/// <summary>
	/// Reads and writes the fields of one archived object by key.
	/// </summary>
	public interface INSCoder
	{
		void EncodeString(string key, string value);

		/// <summary>
		/// The string stored under key in the current object, or null when the key is missing or
		/// holds no string.
		/// </summary>
		string DecodeString(string key);
	}

	/// <summary>
	/// An object stored in a keyed archive. ClassName is the archived class name ($classname) the
	/// object is decoded from; an archived object of another class is not decoded into it.
	/// </summary>
	public interface INSCoderable
	{
		string ClassName { get; }

		void EncodeWithCoder(INSCoder coder);

		void InitWithCoder(INSCoder decoder);
	}
}
