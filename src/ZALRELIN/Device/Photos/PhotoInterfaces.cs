namespace ZALRELIN.Device
{
	/// <summary>
	/// A photo or video of the photo library (see Base.Photos.IOSPhoto).
	/// </summary>
	public interface IPhoto : IBaseMedia, IDataItem, IMobileItemSync
	{
	}

	/// <summary>
	/// A smart or user album listed among the favourite albums (see Base.Photos.IOSFavoriteFolder).
	/// </summary>
	public interface IFavoriteFolder
	{
		FavoriteSubClass SubClass { get; }
	}

	/// <summary>
	/// What a favourite album gathers. The negative values and the positive ones from Panoramas on
	/// are the photo library's asset subtypes (PhotoDB5.Kindsubtype), which are cast to this enum
	/// unchanged.
	/// </summary>
	public enum FavoriteSubClass
	{
		Generic = 0,
		Face = 15,
		Event = 1551,
		Panoramas = 1,
		LivePhotos = 2,
		Screenshots = 10,
		SloMo = 101,
		TimeLapse = 102,
		Videos = -1,
		Selfies = -5,
		Bursts = -7,
		AllImport = -8,
		Favorites = -10,
		Places = -11,
		People = -12,
		DepthEffect = -14,
		Animated = -15,
		Memories = -16,
	}

	/// <summary>
	/// How a photo is turned.
	/// </summary>
	public enum PhotoOrientation
	{
		Unknown = 0,
	}
}

namespace ZALRELIN.Device.Base.Photos
{
	/// <summary>
	/// What PhotoDB5 found about an asset; several may be set at once.
	/// </summary>
	[System.Flags]
	public enum IOSPhotoStates
	{
		Modified = 1,
		LivePhoto = 2,
		HEIF = 4,
		Favorite = 8,
		Burst = 16,
	}
}
