using System;
using System.Collections;
using System.IO;
using System.Web;
using fCMS.Messages;
using fCMS.Security;
using fCMS.Commands;
using fCMS.Settings;
using fCMS.Session;

namespace fCMS.Storage
{
	/// <summary>
	/// Summary description for FileHelper.
	/// </summary>
	public class FileHelper
	{
		/// <summary>
		/// Static helpers only, so the constructor is private.
		/// </summary>
		private FileHelper()
		{
		}

		#region Verification
		/// <summary>
		/// Maps a client folder name to an absolute path under SettingsInfo.RootFullPath, e.g.
		/// "docs/img" becomes RootFullPath + "\docs\img\". The result always ends with a backslash,
		/// so callers append a file name directly.
		/// </summary>
		private static string getFolder(string foldername)
		{
            return cleanDots(SettingsInfo.RootFullPath + cleanBackSlashes(cleanSlashes(foldername)));
		}

		/// <summary>
		/// Ensures a leading backslash and collapses repeated forward slashes, e.g. "docs//img"
		/// becomes "\docs/img".
		/// </summary>
		private static string cleanSlashes(string foldername)
		{
			string r = foldername;
			if(!foldername.StartsWith("\\"))
				r = "\\"+foldername;
				
			// IndexOf must be greater than zero, so a match at the very first position is left as
			// it is.
			while(r.IndexOf("//") > 0)
				r = r.Replace("//","/");
			return r;
		}

