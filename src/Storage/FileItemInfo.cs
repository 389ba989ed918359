/*
 * File entry for folder listings. Both constructors set the File storage type, and the listing
 * scans store the file's byte length cast to int.
 */
namespace fCMS.Storage
{
	/// <summary>
	/// Summary description for FileItemInfo.
	/// </summary>
	public class FileItemInfo : BaseStorageInfo
	{
		private int fileSize = 0;

		public FileItemInfo()
		{
			type = StorageType.File;
		}
		public FileItemInfo(string name, int size)
		{
			type = StorageType.File;
			Name = name;
			fileSize = size;
		}
		public int Size
		{
			get{return fileSize;}
			set{fileSize = value;}
		}
	}
}
