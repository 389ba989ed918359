/*
 * Checks what the page itself serves over HTTP: the about box, the movie redirect and the refusal
 * of an unknown command.
 */
using System.Threading.Tasks;
using System.Xml.Linq;
using Xunit;

namespace fCMS.Tests
{
	/// <summary>
	/// The page's own jobs: the about box, the redirect to the movie and the answer to an unknown command.
	/// </summary>
	[Collection("site")]
	public class SiteTests
	{
		private readonly Site site;

		public SiteTests(Site site)
		{
			this.site = site;
		}

		[Fact]
		public async Task AboutBoxShowsTheBackEndAndItsUsers()
		{
			string page = await site.NewClient().GetStringAsync(site.Address + "?display=about");
			string version = typeof(fCMS.Parsers.FlashAboutParser).Assembly.GetName().Version.ToString();
			// Carriage returns are stripped so that the cell layout matches whatever the line
			// endings are.
			Assert.Contains("back-end version</td>\n\t\t\t\t<td align=\"center\">" + version + "</td>", page.Replace("\r", ""));
			Assert.Contains("Users online", page);
		}

		[Fact]
		public async Task MovieSendsTheBrowserOnToTheMovie()
		{
			// The movie URL arrives percent-encoded in the query. The page decodes it, then
			// HTML-encodes it, so "&" becomes "&amp;" in both the refresh meta tag and the link.
			string page = await site.NewClient().GetStringAsync(site.Address + "?movie=movie.swf%3Fa%3D1%26b%3D2");
			Assert.Contains("<meta http-equiv=\"refresh\" content=\"0;url=movie.swf?a=1&amp;b=2\" />", page);
			Assert.Contains("<a href=\"movie.swf?a=1&amp;b=2\">", page);
		}

		[Fact]
		public async Task UnknownCommandIsRefused()
		{
			XElement answer = await site.PostAsync(site.NewClient(), "<fb action=\"rename\"/>");
			Assert.Equal("error", (string)answer.Attribute("status"));
			// An unknown action answers with status "error" and the UnknownCommand message from
			// config.xml.
			Assert.Equal(site.Message("UnknownCommand"), (string)answer.Attribute("errorMsg"));
		}
	}
}
