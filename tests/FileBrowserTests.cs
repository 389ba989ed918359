/*
 * Drives the file browser end to end over HTTP against the shared served site. Each test lays out
 * folders and files under the copy's imgRoot on disk, logs in, posts an XML command or a multipart
 * upload, and then checks both the answer and the disk. Every test in the "site" collection shares
 * one Site, and nothing here deletes what a test creates, so each test works in a folder with a
 * name of its own. Items flattens a listing into type:name:size strings, so a whole answer can be
 * compared in one assertion.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xunit;

namespace fCMS.Tests
{
	/// <summary>
	/// The file browser's jobs through the served page, as a logged-in user whose root is the
	/// file browser's root.
	/// </summary>
	[Collection("site")]
	public class FileBrowserTests
	{
		private readonly Site site;
		private readonly HttpClient client;
		/// <summary>
		/// The on-disk folder that the browser's "/" maps to for the admin user; CreatesAFolderOnce
		/// shows "/made" landing at files/made.
		/// </summary>
		private readonly string files;

		public FileBrowserTests(Site site)
		{
			this.site = site;
			client = site.NewClient();
			files = Path.Combine(site.Root, "imgRoot");
		}

		/// <summary>
		/// Logs in again on every call, so each command carries a fresh SID. The attributes are
		/// pasted into the element as they are, so callers must pass quoted XML attribute text.
		/// </summary>
		private async Task<XElement> CommandAsync(string attributes)
		{
			string sid = await site.LogInAsync(client);
			return await site.PostAsync(client, "<fb " + attributes + " SID=\"" + sid + "\"/>");
		}

		private static string[] Items(XElement answer)
		{
			// Status is checked first, so a refused command fails here with its status rather than
			// later on a missing item.
			Assert.Equal("ok", (string)answer.Attribute("status"));
			// Folders carry no size attribute: the (string) cast gives null, and concatenation
			// turns that into nothing, which gives entries such as "dir:sub:".
			return answer.Elements("item").Select(i => i.Attribute("type").Value + ":" + i.Attribute("name").Value + ":" + (string)i.Attribute("size")).ToArray();
		}

		/// <summary>
		/// A null text makes a folder, and any other text writes a file. File.WriteAllText needs
		/// the parent folder to exist, so tests call Make on "list" before "list/a.txt".
		/// </summary>
		private string Make(string path, string text = null)
		{
			string full = Path.Combine(files, path);
			if (text == null)
				Directory.CreateDirectory(full);
			else
				File.WriteAllText(full, text);
			return full;
		}

		[Fact]
		public async Task ListsAFolder()
		{
			Make("list");
			Make("list/sub");
			Make("list/a.txt", "abc");
			Make("list/b.jpg", "12");
			Make("list/c.doc", "no");
			// The filter "jpg,txt" keeps c.doc out. Sizes are byte counts, so "12" gives 2 and
			// "abc" gives 3.
			string[] items = Items(await CommandAsync("action=\"getFoldersAndFiles\" folder=\"/list\" filter=\"jpg,txt\""));
			// The expected order lists folders first and then files in the filter's extension
			// order, jpg before txt.
			Assert.Equal(new[] { "dir:sub:", "file:b.jpg:2", "file:a.txt:3" }, items);
		}

		[Fact]
		public async Task ListsAFolderAndAllBelowIt()
		{
			Make("tree");
			Make("tree/sub");
			Make("tree/sub/inner.txt", "1");
			Make("tree/top.txt", "22");
			// With get="all", files in subfolders are listed too.
			string[] items = Items(await CommandAsync("action=\"getFoldersAndFiles\" folder=\"/tree\" filter=\"txt\" get=\"all\""));
			Assert.Equal(3, items.Length);
			// The folder entry is checked only by its type and its ending, so any text before
			// "sub" in its name passes.
			Assert.StartsWith("dir:", items[0]);
			Assert.EndsWith("sub:", items[0]);
			Assert.Equal(new[] { "file:inner.txt:1", "file:top.txt:2" }, items.Skip(1));
		}

		[Fact]
		public async Task CreatesAFolderOnce()
		{
			XElement answer = await CommandAsync("action=\"createDir\" folder=\"/made\"");
			Assert.Equal("ok", (string)answer.Attribute("status"));
			Assert.Equal("/made", (string)answer.Attribute("name"));
			Assert.True(Directory.Exists(Path.Combine(files, "made")));
			answer = await CommandAsync("action=\"createDir\" folder=\"/made\"");
			// A second createDir on the same path answers with the DirAlreadyExists message
			// instead of succeeding silently.
			Assert.Equal(site.Message("DirAlreadyExists"), (string)answer.Attribute("errorMsg"));
		}

		[Fact]
		public async Task DeletesAFile()
		{
			string file = Make("gone.txt", "x");
			Make("other");
			// "../gone.txt" seen from /other would name gone.txt in the root, which is inside the
			// browser's root, yet the request is still refused. A ".." in a file name is therefore
			// denied no matter where it leads.
			XElement answer = await CommandAsync("action=\"delete\" filename=\"../gone.txt\" folder=\"/other\"");
			Assert.Equal(site.Message("AccessDenied"), (string)answer.Attribute("errorMsg"));
			answer = await CommandAsync("action=\"delete\" filename=\"gone.txt\" folder=\"/\"");
			Assert.Equal("file", (string)answer.Attribute("deleted"));
			Assert.False(File.Exists(file));
		}

		[Fact]
		public async Task DeletesAnEmptyFolderOnly()
		{
			string empty = Make("empty");
			string full = Make("full");
			Make("full/kept.txt", "x");
			// With no filename, delete acts on the folder itself.
			XElement answer = await CommandAsync("action=\"delete\" folder=\"/empty\"");
			Assert.Equal("folder", (string)answer.Attribute("deleted"));
			Assert.False(Directory.Exists(empty));
			// A folder that still holds a file is refused with DirNotEmpty and stays on disk.
			answer = await CommandAsync("action=\"delete\" folder=\"/full\"");
			Assert.Equal(site.Message("DirNotEmpty"), (string)answer.Attribute("errorMsg"));
			Assert.True(Directory.Exists(full));
		}

		/// <summary>
		/// Uploads go as multipart, with the bytes in the "Filedata" field and the path and SID in
		/// the query string. The client is a parameter so that a caller can send without the
		/// logged-in session's cookie.
		/// </summary>
		private async Task<HttpResponseMessage> UploadAsync(HttpClient uploader, string query, string name, byte[] data)
		{
			var form = new MultipartFormDataContent();
			form.Add(new ByteArrayContent(data), "Filedata", name);
			return await uploader.PostAsync(site.Address + "?" + query, form);
		}

		/// <summary>
		/// A refused upload answers with an HTTP status and a body that is exactly the config's
		/// message text, not XML.
		/// </summary>
		private async Task AssertRefusedAsync(HttpResponseMessage answer, HttpStatusCode status, string key)
		{
			Assert.Equal(status, answer.StatusCode);
			Assert.Equal(site.Message(key), await answer.Content.ReadAsStringAsync());
		}

		[Fact]
		public async Task UploadsAFile()
		{
			Make("up");
			string sid = await site.LogInAsync(client);
			// The bytes include 0 and 255, so the upload must store binary data unchanged.
			byte[] data = { 1, 2, 3, 0, 255 };
			HttpResponseMessage answer = await UploadAsync(client, "path=/up/&SID=" + sid, "sent.txt", data);
			Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
			Assert.Equal("sent.txt was successfully uploaded!", await answer.Content.ReadAsStringAsync());
			Assert.Equal(data, File.ReadAllBytes(Path.Combine(files, "up", "sent.txt")));
		}

		[Fact]
		public async Task RefusesUploads()
		{
			Make("refused");
			Make("refused/there.txt", "old");
			string sid = await site.LogInAsync(client);
			string query = "path=/refused/&SID=" + sid;
			// The oversize case sends exactly maxsize + 1 bytes, so maxsize in the config must be
			// above zero: UploadSettingsAreApplied shows that 0 lifts the limit.
			int maxsize = int.Parse(XDocument.Load(Path.Combine(site.Root, "config", "config.xml")).Descendants("maxsize").Single().Value);
			await AssertRefusedAsync(await UploadAsync(client, query, "there.txt", new byte[] { 1 }), HttpStatusCode.PreconditionFailed, "FileExists");
			// The refused upload leaves the existing file's contents in place.
			Assert.Equal("old", File.ReadAllText(Path.Combine(files, "refused", "there.txt")));
			await AssertRefusedAsync(await UploadAsync(client, query, "run.exe", new byte[] { 1 }), HttpStatusCode.UnsupportedMediaType, "ExtensionBlocked");
			await AssertRefusedAsync(await UploadAsync(client, query, "big.txt", new byte[maxsize + 1]), HttpStatusCode.NotAcceptable, "FileSizeOverflow");
			// A new client has no session cookie and a bogus SID, so the upload is refused with
			// 403.
			await AssertRefusedAsync(await UploadAsync(site.NewClient(), "path=/refused/&SID=bogus", "anon.txt", new byte[] { 1 }), HttpStatusCode.Forbidden, "AccessDenied");
			await AssertRefusedAsync(await UploadAsync(client, "path=/refused/&SID=" + sid, "../above.txt", new byte[] { 1 }), HttpStatusCode.Forbidden, "AccessDenied");
			Assert.False(File.Exists(Path.Combine(files, "above.txt")));
			// Only there.txt remains in the folder, which shows that no refused upload left a file
			// behind.
			Assert.Equal(new[] { "there.txt" }, Directory.GetFiles(Path.Combine(files, "refused")).Select(Path.GetFileName));
		}
	}
}
