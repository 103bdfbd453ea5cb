namespace ZALRELIN.Device
{
	/// <summary>
	/// Helper class for IPhotoFolderList
	/// </summary>
	/// <seealso cref="ZALRELIN.Device.IPhotoFolderList"/>
	public static class IPhotoFolderListHelper
	{
		/// <summary>
		///Gets the library folder instance
		/// </summary>
		/// <param name="This"></param>
		/// <returns>The library folder instance</returns>
		public static IPhotoFolder GetLibraryFolder(this IPhotoFolderList This) {
            // Returns the first folder with the Library category, or null when none has it.
            foreach(IPhotoFolder photoFolder in This){
                if ( photoFolder.Category == MediaFolderCategory.Library) 
                    return photoFolder;
            }
            return null;
		}

		/// <summary>
		///Gets the camera folder instance
		/// </summary>
		/// <param name="This"></param>
		/// <returns>The camera folder instance</returns>
		public static IPhotoFolder GetCameraFolder(this IPhotoFolderList This) {
            // Returns the first folder with the Camera category, or null when none has it.
            foreach(IPhotoFolder photoFolder in This){
                if ( photoFolder.Category == MediaFolderCategory.Camera) 
                    return photoFolder;
            }
            return null;
		}
        
		/// <summary>
		///Finds the folder according to the specified folder identifier
		/// </summary>
		/// <param name="This"></param>
		/// <param name="folderId">The folder identifier</param>
		/// <returns>The folder instance according folder identifier</returns>
		public static IPhotoFolder Find(this IPhotoFolderList This, object folderId) {
            // Matches with object.Equals, so boxed ids of different numeric types (int 5 and long
            // 5) do not match.
            foreach (IPhotoFolder photoFolder in This)
            {
                if (object.Equals(photoFolder.Id, folderId))
                    return photoFolder;
            }
            return null;
		}
	}
}
