using System.Web;

namespace fCMS.Parsers
{
	/// <summary>
	/// Sends the browser on to the Flash movie. The redirect passes through the back end so the
	/// session starts before the movie loads.
	/// </summary>
	public class FlashRedirectParser : FlashBaseParser
	{
		private const string header = @"<!DOCTYPE html PUBLIC ""-//W3C//DTD XHTML 1.0 Transitional//EN"" ""http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd"">
<html xmlns=""http://www.w3.org/1999/xhtml"">
<head>
<meta http-equiv=""Content-Type"" content=""text/html; charset=iso-8859-1"" />
<meta http-equiv=""refresh"" content=""0;url=";
		private const string middle = @""" /><title>Loading</title>
</head>
<body>
	<p>If the movie does not open, <a href=""";
		private const string footer = @""">follow this link</a>.</p>
</body>
</html>";

		private string movieUrl = string.Empty;

		public FlashRedirectParser() {}

		/// <summary>
		/// Gets or sets the URL of the movie the browser is sent on to.
		/// </summary>
		public string MovieUrl
		{
			get {return movieUrl;}
			set {movieUrl = value;}
		}

		/// <summary>
		/// Returns the HTML page that sends the browser on to <see cref="MovieUrl"/>.
		/// </summary>
		public string GenerateContent()
		{
			string url = HttpUtility.HtmlAttributeEncode(movieUrl);
			return header + url + middle + url + footer;
		}
	}
}