		/// <summary>
		/// Turns every forward slash into a backslash, appends one trailing backslash and collapses
		/// runs of backslashes found after the first character.
		/// </summary>
		public static string cleanBackSlashes(string folderName)
		{
			string resulted = folderName.Replace('/','\\');
			resulted += @"\";

			while(resulted.IndexOf(@"\\")>0)
				resulted = resulted.Replace(@"\\",@"\");

			return resulted;
		}

		/// <summary>
		/// Collapses ".." to "." repeatedly, so "a...b" ends as "a.b". A match at position zero is
		/// not touched.
		/// </summary>
		public static string cleanDots(string folderName)
		{
			string resulted = folderName;
			while(resulted.IndexOf("..")>0)
				resulted = resulted.Replace("..",".");

			return resulted;
		}

		/// <summary>
		/// This is the containment check every scan, delete, create and save runs before touching
		/// disk. GetFullPath resolves relative segments first. The trailing backslash on both sides
		/// keeps a sibling such as "root2" from matching "root". The comparison ignores case. Any
		/// exception counts as outside.
		/// </summary>
		private static bool isUnderRoot(string path)
		{
			try
			{
				string root = Path.GetFullPath(SettingsInfo.RootFullPath + "\\");
				string full = Path.GetFullPath(path);
				if(!full.EndsWith("\\"))
					full += "\\";
				return full.Length >= root.Length && String.Compare(full, 0, root, 0, root.Length, true) == 0;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Returns a folder name relative to the root, with no leading or trailing separator and
		/// with forward slashes, e.g. "a\b" becomes "a/b".
		/// </summary>
		private static string cleanFolderName(string folderName)
		{
			string resulted = cleanBackSlashes(cleanSlashes(folderName));
			resulted = resulted.Substring(1,resulted.Length-2);
			resulted = resulted.Replace(@"\","/");
			return cleanDots(resulted);
		}

		/// <summary>
		/// Gives None unless the session exists and is logged in. Otherwise the user's own
		/// per-folder permission is returned.
		/// </summary>
		protected static FilePermissions getPermissions(string folderName, string hashCode)
		{
			FilePermissions fp = FilePermissions.None;
			UserInfo ui = SessionHelper.GetSession(hashCode);
		
			if(ui!=null && ui.Logged)
				return ui.GetPermission(folderName);

			return fp;
		}
		#endregion

		#region Scan directories
		
		//<summary>
		//	RECURSIVE scan folder
		//		does: list inner folders for caller function
		//		used: ScanDirectories
		//</summary>
		private static ArrayList ScanRecursive(string folderName, string filterName, ArrayList list)
		{
			// Returns null when the folder is outside the root or missing. The caller treats that
			// as a failed listing.
			string folderPath = getFolder(folderName);
			if(!isUnderRoot(folderPath) || !Directory.Exists(folderPath))
				return null;

			DirectoryInfo dirInfo = new DirectoryInfo(folderPath);
			DirectoryInfo[] dirInf = dirInfo.GetDirectories();
			foreach(DirectoryInfo di in dirInf)
			{
				string processFol = String.Empty;
				// At the root, child names get no prefix, so entries do not start with a
				// separator.
				if(folderName=="/")
					processFol = di.Name;
				else
					processFol = folderName+@"\"+di.Name;
				// Each folder entry comes before the entries found inside it, so the list is in
				// depth-first order.
				list.Add(new DirItemInfo(cleanFolderName(processFol)));
				// A folder whose name the dot cleaning changes is not found, so the list gathered so
				// far is kept.
				list = ScanRecursive(processFol, filterName, list) ?? list;
			}

			// Each comma-separated extension is its own search. A file that matches two filters is
			// added twice. Sizes are narrowed to int.
			string[] filters = filterName.Split(",".ToCharArray());
			foreach(string s in filters)
			{
				FileInfo[] fileInf = dirInfo.GetFiles("*."+s);
				foreach(FileInfo fi in fileInf)
				{
					list.Add(new FileItemInfo(fi.Name,(int)fi.Length));
				}
			}

			return list;
		}

		//<summary>
		//	RECURSIVE scan folder
		//		does: call private scanrecursive function
		//</summary>
		public static BaseStorageInfo[] ScanDirectories(string folderName, string filterName)
		{
			// Null means the start folder was rejected or not found. An empty array means it was
			// found but nothing matched.
			ArrayList arrayList = ScanRecursive(folderName, filterName, new ArrayList());
			if(arrayList==null)
				return null;
			BaseStorageInfo[] sInfo = new BaseStorageInfo[arrayList.Count];
			for(int i = 0;i<arrayList.Count;i++)
				sInfo[i] = (arrayList[i]) as BaseStorageInfo;
			return sInfo;
		}

		//<summary>
		//	1-level folder scan
		//		does: list inner folders for caller function
		//</summary>
		public static BaseStorageInfo[] ScanDirectory(string folderName, string filterName)
		{
			ArrayList arrayList = new ArrayList();
			string folderPath = getFolder(folderName);
			if(!isUnderRoot(folderPath) || !Directory.Exists(folderPath))
				return null;

			DirectoryInfo dirInfo = new DirectoryInfo(folderPath);
			DirectoryInfo[] dirInf = dirInfo.GetDirectories();
			foreach(DirectoryInfo di in dirInf)
			{
				// Only direct children are listed here, by bare name.
				arrayList.Add(new DirItemInfo(di.Name));
			}
			string[] filters = filterName.Split(",".ToCharArray());
			foreach(string s in filters)
			{
				FileInfo[] fileInf = dirInfo.GetFiles("*."+s);
				foreach(FileInfo fi in fileInf)
				{
					arrayList.Add(new FileItemInfo(fi.Name,(int)fi.Length));
				}
			}
			BaseStorageInfo[] sInfo = new BaseStorageInfo[arrayList.Count];
			for(int i = 0;i<arrayList.Count;i++)
				sInfo[i] = (arrayList[i]) as BaseStorageInfo;
			return sInfo;
		}
		#endregion

		#region Delete functions
		//<summary>
		//	Delete single file
		//		does: delete file
		//		used: DeleteFileCommand class
		//</summary>
		public static ErrorCodes DeleteFile(string fileName, string folderName)
		{
			// An empty name is rejected before any path is built, so a bare folder path is never
			// passed to File.Delete.
			if(fileName==String.Empty)
				return ErrorCodes.EmptyFilename;	

			string folderPath = getFolder(folderName);
			string tmpPath = folderPath+fileName;
			// The file must stand in the folder whose permission was checked, so its name may hold
			// no separator.
			if(!isUnderRoot(tmpPath) || fileName.IndexOfAny(new char[] {'/', '\\'}) >= 0)
				return ErrorCodes.AccessDenied;
			if(!File.Exists(tmpPath))
				return ErrorCodes.FileNotFound;

			try
			{
				// Resetting the attributes to Archive clears read-only and hidden, so File.Delete
				// is not refused for those.
				File.SetAttributes(tmpPath, FileAttributes.Archive);
				File.Delete(tmpPath);
				return ErrorCodes.Success;
			}
			catch
			{
				return ErrorCodes.CantDeleteFile;
			}
		}

		//<summary>
		//  Delete single file from user directory 
		//		used: command execution
		//</summary>
		public static ErrorCodes DeleteFile(string fileName, string folderName, string hashCode)
		{
			ErrorCodes er = ErrorCodes.AccessDenied;
			FilePermissions fp = FileHelper.getPermissions(folderName,hashCode);
			// Equality checks, not an ordering: Read and Upload are refused. Create has the same
			// value as Delete, so it passes too.
			if(fp==FilePermissions.Delete || fp==FilePermissions.Full)
			{
				er = DeleteFile(fileName, folderName);
			}

			return er;
		}

		//<summary>
		//	Delete single folder
		//		does: delete folder
		//		used: DeleteFolderCommand class
		//</summary>
		public static ErrorCodes DeleteFolder(string folderName)
		{
			// Both "" and "/" name the root, which is never deleted.
			if(folderName==String.Empty || folderName=="/")
				return ErrorCodes.CantDeleteRoot;	

			string folderPath = getFolder(folderName);
			if(!isUnderRoot(folderPath))
				return ErrorCodes.AccessDenied;
			// Other spellings of the root, such as "//" or "\", are refused as well.
			if(Path.GetFullPath(folderPath) == Path.GetFullPath(getFolder("/")))
				return ErrorCodes.CantDeleteRoot;
			if(!Directory.Exists(folderPath))
				return ErrorCodes.ErrorOpenningDir;
			try
			{
				// Not recursive. A folder with contents throws, and every failure is reported as
				// DirNotEmpty.
				Directory.Delete(folderPath);
				return ErrorCodes.Success;
			}
			catch
			{
				return ErrorCodes.DirNotEmpty;
			}
		}

		//<summary>
		//	Delete single folder from user directory
		//		used: command execution
		//</summary>
		public static ErrorCodes DeleteFolder(string folderName, string hashCode)
		{
			ErrorCodes er = ErrorCodes.AccessDenied;

			UserInfo ui = SessionHelper.GetSession(hashCode);
			if(ui==null)
				return er;
			// Both sides are upper-cased and normalised the same way, so the user's own root
			// folder is refused whatever case or slashes the client sends.
			string rootPath = getFolder(ui.RootFolder.FolderName.ToUpper());
			string folderPath = getFolder(folderName.ToUpper());
			if(rootPath==folderPath)
			{
				er = ErrorCodes.CantDeleteRoot;
			}
			else
			{
				FilePermissions fp = FileHelper.getPermissions(folderName,hashCode);
				if(fp==FilePermissions.Delete || fp==FilePermissions.Full)
				{
					er = DeleteFolder(folderName);
				}
			}

			return er;
		}
		#endregion

		#region Directory functions
		//<summary>
		//	Create directory
		//		does: create folder
		//		used: CreateFolderCommand class
		//</summary>
		public static ErrorCodes CreateFolder(string folderName)
		{
			string folderPath = getFolder(folderName);
			if(!isUnderRoot(folderPath))
				return ErrorCodes.AccessDenied;
			if(Directory.Exists(folderPath))
				return ErrorCodes.DirAlreadyExists;

			try
			{
				Directory.CreateDirectory(folderPath);
				return ErrorCodes.Success;
			}
			catch
			{
				return ErrorCodes.CantCreateDir;
			}
		}

		//<summary>
		//	Create directory in user folder
		//		used: command execution
		//</summary>
		public static ErrorCodes CreateFolder(string folderName, string hashCode)
		{
			ErrorCodes er = ErrorCodes.AccessDenied;
			FilePermissions fp = FileHelper.getPermissions(folderName,hashCode);
			// Creating needs Delete or Full. Create shares Delete's value, so it matches here.
			if(fp==FilePermissions.Delete || fp==FilePermissions.Full)
			{
				er = CreateFolder(folderName);
			}

			return er;
		}
		#endregion

		#region Save functions
		//<summary>
		//	Save uploaded file to folder
		//		does: Save the uploaded file
		//		used: execution
		//</summary>
		public static ErrorCodes FlushFile(string fileName, Stream stream)
		{
			ErrorCodes err = ErrorCodes.UploadFailed;
			// A file that already exists is never overwritten. FileMode.CreateNew also fails if
			// the file appears after this check, and that case ends as UploadFailed.
			if(File.Exists(fileName))
				return ErrorCodes.FileExists;
			else
			{
				try
				{
					// Rewinds first because the stream may already have been read. The whole
					// upload is held in memory and its length is narrowed to int.
					stream.Seek(0, SeekOrigin.Begin);
					int size = (int) stream.Length;

					// The reader leaves the upload's stream open, so it can be rewound below.
					BinaryReader binaryReader = new BinaryReader(stream, System.Text.Encoding.UTF8, true);
					byte[] ContentData = binaryReader.ReadBytes(size);
				
					using(FileStream fileStream = new FileStream(fileName, FileMode.CreateNew, FileAccess.Write))
					{
						fileStream.Write(ContentData, 0, size);
					}
					binaryReader.Close();
					stream.Seek(0, SeekOrigin.Begin);
                    return ErrorCodes.Success;
				}
				catch
				{
					return ErrorCodes.UploadFailed;
				}
			}	
		}

		//<summary>
		//	Save the file in a folder
		//		does: save the file in a folder
		//		used: upload process
		//</summary>
		public static ErrorCodes SaveFile(CommandInfo commandInfo)
		{
			if(commandInfo is BrowserInfo)
			{
				string folderPath = getFolder((commandInfo as BrowserInfo).FolderName);
				string fileName = folderPath + (commandInfo as BrowserInfo).FileName;
				if(!isUnderRoot(fileName))
					return ErrorCodes.AccessDenied;

				return FlushFile(fileName, (commandInfo as BrowserInfo).FileStream);
			}
			return ErrorCodes.FatalException;
		}
		
		//<summary>
		//	Save the file in a folder of a user
		//		does: save the file in a folder for a user
		//		used: upload process
		//</summary>
		public static ErrorCodes SaveFile(CommandInfo commandInfo, string hashCode)
		{
			if(commandInfo is BrowserInfo)
			{
				// Permission is looked up on the folder name as sent. The disk path is built from
				// the user's root folder plus that name.
				FilePermissions fp = FileHelper.getPermissions((commandInfo as BrowserInfo).FolderName, hashCode);
				if(fp==FilePermissions.Upload || fp==FilePermissions.Full)
				{
					string folderPath = getFolder(commandInfo.UserInformation.RootFolder.FolderName + (commandInfo as BrowserInfo).FolderName);
					string fileName = folderPath + (commandInfo as BrowserInfo).FileName;
					// As in DeleteFile, the file stays in the folder whose permission was checked.
					if(!isUnderRoot(fileName) || (commandInfo as BrowserInfo).FileName.IndexOfAny(new char[] {'/', '\\'}) >= 0)
						return ErrorCodes.AccessDenied;

					return FlushFile(fileName, (commandInfo as BrowserInfo).FileStream);
				}
				else
					return ErrorCodes.AccessDenied;
			}
			else return ErrorCodes.FatalException;
		}
		#endregion
	}
}
