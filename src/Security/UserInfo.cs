/*
 * Represents one session's user and works out what that user may do. LogIn matches the stored name
 * and password against the users file and records every group that holds a match. ReadPermissions
 * does nothing until a login succeeds; it then turns those groups' filebrowser entries in the
 * config file into folder permissions and their fcms entries into the edit flag. GetPermission
 * resolves a folder against those entries, using the first one as the root. LogIn must run before
 * ReadPermissions, and ReadPermissions before GetPermission can return anything but None.
 */
using System;
using System.Web;
using System.Xml;
using System.Collections;

using fCMS.Settings;

namespace fCMS.Security
{
	/// <summary>
	/// Contains all the information of one User.
	/// </summary>
	/// <remarks>
	/// This object represents an User with a Session associated.
	/// The implementation is simple and intuitive. Basically the object
	/// should be populated from an xml document.
	/// </remarks>
	public class UserInfo
	{
		private string sessionId = string.Empty;
		private string hashCode = string.Empty;
		private string userName = string.Empty;
		private string passWord = string.Empty;
		private bool editContent = false;
		/// <summary>
		/// Stays null until ReadPermissions or the setter supplies it, and LogOut clears it, so
		/// LogOut needs it to exist.
		/// </summary>
		private PermissionInfoCollection permissions = null;
		private bool logged = false;
		private ArrayList groupNames = new ArrayList();

		public UserInfo()
		{

		}

		public UserInfo(string sessionid, string hashcode)
		{
			sessionId = sessionid;
			hashCode = hashcode;
		}

		public UserInfo(string sessionid, string hashcode, string username, string password)
		{
			sessionId = sessionid;
			hashCode = hashcode;
			userName = username;
			passWord = password;
		}

		/// <summary>
		/// Config group names are compared with the names LogIn collected, ignoring case, and every
		/// config group needs a name attribute. Each filebrowser node adds its own entry in
		/// document order, so the first such node of the first matching group becomes RootFolder.
		/// </summary>
		public void ReadPermissions()
		{
			if (logged)
			{
				permissions = new PermissionInfoCollection();
				FilePermissions fPermission = FilePermissions.Read;
				XmlDocument doc = new XmlDocument();
				doc.Load( SettingsInfo.GetConfigXml() );
				XmlNodeList groups = doc.SelectNodes("//config/group");
				foreach (XmlNode group in groups)
				{
					string groupName = group.SelectSingleNode("@name").InnerText;
					bool exists = false;
					foreach (string name in this.groupNames)
					{
						if (groupName.ToUpper() == name.ToUpper())
						{
							exists=true;
							break;
						}
					}
					if (exists)
					{
						foreach (XmlNode node in group)
						{
							if (node.Name == "filebrowser")
							{
								fPermission = FilePermissions.Read;
								string root = node.SelectSingleNode("root").InnerText;
								// Every filebrowser node needs root, upload, delete and preview
								// children, and only the text TRUE, in any case, counts as true.
								bool allowUpload = node.SelectSingleNode("upload").InnerText.ToUpper() == "TRUE";
								bool allowDelete = node.SelectSingleNode("delete").InnerText.ToUpper()  == "TRUE";
								bool allowPreview = node.SelectSingleNode("preview").InnerText.ToUpper() == "TRUE";
								// Upload and delete together give Full, either one alone gives
								// Upload or Delete, and neither leaves Read. Preview is stored
								// separately.
								if (allowUpload && allowDelete)
								{	
									fPermission = FilePermissions.Full;
								}
								else if (allowUpload)
								{
									fPermission = FilePermissions.Upload;
								}
								else if (allowDelete)
								{
									fPermission = FilePermissions.Delete;
								}
								PermissionInfo info = new PermissionInfo( root, fPermission, allowPreview );
								permissions.Add( info );
							}// filebrowser
							if (node.Name == "fcms")
							{
								// Each fcms node resets the flag, so when several matching groups
								// have one, the last fcms node read decides it.
								editContent = false;
								if (node.SelectSingleNode("edit") != null)
								{
									editContent = node.SelectSingleNode("edit").InnerText.ToUpper() == "TRUE";
								}
							}// fcms
						}// foreach node
					}// exists
				}// foreach groups
			}// logged
		}// ReadPermissions

