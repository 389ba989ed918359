using System;
using System.Xml;

using fCMS.Security;
using fCMS.Session;
using fCMS.Storage;
using fCMS.Settings;
using fCMS.Messages;
using fCMS.Content;

namespace fCMS.Commands
{
	/// <summary>
	/// Summary description for CommandHelper.
	/// </summary>
	public class CommandHelper
	{
		#region Class Memebers
		
		/// <summary>
		/// Checks if the user is authenticated.
		/// </summary>
		/// <param name="commandInfo">The commmand request object.</param>
		/// <returns>True if authenticated and user is logged in</returns>
		protected bool IsAuthenticated(CommandInfo commandInfo)
		{
			// A null command is never authenticated. With authentication switched off in settings,
			// any non-null command passes. Otherwise the session user must be known to
			// SessionHelper and flagged Logged.
			bool valid = false;
			if (commandInfo != null) 
			{
				if (SettingsInfo.UseAuthentication)
				{
					if (commandInfo.UserInformation != null && SessionHelper.UserExists(commandInfo.UserInformation))
						valid = commandInfo.UserInformation.Logged;
				} 
				else 
				{
					valid = true;
				}
			}
			return valid;
		}

		/// <summary>
		/// Checks if the user is logged in.
		/// </summary>
		/// <param name="commandInfo">The commmand request object.</param>
		/// <returns>True if authorized and user is logged in</returns>
		protected bool IsAuthorized(CommandInfo commandInfo)
		{
			// With authentication on, only a BrowserInfo can pass. It passes when the user holds
			// any permission other than None on the requested FolderName; every other command type
			// returns false.
			bool valid = false;
			if (commandInfo != null) 
			{
				if (SettingsInfo.UseAuthentication)
				{
					if (commandInfo.UserInformation != null && commandInfo is BrowserInfo)
						return ((commandInfo.UserInformation.GetPermission(((BrowserInfo)commandInfo).FolderName) != FilePermissions.None));
				} 
				else 
				{
					valid = true;
				}
			}
			return valid;
		}

		/// <summary>
		/// Private CommandInfo member.
		/// </summary>
		protected CommandInfo commandInfo = new CommandInfo();
		#endregion

		#region	 CommandHelper Constructors

		/// <summary>
		/// Empty constructor (required for serialization)
		/// </summary>
		public CommandHelper () {}

		/// <summary>
		/// initiates the ComandHelper class with the Command Information
		/// </summary>
		/// <param name="commandinfo">Binded CommandInfo to be executed</param>
		public CommandHelper (CommandInfo commandinfo) 
		{
			// Stored for the parameterless ExecuteCommand.
			this.commandInfo = commandinfo;
		}

		#endregion

		#region CommandHelper Functions Request Execution Functions

		/// <summary>
		///  Lists the files and foldersa vailable for browsing.
		/// </summary>
		/// <param name="commandinfo">Command Information</param>
		/// <returns>Returns an XML object with folder and file listings.</returns>
		public XmlDocument FolderList(CommandInfo commandinfo)
		{
			// Only browser commands carry a folder and a filter; any other type gets
			// FatalException.
			if (commandinfo is BrowserInfo)
			{
				if (IsAuthenticated(commandInfo))
				{
					if (IsAuthorized(commandInfo))
					{
						BrowserInfo info = (commandInfo as BrowserInfo);
						
						string folderName = info.FolderName; 
						// With authentication on, the requested folder is taken relative to the
						// user's root and appended as plain text. No separator is inserted, so
						// root "a/" plus "b" gives "a/b".
						if (SettingsInfo.UseAuthentication) 
						{
							folderName = commandInfo.UserInformation.RootFolder.FolderName + folderName;
						}
						
						BaseStorageInfo[] items = null;

						// "all" in any letter case scans subdirectories through ScanDirectories;
						// any other value lists one directory.
						if (info.GetAll.ToUpper() == "ALL")
						{
							items = FileHelper.ScanDirectories(folderName, info.Filter);
						}
						else
						{
							items = FileHelper.ScanDirectory(folderName, info.Filter);
						}
						
                       
						// Only a null result is an error. Any non-null array, even an empty one,
						// is returned as a listing.
						if (items == null)
							return MessageBuilder.getXmlError(ErrorCodes.ErrorOpenningDir);
						return MessageBuilder.getOkListItems(items);
					} 
					// A failed permission check and a failed authentication both return
					// AccessDenied, so the caller cannot tell them apart.
					return MessageBuilder.getXmlError(ErrorCodes.AccessDenied); 
				}
				return MessageBuilder.getXmlError(ErrorCodes.AccessDenied);
			} 
			return MessageBuilder.getXmlError(ErrorCodes.FatalException);
		}

