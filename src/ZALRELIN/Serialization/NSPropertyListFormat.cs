namespace ZALRELIN.Serialization
{
	/// <summary>
	/// The form a property list is written in. Xml, Xml1_0 and XmlFormat_v1_0 name the same
	/// XML form.
	/// </summary>
	public enum NSPropertyListFormat
	{
		Xml = 100,
		Xml1_0 = Xml,
		XmlFormat_v1_0 = Xml,
		Binary = 200,
	}

	/// <summary>
	/// The kind of value at the root of an NSPropertyList.
	/// </summary>
	public enum NSDataType
	{
		NSDictionary,
		NSArray,
		Data,
		String,
		Number,
		Date,
	}
}
