/*
 * Builds the XML replies sent back to the Flash client. Each method assembles a single fb element
 * as a string, with a status attribute and a few data attributes, then parses it with LoadXml so
 * the caller gets an XmlDocument. Names, paths and error messages go through EscapeAttribute; a
 * string that still produced malformed XML would make LoadXml throw. Error text comes from
 * SettingsInfo through getErrorMessage.
 */
using System.Xml;
using System.Web;

using fCMS.Settings;
using fCMS.Storage;
using fCMS.Security;

namespace fCMS.Messages
{
	/// <summary>
	/// Summary description for MessageBuilder.
	/// </summary>
	public class MessageBuilder
	{
		private MessageBuilder()
		{
		}
		
		public static string getErrorMessage(ErrorCodes errorCode)
		{
			return SettingsInfo.GetErrorMessage(errorCode);
		}

		/// <summary>
		/// SecurityElement.Escape replaces &lt;, &gt;, &amp;, double quotes and single quotes with
		/// entities, so a name containing a quote cannot end the attribute early.
		/// </summary>
		private static string EscapeAttribute(string value)
		{
			return System.Security.SecurityElement.Escape(value);
		}

		public static XmlDocument getXmlError(ErrorCodes errorCode)
		{
			XmlDocument err = new XmlDocument();
			string strXmlErr = "<?xml version=\"1.0\"?><fb status=\"error\" errorMsg=\"" + EscapeAttribute(getErrorMessage(errorCode)) + "\"/>";
			err.LoadXml(strXmlErr);
			return err;
		}

		public static XmlDocument getOkFolderCreated(BaseStorageInfo info)
		{
			XmlDocument doc = new XmlDocument();
			string strXml = "<?xml version=\"1.0\"?><fb status=\"ok\" name=\"" + EscapeAttribute(info.Name) + "\"/>";
			doc.LoadXml(strXml);
			return doc;
		}

		public static XmlDocument getOkItemDeleted(BaseStorageInfo info)
		{
			XmlDocument doc = new XmlDocument();
			// Reports the kind of item deleted rather than its name, as the lower-cased
			// StorageType name; for example, File becomes file.
			string strXml = "<?xml version=\"1.0\"?><fb status=\"ok\" deleted=\"" + info.Type.ToString().ToLower() + "\"/>";

			doc.LoadXml(strXml);
			return doc;
		}

		/// <summary>
		/// Builds one item child per entry; an empty array gives an fb element with no children.
		/// </summary>
		public static XmlDocument getOkListItems(BaseStorageInfo[] items)
		{
			XmlDocument xml = new XmlDocument();

			string strXml = "<?xml version=\"1.0\"?><fb status=\"ok\">";
			foreach(BaseStorageInfo item in items)
			{
				strXml += "<item type=\"" + item.Type.ToString().ToLower() + "\" name=\"" + EscapeAttribute(item.Name) + "\"";
				// Only file entries carry a size, read after a cast to FileItemInfo.
				if (item.Type == StorageType.File)
					strXml += " size=\"" + ((FileItemInfo)item).Size + "\"";
				strXml += "/>";
			}
			strXml += "</fb>";

			xml.LoadXml(strXml);
			return xml;
		}

		public static XmlDocument getFileUploaded(BaseStorageInfo info)
		{
			XmlDocument doc = new XmlDocument();
			string strXml = "<?xml version=\"1.0\"?><fb status=\"200\" errorMsg=\"" + EscapeAttribute(info.Name) + " was successfully uploaded!\"/>";
			doc.LoadXml(strXml);
			return doc;
		}

		/// <summary>
		/// Puts an HTTP-style status number in the status attribute instead of ok or error. For
		/// example, ExtensionBlocked gives 415, and unlisted codes fall back to 417, the same as
		/// UploadFailed.
		/// </summary>
		public static XmlDocument getUploadXmlError(ErrorCodes errorCode)
		{
			int status = 417;
			switch (errorCode)
			{
				case ErrorCodes.UploadFailed:
					status = 417;
					break;
				case ErrorCodes.FileSizeOverflow:
					status = 406;
					break;
				case ErrorCodes.ExtensionBlocked:
					status = 415;
					break;
				case ErrorCodes.FileExists:
					status = 412;
					break;
				case ErrorCodes.AccessDenied:
					status = 403;
					break;
				case ErrorCodes.NotAuthorized:
					status = 401;
					break;
				default:
					status = 417;
					break;
			}

			XmlDocument err = new XmlDocument();
			string strXmlErr = "<?xml version=\"1.0\"?><fb status=\"" + status.ToString() + "\" errorMsg=\"" + EscapeAttribute(getErrorMessage(errorCode)) + "\"/>";
			err.LoadXml(strXmlErr);
			return err;
		}

		public static XmlDocument getLoginPermissions(UserInfo userInfo, HttpRequest request)
		{
			string nodes = string.Empty;
			string basePath = SettingsInfo.RootFolder;

			foreach(PermissionInfo permission in userInfo.Permissions)
			{
				// These use equality, so only an exact Delete, Upload or Full value grants the
				// right, and Full grants both.
				bool allowDelete = (permission.Permissions == FilePermissions.Delete) || (permission.Permissions == FilePermissions.Full);
				bool allowUpload = (permission.Permissions == FilePermissions.Upload) || (permission.Permissions == FilePermissions.Full);
				bool allowPreview = permission.Preview;

				if (allowDelete || allowUpload || allowPreview)
				{
					string root = basePath + permission.FolderName;
					// Collapses doubled separators where the root folder and the folder name meet;
					// for example, a root ending in / joined to a name starting with / yields a
					// single /.
					root = root.Replace("//", "/").Replace(@"\\", @"\");
					
					nodes += " root=\"" + EscapeAttribute(root) + "\"" + 
						" allowDelete=\"" + allowDelete.ToString().ToLower() + "\"" + 
						" allowUpload=\"" + allowUpload.ToString().ToLower() + "\"" +
						" allowPreview=\"" + allowPreview.ToString().ToLower() + "\"";
					// One element holds each attribute once, so the first entry that allows anything
					// is the one given.
					break;
				}
			}

			// If no permission allowed anything, nodes stays empty and the reply holds only status
			// and SID.
			XmlDocument doc = new XmlDocument();
			string strXml = "<?xml version=\"1.0\"?><fb status=\"ok\" SID=\"" + userInfo.HashCode + "\"" + nodes + " />";

			doc.LoadXml(strXml);
			return doc;
		}

		public static XmlDocument getLogoutMessage(UserInfo userInfo)
		{
			XmlDocument doc = new XmlDocument();
			string strXml = "<?xml version=\"1.0\"?><fb status=\"ok\" SID=\"" + userInfo.HashCode + "\" />";

			doc.LoadXml(strXml);
			return doc;

		}
	}
}