		/// <summary>
		/// Deletes a file from the file system.
		/// </summary>
		/// <param name="commandinfo">Command Information</param>
		/// <returns>Returns an XML object indicating whether the deletion was successfull</returns>
		public XmlDocument FileDelete(CommandInfo commandinfo)
		{
			if (commandinfo is BrowserInfo)
			{
				if (IsAuthenticated(commandInfo) && IsAuthorized(commandInfo))
				{
					BrowserInfo info = (commandinfo as BrowserInfo);
					// The initial value is always overwritten by one of the two branches below.
					ErrorCodes Response = ErrorCodes.AccessDenied;
					if (SettingsInfo.UseAuthentication) 
					{
						string folderName = info.FolderName;
						folderName = commandInfo.UserInformation.RootFolder.FolderName + folderName;
						// The authenticated branch also passes the user's hash to the storage
						// layer.
						Response = fCMS.Storage.FileHelper.DeleteFile(info.FileName, folderName, commandInfo.UserInformation.HashCode);
					} 
					else 
					{
						Response = fCMS.Storage.FileHelper.DeleteFile(info.FileName, info.FolderName);
					}
					
					if (Response == ErrorCodes.Success)
					{
						// The success message carries an empty FileItemInfo, not the deleted
						// file's name.
						return MessageBuilder.getOkItemDeleted(new FileItemInfo());
					}
					return MessageBuilder.getXmlError(Response);
				}
				return MessageBuilder.getXmlError(ErrorCodes.AccessDenied);
			}
			return MessageBuilder.getXmlError(ErrorCodes.FatalException);
		}

		/// <summary>
		/// Creates a new folder. 
		/// </summary>
		/// <param name="commandinfo">Command Information</param>
		/// <returns>Returns an XML object indicating whether the operation was successful.</returns>
		public XmlDocument FolderCreate (CommandInfo commandinfo)
		{
			if (commandinfo is BrowserInfo)
			{
				if (IsAuthenticated(commandInfo) && IsAuthorized(commandInfo))
				{
					BrowserInfo info = (commandinfo as BrowserInfo);
					ErrorCodes Response = ErrorCodes.AccessDenied;
					if (SettingsInfo.UseAuthentication) 
					{
						string folderName = info.FolderName;
						folderName = commandInfo.UserInformation.RootFolder.FolderName + folderName;
						Response =  fCMS.Storage.FileHelper.CreateFolder(folderName, commandInfo.UserInformation.HashCode);
					} 
					else 
					{
						Response =  fCMS.Storage.FileHelper.CreateFolder(info.FolderName);
					}

					if (Response == ErrorCodes.Success)
					{
						// The folder is reported by the name as requested, without the root
						// prefix.
						return MessageBuilder.getOkFolderCreated(new FolderItemInfo(info.FolderName));
					}
					return MessageBuilder.getXmlError(Response);
				}
				return MessageBuilder.getXmlError(ErrorCodes.AccessDenied);
			}
			return MessageBuilder.getXmlError(ErrorCodes.FatalException);
		}