		/// <summary>
		/// Group names are cleared first, so a failed attempt leaves none. Users are the
		/// grandchildren of each group element, and both name and password are compared exactly,
		/// case included. A user listed under two groups gets both group names.
		/// </summary>
		public bool LogIn()
		{
			logged = false;
			this.groupNames.Clear();
			XmlDocument doc = new XmlDocument();
			doc.Load( SettingsInfo.GetUserXml() );
			XmlNodeList groups = doc.SelectNodes("//group");
			foreach (XmlNode group in groups)
			{
				foreach (XmlNode users in group.ChildNodes)
				{
					foreach (XmlNode user in users.ChildNodes)
					{
						if (user.SelectSingleNode("@name").InnerText == this.userName && user.SelectSingleNode("@password").InnerText == this.passWord)
						{
							this.logged = true;
							this.groupNames.Add( group.SelectSingleNode("@name").InnerText );
						}
					}
				}
			}
			return logged;
		}// LogIn

		public void LogOut()
		{
			this.groupNames.Clear();
			this.Permissions.Clear();            
			this.userName=string.Empty;
			this.passWord=string.Empty;
			this.logged=false;
		}// LogOut

		public bool LogIn(string username, string password)
		{
			this.userName = username;
			this.passWord = password;
			return this.LogIn();
		}

		/// <summary>
		/// Copies the login state, the credentials and the permissions reference, so both objects
		/// then share one collection. Session id, hash code, group names and the edit flag keep
		/// their current values.
		/// </summary>
		public void Assign(UserInfo info)
		{
			if (info != null)
			{
				this.logged = info.logged;
				this.passWord = info.passWord;
				this.userName = info.userName;
				this.permissions = info.permissions;
			}
		}// Assign


		/// <summary>
		/// Appends a slash and collapses each run of slashes into one, so "/a//b" becomes "/a/b/".
		/// </summary>
		private static string endWithSlash(string path)
		{
			string result = path + "/";
			while (result.IndexOf("//") >= 0)
			{
				result = result.Replace("//", "/");
			}
			return result;
		}

		/// <summary>
		/// The folder is taken relative to the root entry. With entries /img at Read and /img/docs
		/// at Full, "/docs/a" becomes /img/docs/a/. Both entries match, and the longer /IMG/DOCS/
		/// gives Full. Entries at None never count, and between two matches of equal length the
		/// earlier one is kept.
		/// </summary>
		public FilePermissions GetPermission(string foldername)
		{
			if (RootFolder == null)
			{
				return FilePermissions.None;
			}
			// Both sides end with one slash, so "/a" matches "/a/b" but not "/ab".
			string folder = endWithSlash(RootFolder.FolderName + foldername);
			FilePermissions permission = FilePermissions.None;
			int matched = -1;
			// The most specific folder wins, so a subfolder's entry outranks the root's.
			foreach (PermissionInfo p in this.Permissions)
			{
				string f = endWithSlash(p.FolderName).ToUpper();
				if (folder.Length >= f.Length)
				{
					string rel = folder.Substring(0, f.Length).ToUpper();
					if ( f == rel  && p.Permissions != FilePermissions.None && f.Length > matched )
					{
						permission = p.Permissions;
						matched = f.Length;
					}
				}
			}

			return permission;
		}

		#region Properties
		public string SessionID
		{
			get
			{
				return this.sessionId;
			}
			set
			{
				this.sessionId = value;
			}
		}// SessionID

		public string HashCode
		{
			get
			{
				return this.hashCode;
			}
			set
			{
				this.hashCode = value;
			}
		}// HashCode

		public string UserName
		{
			get
			{
				return this.userName;
			}
			set
			{
				this.userName = value;
			}
		}// UserName

		public string Password
		{
			get
			{
				return this.passWord;
			}
			set
			{
				this.passWord = value;
			}
		}// Passoword

		public PermissionInfoCollection Permissions
		{
			get
			{
				return this.permissions;
			}
			set
			{
				this.permissions = value;
			}
		}// Permissions

		public bool Logged
		{
			get
			{
				return this.logged;
			}
		}// Logged

		public ArrayList GroupNames
		{
			get
			{
				return this.groupNames;
			}
		}// GroupNames

		public PermissionInfo RootFolder
		{
			get
			{
				
				if ( this.Permissions == null || this.Permissions.Count == 0 || this.Permissions[0] == null)
				{
					return null;
				}
				return this.Permissions[0];
			}
		}// RootFolder

		public bool EditContent
		{
			get
			{
				return this.editContent;
			}
			set
			{
				this.editContent = value;
			}
		}// EditContent
		#endregion Properties
	}// UserInfo
}// namespace fCMS.Security
