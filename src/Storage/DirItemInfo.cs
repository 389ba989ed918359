namespace fCMS.Storage
{
	/// <summary>
	/// A directory item of the storage.
	/// </summary>
	public class DirItemInfo : BaseStorageInfo
	{
		public DirItemInfo()
		{
			// Both constructors set Dir, because the base default is File.
			this.type = StorageType.Dir;
		}
		
		public DirItemInfo(string name)
		{
			this.type = StorageType.Dir;
			this.Name=name;
		}
		
	}// DirItemInfo
}// namespace fCMS.Storage