		/// <summary>
		/// Deletes a folder from the file system.
		/// </summary>
		/// <param name="commandinfo">Command Information</param>
		/// <returns>Returns an XML object indicating whether the deletion was successful.</returns>
		public XmlDocument FolderDelete (CommandInfo commandinfo)
		{
			if (commandinfo is BrowserInfo)
			{
				if (IsAuthenticated(commandInfo) && IsAuthorized(commandInfo))
				{
					BrowserInfo info = (commandinfo as BrowserInfo);
					ErrorCodes Response = ErrorCodes.AccessDenied;
					
					if (SettingsInfo.UseAuthentication) 
					{
						string folderName = info.FolderName;
						folderName = commandInfo.UserInformation.RootFolder.FolderName + folderName;
						Response = fCMS.Storage.FileHelper.DeleteFolder(folderName, commandInfo.UserInformation.HashCode);
					} 
					else 
					{
						Response = fCMS.Storage.FileHelper.DeleteFolder(info.FolderName);
					}

					if (Response == ErrorCodes.Success)
					{
						return MessageBuilder.getOkItemDeleted(new FolderItemInfo());
					}
					return MessageBuilder.getXmlError(Response);
				}
				return MessageBuilder.getXmlError(ErrorCodes.AccessDenied);
			}
			return MessageBuilder.getXmlError(ErrorCodes.FatalException);
		}

		/// <summary>
		/// Uploads a file to a specified destination.
		/// </summary>
		/// <param name="commandinfo">Command Information.</param>
		/// <returns>Returns an XML object indicating whether the operation was successfull or error code if not.</returns>
		public XmlDocument FileUpload (CommandInfo commandinfo)
		{
			if (commandinfo is BrowserInfo)
			{
				// Unlike the other browser actions, this path calls only IsAuthenticated before
				// saving.
				if (IsAuthenticated(commandInfo))
				{
					BrowserInfo info = (commandinfo as BrowserInfo);
					ErrorCodes Response = ErrorCodes.AccessDenied;
					
					if (SettingsInfo.UseAuthentication) 
					{
						Response = fCMS.Storage.FileHelper.SaveFile(commandInfo, commandInfo.UserInformation.HashCode);
					} 
					else 
					{
						Response = fCMS.Storage.FileHelper.SaveFile(commandInfo);
					}

					if (Response == ErrorCodes.Success)
					{
						string fileName = info.FileName;
						// Seek throws for a non-seekable stream. The int cast overflows for
						// streams longer than 2,147,483,647 bytes.
						info.FileStream.Seek(0, System.IO.SeekOrigin.Begin);
						int fileSize = (int)info.FileStream.Length;
						return MessageBuilder.getFileUploaded(new FileItemInfo(fileName, fileSize));
					}
					// Upload failures use the upload-specific error message; a non-browser command
					// still gets the plain error.
					return MessageBuilder.getUploadXmlError(Response);
				}
				return MessageBuilder.getUploadXmlError(ErrorCodes.AccessDenied);
			}
			return MessageBuilder.getXmlError(ErrorCodes.FatalException);
		}

		/// <summary>
		/// Logs in the user.
		/// </summary>
		/// <param name="commandinfo">Command Information.</param>
		/// <returns>Returns an XML object indicating whether the login was successfull.</returns>
		public XmlDocument LogInUser(CommandInfo commandinfo)
		{
			// The type check and every read here use the stored commandInfo, which ExecuteCommand
			// assigns before dispatching.
			if (commandInfo is LoginInfo)
			{
				LoginInfo info = (commandInfo as LoginInfo);
				// Permissions are read only after a successful LogIn, so the response built below
				// includes them. UserInformation must be non-null here.
				if (info.UserInformation.LogIn())
				{
					info.UserInformation.ReadPermissions();
					return MessageBuilder.getLoginPermissions(info.UserInformation, info.Request);
				}
				return MessageBuilder.getXmlError(ErrorCodes.NotAuthorized);
			}
			return MessageBuilder.getXmlError(ErrorCodes.FatalException);
		}

		/// <summary>
		/// Logs out the user.
		/// </summary>
		/// <param name="commandinfo">Command Information.</param>
		/// <returns>Returns an XML object indicating whether the log out was successfull.</returns>
		public XmlDocument LogOutUser(CommandInfo commandinfo)
		{
			if (commandInfo is LoginInfo)
			{
				LoginInfo info		= (commandInfo as LoginInfo);
				// Logging out a user who is not logged in returns NotAuthorized.
				if (info.UserInformation.Logged)
				{
					info.UserInformation.LogOut();
					return MessageBuilder.getLogoutMessage(info.UserInformation);
				}
				return MessageBuilder.getXmlError(ErrorCodes.NotAuthorized);
			}
			return MessageBuilder.getXmlError(ErrorCodes.FatalException);
		}

