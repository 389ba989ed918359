/*
 * Keeps the application settings in static fields shared by the whole process. ReadSettings must
 * run first. It stores the application folder that the three path getters join to their file
 * names, then reads the login flag, root folder, upload extensions and size limit from the
 * config's global element. The two IsAllowed checks use those values, and GetErrorMessage reloads
 * the config file on each call.
 */
using System;
using System.Xml;
using System.Web;
using System.IO;

using fCMS.Licencing;
using fCMS.Messages;

namespace fCMS.Settings
{
	/// <summary>
	/// Holds the application settings read from the configuration file.
	/// </summary>
	public class SettingsInfo
	{
		/// <summary>
		/// These paths begin with a backslash and are appended unchanged, so an application folder
		/// of C:\site gives C:\site\config\config.xml.
		/// </summary>
		public const string ConfigFile = @"\config\config.xml";
		public const string UsersFile = @"\config\users.config";
		public const string DefaultPageName = "index.aspx";
		public const string XmlContent = @"\xmlContent.xml";
		
		private static string rootFolder = "imgRoot";
		private static string[] uploadExtensions = null;
		private static int maxFileSize = 0;
		private static bool recursiveScanning = false;
		private static bool useAuthentication =false;
		private static string appRootFolder = string.Empty;
		private static string rootFullPath=string.Empty;

		private SettingsInfo()
		{
			
		}

		public static string GetConfigXml()
		{			
			return appRootFolder + ConfigFile;
		}

		public static string GetUserXml()
		{
			return appRootFolder + UsersFile;
		}

		public static string GetContentXml()
		{
			return appRootFolder + XmlContent;
		}
		public static void ReadSettings(string AppRootFolder)
		{
			appRootFolder = AppRootFolder;
			XmlDocument doc = new XmlDocument();
			doc.Load(  GetConfigXml() );
			XmlNode globalsNode = doc.SelectSingleNode("//global");
			useAuthentication = globalsNode.SelectSingleNode("@requireLogin").InnerXml.ToUpper() == "TRUE";
			
			rootFolder = globalsNode.SelectSingleNode("root").InnerXml;             
			// Forward slashes become backslashes. A root that starts with .. is resolved from the
			// parent of the application folder; any other root goes under it, so images/a becomes
			// the application folder plus \images\a.
			rootFullPath = rootFolder.Replace("/","\\");
			if (rootFullPath.StartsWith(".."))
			{
				// root folder is out of the wmodule, 
				// then we should get the root path
				string root = Directory.GetParent(AppRootFolder).FullName;
				rootFullPath = Directory.GetParent(root + rootFullPath).FullName ;
			}
			else
			{
				rootFullPath = AppRootFolder + "\\" + rootFullPath;
			}
						
			string extensionsStr = globalsNode.SelectSingleNode("extensions").InnerXml;
			// Entries are not trimmed, so "jpg, gif" stores " gif", which does not match a plain
			// gif extension. Split never returns null, so the allow-all case applies only before
			// ReadSettings or after the setter sets null.
			uploadExtensions = extensionsStr.Split(','); 			
            
			// A non-numeric maxsize throws here. Zero means no size limit.
			maxFileSize = System.Convert.ToInt32(globalsNode.SelectSingleNode("maxsize").InnerXml);			
		}

		public static bool IsExtensionAllowed(string filename)
		{
			// If upload extensions is null
			// then any file could be uploaded.			
			bool allowed = false;
			if (uploadExtensions == null)
			{
				allowed = true;
			}
			else
			{
				// Only the text after the last dot counts, compared ignoring case: archive.tar.GZ
				// gives GZ, which matches gz. A name without a dot is compared whole.
				string [] parts = filename.Split('.');			
				string ext = parts[parts.Length - 1];
								
				foreach (string s in uploadExtensions)
				{
					if ( s.ToUpper() == ext.ToUpper() )
					{				
						allowed = true;
						break;
					}
				}// foreach extension
			}// else
			return allowed;
		}// IsExtensionAllowed()

		public static bool IsFileSizeAllowed(int size)
		{
			return (size <= maxFileSize) || (maxFileSize == 0);
		}// IsFileSizeAllowed()

		#region ErrorCodes
		public static string GetErrorMessage(ErrorCodes errorCode)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load( GetConfigXml() );
			
			XmlNode errorNode = doc.SelectSingleNode("//errors");
			XmlNode currentError = errorNode.SelectSingleNode("e[@key='" + errorCode + "']");
			if (currentError == null)
			{
				return "The error message could not be found in configuration file";
			}
			return currentError.InnerText;
		}// GetErrorMessage
		#endregion
		
		#region Properties
		public static string RootFolder
		{
			get
			{
				return rootFolder;
			}
			// Setting this leaves RootFullPath as ReadSettings computed it.
			set
			{
				rootFolder = value;
			}
		}// RootFolder

		public static bool RecursiveScanning
		{
			get
			{
				return recursiveScanning;
			}
			set
			{
				recursiveScanning = value;
			}
		}// RecursiveScanning

		public static bool UseAuthentication
		{
			get
			{
				return useAuthentication;
			}
			set
			{
				useAuthentication = value;
			}
		}//UseAuthentication

		public static string[] UploadExtensions
		{
			get
			{
				return uploadExtensions;
			}
			set
			{
				uploadExtensions = value;
			}
		}//UploadExtensions

		public static int MaximumFileSize
		{
			get
			{
				return maxFileSize;
			}
			set
			{
				maxFileSize = value;
			}
		}//MaximumFileSize

		public static string RootFullPath
		{
			get
			{
				return rootFullPath;
			}
		}//RootFullPath
		#endregion
	}
}
