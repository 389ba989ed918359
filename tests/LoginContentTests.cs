/*
 * Covers login, logout, content editing and content reading over HTTP against the shared served
 * site. ListAsync serves as a probe of whether an SID is still accepted. Content tests first
 * overwrite xmlContent.xml, because the store is shared with other tests, and then compare it as
 * unformatted XML.
 */
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;
using fCMS.Licencing;
using Xunit;

namespace fCMS.Tests
{
	/// <summary>
	/// Log in, log out and the site's content through the served page.
	/// </summary>
	[Collection("site")]
	public class LoginContentTests
	{
		private readonly Site site;
		private readonly HttpClient client;
		private readonly string store;

		public LoginContentTests(Site site)
		{
			this.site = site;
			client = site.NewClient();
			store = Path.Combine(site.Root, "xmlContent.xml");
		}

		private Task<XElement> ListAsync(string sid)
		{
			return site.PostAsync(client, "<fb action=\"getFoldersAndFiles\" folder=\"/\" filter=\"txt\" SID=\"" + sid + "\"/>");
		}

		private Task<XElement> EditAsync(string sid, string sections)
		{
			return site.PostAsync(client, "<content action=\"edit\" SID=\"" + sid + "\">" + sections + "</content>");
		}

		/// <summary>
		/// Joins the store's top-level sections without formatting, so they can be compared as one
		/// exact string.
		/// </summary>
		private string Stored()
		{
			return string.Concat(XDocument.Load(store).Root.Elements().Select(e => e.ToString(SaveOptions.DisableFormatting)));
		}

		[Fact]
		public async Task LogsIn()
		{
			XElement wrong = await site.PostAsync(client, "<fb action=\"login\" username=\"admin\" password=\"wrong\"/>");
			// A wrong password answers with NotAuthorized, while a listing without an SID answers
			// with AccessDenied.
			Assert.Equal(site.Message("NotAuthorized"), (string)wrong.Attribute("errorMsg"));
			Assert.Equal(site.Message("AccessDenied"), (string)(await ListAsync("")).Attribute("errorMsg"));

			XElement answer = await site.PostAsync(client, "<fb action=\"login\" username=\"admin\" password=\"admin\"/>");
			Assert.Equal("ok", (string)answer.Attribute("status"));
			Assert.Equal("imgRoot/", (string)answer.Attribute("root"));
			foreach (string allow in new[] { "allowDelete", "allowUpload", "allowPreview" })
				Assert.Equal("true", (string)answer.Attribute(allow));
			Assert.Equal("ok", (string)(await ListAsync((string)answer.Attribute("SID"))).Attribute("status"));
			// Even after a successful login, with the session cookie in the client, an empty SID
			// is still refused.
			Assert.Equal(site.Message("AccessDenied"), (string)(await ListAsync("")).Attribute("errorMsg"));
		}

		[Fact]
		public async Task LogsOut()
		{
			string sid = await site.LogInAsync(client);
			XElement answer = await site.PostAsync(client, "<fb action=\"logout\" SID=\"" + sid + "\"/>");
			Assert.Equal("ok", (string)answer.Attribute("status"));
			// Logout echoes the SID, after which that SID is refused, and a second logout answers
			// with NotAuthorized.
			Assert.Equal(sid, (string)answer.Attribute("SID"));
			Assert.Equal(site.Message("AccessDenied"), (string)(await ListAsync(sid)).Attribute("errorMsg"));
			answer = await site.PostAsync(client, "<fb action=\"logout\" SID=\"" + sid + "\"/>");
			Assert.Equal(site.Message("NotAuthorized"), (string)answer.Attribute("errorMsg"));
		}

		[Fact]
		public async Task EditsContent()
		{
			// The store is reset first, because the shared site keeps whatever earlier tests
			// wrote.
			File.WriteAllText(store, "<content/>");
			string sid = await site.LogInAsync(client);
			XElement answer = await EditAsync(sid, "<news><field path=\"headline\"><page n=\"1\">Hello</page></field></news>");
			Assert.Equal("<fb status=\"ok\" />", answer.ToString());
			Assert.Equal("<news><field path=\"headline\"><page n=\"1\">Hello</page></field></news>", Stored());

			await EditAsync(sid, "<news><field path=\"headline\"><page n=\"2\">Two</page></field></news><site><field path=\"title\"><page n=\"1\">T</page></field></site>");
			// Page 2 joins page 1 in the existing field, and the new site section is stored ahead
			// of the existing news section.
			Assert.Equal("<site><field path=\"title\"><page n=\"1\">T</page></field></site>" +
				"<news><field path=\"headline\"><page n=\"1\">Hello</page><page n=\"2\">Two</page></field></news>", Stored());

			// An empty page 1 removes "Hello" while the other sections stay.
			await EditAsync(sid, "<news><field path=\"headline\"><page n=\"1\"></page></field></news>");
			string edited = File.ReadAllText(store);
			Assert.DoesNotContain("Hello", edited);
			Assert.Contains("Two", edited);
			Assert.Contains("title", edited);

			await site.PostAsync(client, "<fb action=\"logout\" SID=\"" + sid + "\"/>");
			answer = await EditAsync(sid, "<news><field path=\"headline\"><page n=\"3\">Late</page></field></news>");
			// Edits after logout, or with no SID, are refused with NotAuthorized, not
			// AccessDenied, and the store stays exactly as it was.
			Assert.Equal(site.Message("NotAuthorized"), (string)answer.Attribute("errorMsg"));
			answer = await EditAsync("", "<news><field path=\"headline\"><page n=\"3\">Late</page></field></news>");
			Assert.Equal(site.Message("NotAuthorized"), (string)answer.Attribute("errorMsg"));
			Assert.Equal(edited, File.ReadAllText(store));
		}

		[Fact]
		public async Task GetsContent()
		{
			const string content = "<content><news><field path=\"headline\"><page n=\"1\">H</page></field></news>" +
				"<site><field path=\"title\"><page n=\"1\">T</page></field><field path=\"footer\"><page n=\"1\">F</page></field></site></content>";
			File.WriteAllText(store, content);
			// Names are separated by "|-|". Each field that is found comes back inside its own
			// section, and an unknown name comes back as an empty field under a "type" element.
			XElement answer = await site.PostAsync(client, "<content action=\"get\" path=\"headline|-|title|-|nosuch\"/>");
			Assert.Equal("<content><news><field path=\"headline\"><page n=\"1\">H</page></field></news>" +
				"<site><field path=\"title\"><page n=\"1\">T</page></field></site><type><field path=\"nosuch\" /></type></content>",
				answer.ToString(SaveOptions.DisableFormatting));
			answer = await site.PostAsync(client, "<content action=\"get\"/>");
			// Without a path, the whole store comes back.
			Assert.Equal(XElement.Parse(content).ToString(), answer.ToString());
		}

		[Fact]
		public async Task AKeyThatIsNotValidIsSkipped()
		{
			string key = Path.Combine(site.Root, "junk.key");
			// A key file with text that is not a licence sits in the site root. LicenceKey reports
			// it as not valid, and listings still answer "ok".
			File.WriteAllText(key, "not a licence key");
			try
			{
				Assert.False(new LicenceKey(key).IsValid);
				Assert.Equal("ok", (string)(await ListAsync(await site.LogInAsync(client))).Attribute("status"));
			}
			finally
			{
				File.Delete(key);
			}
		}
	}
}
