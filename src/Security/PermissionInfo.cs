/*
 * Holds one folder's access: a permission level that defaults to Read, and preview, upload and
 * delete flags that all start false. The constructors set only the folder, the level and preview.
 * Upload and delete change only through their setters.
 */
namespace fCMS.Security
{
	/// <summary>
	/// The permissions granted on a folder.
	/// </summary>
	public class PermissionInfo
	{
		private string folderName = string.Empty;
		private FilePermissions permissions = FilePermissions.Read;
		private bool preview = false;
		private bool delete = false;
		private bool upload = false;

		public PermissionInfo()
		{
		}

		public PermissionInfo(string foldername, FilePermissions permission)
		{
			this.folderName = foldername;
			this.permissions = permission;
		}

		public PermissionInfo(string foldername, FilePermissions permission, bool filepreview)
		{
			this.folderName = foldername;
			this.permissions = permission;
			this.preview = filepreview;
		}

		#region Properties
		public string FolderName
		{
			get
			{
				return this.folderName;
			}
			set
			{
				this.folderName = value;
			}
		}// FolderName

		public FilePermissions Permissions
		{
			get
			{
				return this.permissions;
			}
			set
			{
				this.permissions = value;
			}
		}//Permissions

		public bool Preview
		{
			get
			{
				return this.preview;
			}
			set
			{
				this.preview = value;
			}
		}// Preview

		public bool Upload
		{
			get
			{
				return this.upload;
			}
			set
			{
				this.upload = value;
			}
		}// Upload

		public bool Delete
		{
			get
			{
				return this.delete;
			}
			set
			{
				this.delete = value;
			}
		}// Delete

		/// <summary>
		/// Create has no field of its own. It reads and writes the delete flag, so setting Create
		/// also sets Delete.
		/// </summary>
		public bool Create
		{
			get
			{
				return this.Delete;
			}
			set
			{
				this.Delete = value;
			}
		}// Create
		#endregion Properties
	}// PermissionInfo
}// namespace fCMS.Security
