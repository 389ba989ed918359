/*
 * Folder entry for listings. Its constructors set the Folder storage type rather than Dir.
 */
namespace fCMS.Storage
{
	/// <summary>
	/// Summary description for FolderItemInfo.
	/// </summary>
	public class FolderItemInfo : BaseStorageInfo
	{
		public FolderItemInfo()
		{
            type = StorageType.Folder;
		}

        public FolderItemInfo(string name)
		{
            type = StorageType.Folder;
			Name = name;
		}
	}
}
