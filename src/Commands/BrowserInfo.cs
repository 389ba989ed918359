using System;
using System.IO;
using fCMS.Security;

namespace fCMS.Commands
{
	/// <summary>
	/// Summary description for BrowserInfo.
	/// </summary>
	public class BrowserInfo : CommandInfo
	{
	
		
		#region Private Methods
		
		/// <summary>
		/// Maps the request's action string to an ActionType. A null or unrecognised string yields
		/// Unknown, which ExecuteCommand answers with UnknownCommand.
		/// </summary>
		private ActionType getActionType(string action, string filename)
		{
			ActionType type = ActionType.Unknown;
			switch(action) 
			{
				case "getFoldersAndFiles" : type =  ActionType.FolderList; break;
				case "createDir"			: type =  ActionType.FolderCreate; break;
				// One "delete" action covers both targets. An empty file name deletes the folder
				// itself; any other file name deletes that file. A null filename is not
				// String.Empty, so it selects FileDelete.
				case "delete"				: if (filename == String.Empty) type =  ActionType.FolderDelete; else type =  ActionType.FileDelete; break;
				// "path" marks an upload request.
				case "path"					: type =  ActionType.FileUpload; break;
				default						: type = ActionType.Unknown; break;
			}
			return type;
		}

		#endregion

		#region Class Members

		/// <summary>
		/// Name of the executed file.
		/// </summary>
		protected string fileName			= String.Empty;

		/// <summary>
		/// Name of folder that is to be listed or where a file will be saved.
		/// </summary>
		protected string folderName			= String.Empty;

		/// <summary>
		/// A file filter in the form of *.ext;*.ext 
		/// </summary>
		protected string fileFilter		= String.Empty;

		/// <summary>
		/// File stream that contains an executed file.
		/// </summary>
		protected Stream fileStream;

		/// <summary>
		/// Indicates if the file list shoul contain all files and directories
		/// </summary>
		protected string getAll		= String.Empty;

		#endregion

		#region fCMS.Commands.BrowserInfo Constructors

		/// <summary>
		/// Empty constructor (required for serialization)
		/// </summary>
		public BrowserInfo () {}

		/// <summary>
		/// Sets the hashcode and gets the session for the user.
		/// </summary>
		/// <param name="hashcode">The Hashcode to set.</param>
		public BrowserInfo (string hashcode) : base (hashcode) {
			this.userInfo	= fCMS.Session.SessionHelper.GetSession(hashcode);
		}
		
		/// <summary>
		/// initiates the class with the event type, file name and folder name
		/// </summary>
		/// <param name="action">ActionType</param>
		/// <param name="filename">Name of the file (if any)</param>
		/// <param name="folder">Name of folder</param>
		/// <param name="filter">Filter to be used when listing the contents of a folder.</param>
		/// <param name="hashcode">The Hashcode to set.</param>
		/// <param name="getall">Indicates if the file list shoul contain all files and directories</param>
		public BrowserInfo (string action, string filename, string folder, string filter, string hashcode, string getall)
		{
			this.actionType= getActionType(action, filename);
			this.fileName		= filename;
			this.folderName		= folder;
			this.fileFilter	= filter;
			this.hashCode		= hashcode;
			// FolderList calls ToUpper on this value, so it must not be null. "all" in any letter
			// case selects a recursive scan.
			this.getAll			= getall;
			this.userInfo		= fCMS.Session.SessionHelper.GetSession(hashcode);
		}


		/// <summary>
		/// initiates the class with the event type, file name and folder name as well as included file stream.
		/// </summary>
		/// <param name="action">ActionType</param>
		/// <param name="filename">Name of the file (if any)</param>
		/// <param name="folder">Name of folder</param>
		/// <param name="filter">File filter in the form of *.ext;*.ext</param>
		/// <param name="stream">File stream that contains an executed file.</param>
		/// <param name="hashcode">The Hashcode to set.</param>
		public BrowserInfo (string action, string filename, string folder, string filter, Stream stream, string hashcode)
		{
			// This overload leaves getAll as String.Empty, so FolderList lists only a single
			// directory for such an object.
			this.actionType= getActionType(action, filename);
			this.fileName		= filename;
			this.folderName		= folder;
			this.fileFilter	= filter;
			// Only the reference is stored. FileUpload later seeks this stream to its start and
			// reads Length, so it must be seekable.
			this.fileStream	= stream;
			this.hashCode		= hashcode;
			this.userInfo		= fCMS.Session.SessionHelper.GetSession(hashcode);
		}


		#endregion


		#region fCMS.Commands.BrowserInfo Accessors

		/// <summary>
		/// Gets or sets the file name.
		/// </summary>
		public string FileName
		{
			get { return fileName; }
			set { fileName = value; }
		}

		/// <summary>
		/// Gets or sets the a folder name.
		/// </summary>
		public string FolderName
		{
			get { return folderName; }
			set { folderName = value; }
		}

		/// <summary>
		/// Gets or sets the a filter to limit file listings.
		/// </summary>
		public string Filter
		{
			get { return fileFilter; }
			set { fileFilter = value; }
		}

		/// <summary>
		/// Gets or sets the Stream object for a file upload event.
		/// </summary>
		public Stream FileStream
		{
			get { return fileStream; }
			set { fileStream = value; }
		}

		///<summary>
		/// Gets or sets the getAll.
		/// </summary>
		public string GetAll
		{
			get { return getAll; }
			set { getAll = value; }
		}

		
		#endregion
	}
}
