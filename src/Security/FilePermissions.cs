namespace fCMS.Security
{
	/// <summary>
	/// Summary description for FilePermissions.
	/// </summary>
	public enum FilePermissions
	{
		None = 0,
		Read = 1,
		Upload = 2,
		/// <summary>
		/// Delete and Create share the value 3, so any check for one also accepts the other.
		/// </summary>
		Delete = 3,
		Create = 3,
		Full = 4
	}
}
