namespace fCMS.Commands
{
	/// <summary>
	/// Summary description for ActionType.
	/// </summary>
	public enum ActionType
	{
		FolderList,
		FolderDelete,
		FolderCreate,
		FileUpload,
		FileDelete,
		LogIn,
		LogOut,
		GetContent,
		EditContent,
		Unknown
	}
}
