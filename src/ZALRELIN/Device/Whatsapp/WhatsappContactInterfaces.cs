namespace ZALRELIN.Device
{
	/// <summary>
	/// A contact of the WhatsApp address book (see Base.BaseWhatsappContactItem&lt;T&gt;).
	/// </summary>
	public interface IWhatsappContactItem : IContact2
	{
	}

	/// <summary>
	/// A contact with the fields beyond its name parts (see Base.BaseWhatsappContactItem&lt;T&gt;).
	/// </summary>
	public interface IContact2 : IContact
	{
	}

	/// <summary>The groups a contact belongs to.</summary>
	public interface IContactGroupPropertyList
	{
	}

	/// <summary>The labelled dates of a contact.</summary>
	public interface IContactDatePropertyList
	{
	}
}
