/*
 * Checks the file browser's rules in-process by calling FileHelper, SettingsInfo, SessionHelper,
 * MessageBuilder and CommandHelper directly, without the served page. xUnit builds a new instance
 * for each test, so each test gets its own copy of the site, and Dispose deletes it. The
 * constructor plants outside.txt and outdir beside imgRoot, one level above the browser's root,
 * and then loads the copy's settings. Commands go through CommandHelper as BrowserInfo objects,
 * and their answers are compared as exact XML strings with what MessageBuilder builds for the
 * expected error.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using fCMS.Commands;
using fCMS.Messages;
using fCMS.Security;
using fCMS.Session;
using fCMS.Settings;
using fCMS.Storage;
using Xunit;

namespace fCMS.Tests
{
	/// <summary>
	/// The rules the file browser's jobs rest on, in-process on a temporary copy of the site.
	/// </summary>
	public class FileRulesTests : IDisposable
	{
		private readonly string root = Site.CopyWeb();
		private readonly string files;

		public FileRulesTests()
		{
			files = Path.Combine(root, "imgRoot");
			// outside.txt and outdir sit in the site root, above imgRoot. They are what the escape
			// names try to reach, delete or write beside.
			File.WriteAllText(Path.Combine(root, "outside.txt"), "kept");
			Directory.CreateDirectory(Path.Combine(root, "outdir"));
			SettingsInfo.ReadSettings(root);
		}

		public void Dispose()
		{
			Directory.Delete(root, true);
		}

		private static MemoryStream Upload()
		{
			// A one-byte stream stands for an upload's body. Each call makes a new stream, so no
			// upload receives one that was used before.
			return new MemoryStream(new byte[] { 1 });
		}

		/// <summary>
		/// Folder names that mix "..", forward and back slashes, doubled separators and a "."
		/// segment. Each one is passed as the folder to every helper in
		/// NothingOutsideTheRootIsTouched.
		/// </summary>
		private static readonly string[] escapes = { "..", "/..", "/../", "\\..\\", "//..//..", "\\\\..\\\\..", "/./../" };

		private static UserInfo LogIn(string user, string password)
		{
			// The session key is a new GUID, so sessions from different calls never collide. The
			// returned user's HashCode serves as the SID in later commands.
			UserInfo info = SessionHelper.CreateNewSession(Guid.NewGuid().ToString());
			Assert.True(info.LogIn(user, password));
			info.ReadPermissions();
			return info;
		}

		private static string Run(BrowserInfo command)
		{
			// Returns the root element's OuterXml, so an answer can be compared to an expected
			// error string exactly.
			return new CommandHelper(command).ExecuteCommand().DocumentElement.OuterXml;
		}

		[Fact]
		public void NothingOutsideTheRootIsTouched()
		{
			foreach (string name in escapes)
			{
				foreach (BaseStorageInfo[] items in new[] { FileHelper.ScanDirectory(name, "txt"), FileHelper.ScanDirectories(name, "txt") })
					Assert.DoesNotContain(items ?? new BaseStorageInfo[0], i => i.Name.EndsWith("outside.txt") || i.Name.EndsWith("outdir") || i.Name.EndsWith("imgRoot"));
				// The helper results are not checked one by one. The disk is checked once after
				// the loop, and any call that reached outside would leave a trace there.
				FileHelper.CreateFolder(name + "/made");
				Assert.False(Directory.Exists(Path.Combine(root, "made")), name);
				FileHelper.DeleteFile("outside.txt", name);
				FileHelper.DeleteFolder(name + "/outdir");
				FileHelper.SaveFile(new BrowserInfo("path", "../written.txt", name, "", Upload(), ""));
			}
			// The escape is also tried through the file name, with backslashes, from "/".
			FileHelper.DeleteFile("..\\outside.txt", "/");
			Assert.True(File.Exists(Path.Combine(root, "outside.txt")));
			Assert.True(Directory.Exists(Path.Combine(root, "outdir")));
			Assert.False(File.Exists(Path.Combine(root, "written.txt")));
		}

		[Fact]
		public void TheRootIsNeverDeleted()
		{
			// Only the root's top-level files are removed. The loop then expects CantDeleteRoot,
			// and not another error, for every spelling of the root.
			foreach (string file in Directory.GetFiles(files))
				File.Delete(file);
			string sid = LogIn("admin", "admin").HashCode;
			foreach (string name in new[] { "", "/", "//", "\\", "\\\\", "/./" })
			{
				Assert.Equal(ErrorCodes.CantDeleteRoot, FileHelper.DeleteFolder(name));
				// Each spelling is tried alone and with a leading slash, through the overload that
				// also takes an SID.
				Assert.Equal(ErrorCodes.CantDeleteRoot, FileHelper.DeleteFolder("/" + name, sid));
			}
			Assert.True(Directory.Exists(files));
		}

		[Fact]
		public void GroupPermissionsDecide()
		{
			XmlDocument config = new XmlDocument();
			config.Load(SettingsInfo.GetConfigXml());
			XmlNode group = config.SelectSingleNode("//config/group");
			foreach (string name in new[] { "uploaders", "readers", "writers" })
			{
				XmlElement copy = (XmlElement)group.CloneNode(true);
				copy.SetAttribute("name", name);
				// bool.ToString writes "True" or "False" with a capital letter. Upload is on only
				// for uploaders, and delete is off for all three new groups.
				copy.SelectSingleNode("filebrowser/upload").InnerText = (name == "uploaders").ToString();
				copy.SelectSingleNode("filebrowser/delete").InnerText = "false";
				config.DocumentElement.InsertAfter(copy, group);
			}
			// Uploaders may only read in /keep; writers edit content and have no file browser.
			XmlNode keep = config.SelectSingleNode("//group[@name='uploaders']/filebrowser").CloneNode(true);
			// Uploaders end up with two filebrowser blocks. The cloned one keeps the first group's
			// root and allows upload, while this one limits /keep to reading. Later lines show
			// that permission is decided per folder: an upload to "/" passes and an upload to
			// "/keep" is refused.
			keep.SelectSingleNode("root").InnerText = "/keep";
			keep.SelectSingleNode("upload").InnerText = "false";
			config.SelectSingleNode("//group[@name='uploaders']").AppendChild(keep);
			XmlNode writers = config.SelectSingleNode("//group[@name='writers']");
			writers.RemoveChild(writers.SelectSingleNode("filebrowser"));
			config.Save(SettingsInfo.GetConfigXml());
			File.WriteAllText(SettingsInfo.GetUserXml(), "<users><group name=\"uploaders\"><list><user name=\"up\" password=\"u\"/></list></group>" +
				"<group name=\"readers\"><list><user name=\"read\" password=\"r\"/></list></group>" +
				"<group name=\"writers\"><list><user name=\"write\" password=\"w\"/></list></group></users>");
			Directory.CreateDirectory(Path.Combine(files, "keep"));
			File.WriteAllText(Path.Combine(files, "keep.txt"), "x");
			// Upload errors are built by a different MessageBuilder method and take a different
			// form, so both expected answers are prepared.
			string denied = MessageBuilder.getXmlError(ErrorCodes.AccessDenied).DocumentElement.OuterXml;
			string uploadDenied = MessageBuilder.getUploadXmlError(ErrorCodes.AccessDenied).DocumentElement.OuterXml;

			string up = LogIn("up", "u").HashCode;
			// A successful upload answers with status="200".
			Assert.Contains("status=\"200\"", Run(new BrowserInfo("path", "new.txt", "/", "", Upload(), up)));
			Assert.Equal(denied, Run(new BrowserInfo("delete", "keep.txt", "/", "", up, "")));
			Assert.Equal(denied, Run(new BrowserInfo("delete", "", "/keep", "", up, "")));
			Assert.Equal(denied, Run(new BrowserInfo("createDir", "", "/made", "", up, "")));
			Assert.Equal(uploadDenied, Run(new BrowserInfo("path", "new.txt", "/keep", "", Upload(), up)));

			string writer = LogIn("write", "w").HashCode;
			// Writers have no filebrowser block at all, so even a listing is refused.
			Assert.Equal(denied, Run(new BrowserInfo("getFoldersAndFiles", "", "/", "txt", writer, "")));
			Assert.Equal(denied, Run(new BrowserInfo("delete", "keep.txt", "/", "", writer, "")));

			UserInfo reader = LogIn("read", "r");
			Assert.Contains("name=\"keep.txt\"", Run(new BrowserInfo("getFoldersAndFiles", "", "/", "txt", reader.HashCode, "")));
			Assert.Equal(uploadDenied, Run(new BrowserInfo("path", "other.txt", "/", "", Upload(), reader.HashCode)));

			// A SID that names no session is refused through the page in FileBrowserTests and LoginContentTests.
			reader.LogOut();
			// After LogOut, the old HashCode is refused for both listing and upload.
			Assert.Equal(denied, Run(new BrowserInfo("getFoldersAndFiles", "", "/", "txt", reader.HashCode, "")));
			Assert.Equal(uploadDenied, Run(new BrowserInfo("path", "other.txt", "/", "", Upload(), reader.HashCode)));
			// Only keep.txt and new.txt exist at the end, so none of the refused commands changed
			// the disk.
			Assert.Equal(new[] { "keep.txt", "new.txt" }, Directory.GetFiles(files, "*.txt").Select(Path.GetFileName).OrderBy(n => n));
			Assert.True(Directory.Exists(Path.Combine(files, "keep")));
			Assert.False(Directory.Exists(Path.Combine(files, "made")));
		}

		[Fact]
		public void UploadSettingsAreApplied()
		{
			SettingsInfo.UploadExtensions = new[] { "jpg", "txt" };
			// The extension check ignores case and looks only at the last extension: notes.tar.txt
			// passes and run.txt.exe is refused.
			Assert.True(SettingsInfo.IsExtensionAllowed("photo.JPG"));
			Assert.True(SettingsInfo.IsExtensionAllowed("notes.tar.txt"));
			Assert.False(SettingsInfo.IsExtensionAllowed("run.txt.exe"));
			SettingsInfo.MaximumFileSize = 10;
			// The size limit is inclusive: 10 bytes pass a limit of 10 and 11 bytes fail. A limit
			// of 0 lets any size through.
			Assert.True(SettingsInfo.IsFileSizeAllowed(10));
			Assert.False(SettingsInfo.IsFileSizeAllowed(11));
			SettingsInfo.MaximumFileSize = 0;
			Assert.True(SettingsInfo.IsFileSizeAllowed(int.MaxValue));
		}

		/// <summary>
		/// Each upload error carries a numeric status that matches the HTTP status seen in
		/// RefusesUploads, for example 412 for FileExists and 415 for ExtensionBlocked.
		/// UploadFailed and CantCreateDir share 417.
		/// </summary>
		[Theory]
		[InlineData(ErrorCodes.UploadFailed, "417")]
		[InlineData(ErrorCodes.FileSizeOverflow, "406")]
		[InlineData(ErrorCodes.ExtensionBlocked, "415")]
		[InlineData(ErrorCodes.FileExists, "412")]
		[InlineData(ErrorCodes.AccessDenied, "403")]
		[InlineData(ErrorCodes.NotAuthorized, "401")]
		[InlineData(ErrorCodes.CantCreateDir, "417")]
		public void UploadErrorsCarryTheirStatus(ErrorCodes error, string status)
		{
			XmlElement answer = MessageBuilder.getUploadXmlError(error).DocumentElement;
			Assert.Equal(status, answer.GetAttribute("status"));
			Assert.Equal(SettingsInfo.GetErrorMessage(error), answer.GetAttribute("errorMsg"));
		}
	}
}
