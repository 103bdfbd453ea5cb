namespace ZALRELIN.Device
{
	/// <summary>
	/// An object with a title.
	/// </summary>
	public interface ITitledObject
	{
		string Title { get; }
	}

	/// <summary>
	/// A titled object that the user may rename.
	/// </summary>
	public interface IRenamableTitledObject : ITitledObject
	{
	}

	/// <summary>
	/// An object that carries its added and modified times.
	/// </summary>
	public interface ITimeObject
	{
	}

	/// <summary>
	/// An item that copies its fields from another item of its kind (a restore copies items
	/// between stores this way).
	/// </summary>
	public interface IMobileAssignable
	{
		void Assign(object source);
	}
}