		/// <summary>
		/// Gets the content of a content xml file.
		/// </summary>
		/// <param name="commandInfo">Command Information.</param>
		/// <returns>Returns an XML object indicating whether the get was successfull.</returns>
		public XmlDocument GetContent(CommandInfo commandInfo)
		{
			if (commandInfo is ContentInfo)
			{
				return ContentHelper.GetContent(commandInfo as ContentInfo);
			}
			return MessageBuilder.getXmlError(ErrorCodes.FatalException);
		}
		
		/// <summary>
		/// Edits the content of a content xml file.
		/// </summary>
		/// <param name="commandInfo">Command Information.</param>
		/// <returns>Returns an XML object indicating whether the edit was successfull.</returns>
		public XmlDocument EditContent(CommandInfo commandInfo)
		{
			if (commandInfo is ContentInfo)
			{
				ContentInfo info = (commandInfo as ContentInfo);
				// With authentication on, editing needs a logged-in session holding EditContent
				// rights. With it off, anyone may edit. GetContent performs no such check.
				if (SettingsInfo.UseAuthentication) 
				{
					if (info.UserInformation != null && info.UserInformation.Logged)
					{
						if (commandInfo.UserInformation.EditContent)
						{
							return ContentHelper.EditContent(info);
						}
						return MessageBuilder.getXmlError(ErrorCodes.NotAuthorized);
					}
					return MessageBuilder.getXmlError(ErrorCodes.NotAuthorized);
				} 
				return ContentHelper.EditContent(info);
			}
			return MessageBuilder.getXmlError(ErrorCodes.FatalException);
		}


		/// <summary>
		/// Executes a previously assigned command.
		/// </summary>
		/// <returns>Returns xml message indicating the status of the operation.</returns>
		public XmlDocument ExecuteCommand()
		{
			// A null command yields MissingCommand. Unknown and any unmapped action both yield
			// UnknownCommand.
			XmlDocument xmlResponse = new XmlDocument();
			if (commandInfo == null)
			{
				xmlResponse = MessageBuilder.getXmlError(ErrorCodes.MissingCommand);
			} 
			else 
			{
				switch(commandInfo.Action)
				{
					case ActionType.FileDelete		: xmlResponse = FileDelete(commandInfo); break;
					case ActionType.FileUpload		: xmlResponse = FileUpload(commandInfo); break;
					case ActionType.FolderCreate	: xmlResponse = FolderCreate(commandInfo); break;
					case ActionType.FolderDelete	: xmlResponse = FolderDelete(commandInfo); break;
					case ActionType.FolderList		: xmlResponse = FolderList(commandInfo); break;
					case ActionType.LogIn			: xmlResponse = LogInUser(commandInfo); break;
					case ActionType.LogOut			: xmlResponse = LogOutUser(commandInfo); break;
					case ActionType.GetContent		: xmlResponse = GetContent(commandInfo); break;
					case ActionType.EditContent		: xmlResponse = EditContent(commandInfo); break;
					case ActionType.Unknown			: xmlResponse = MessageBuilder.getXmlError(ErrorCodes.UnknownCommand); break;
					default							: xmlResponse = MessageBuilder.getXmlError(ErrorCodes.UnknownCommand); break;
				}
			}
			return xmlResponse;
		}

		/// <summary>
		/// Executes the command on a CommandInfo object
		/// </summary>
		/// <param name="commandinfo">CommandInfo object to execute</param>
		/// <returns>Returns xml message indicating the status of the operation.</returns>
		public XmlDocument ExecuteCommand(CommandInfo commandinfo)
		{
			// Replaces the stored command, so later calls to the parameterless overload run this
			// one.
			this.commandInfo = commandinfo;
			return ExecuteCommand();
		}

		///<summary>
		/// Gets or sets the action to be perormed.
		///</summary>
		public CommandInfo CommandInfo
		{
			get { return commandInfo; }
			set { commandInfo = value; }
		}

		#endregion
	}
}
