namespace ZALRELIN.Device
{
	/// <summary>
	/// One blocked number or email (see Base.BaseBlockedCallItem&lt;T&gt;). The blocked list
	/// store finds, adds and deletes entries by Number.
	/// </summary>
	public interface IBlockedCallItem : IDataItem
	{
		int Id { get; set; }
		string Number { get; set; }
		string UnCanonNumber { get; set; }
	}
}
