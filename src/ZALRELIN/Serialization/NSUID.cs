namespace ZALRELIN.Serialization
{
	/// <summary>
	/// A keyed archive's reference: the index of an object in the archive's $objects array.
	/// </summary>
	public class NSUID
	{
		public NSUID(int value)
		{
			this.Value = value;
		}

		public int Value { get; set; }
	}
}
