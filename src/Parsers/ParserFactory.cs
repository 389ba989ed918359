/*
 * Picks the parser for an HTTP request and then checks the licence. Any query string leads to the
 * redirect, about or upload parser. Otherwise the body is read as XML: a LOGIN or LOGOUT action on
 * the root goes to the login parser, a content element anywhere goes to the content parser, and
 * everything else, including an unreadable body, goes to the browse parser. Only the about parser
 * skips the licence check.
 */
using System;
using System.Web;
using System.IO;
using System.Xml;

using fCMS.Licencing;

namespace fCMS.Parsers
{
	/// <summary>
	/// Creates the parser that matches an incoming request.
	/// </summary>
	public class ParserFactory
	{
		private ParserFactory()
		{
		}

		public static FlashBaseParser CreateParser(HttpRequest Request)
		{
			FlashBaseParser parser = null;
						
			if (Request.QueryString.Count > 0)
			{
				if (Request.QueryString["movie"] != null )
				{
					parser = new FlashRedirectParser();
				}
				else if (Request.QueryString["display"] == "about")
				{
					parser = new FlashAboutParser();
				}
				else
				{
					parser = new FlashUploadParser();
				}
			}
			else
			{
				XmlDocument doc = new XmlDocument();
				try
				{
					doc.Load( Request.InputStream );
					if (doc.DocumentElement.SelectSingleNode("@action") != null)
					{
						string action = string.Empty;						
						// Load has consumed the body, so it is rewound to let the chosen parser
						// read it again from the start.
						Request.InputStream.Seek(0, SeekOrigin.Begin);
						action = doc.DocumentElement.SelectSingleNode("@action").InnerText;
						if (action.ToUpper() == "LOGIN" || action.ToUpper() == "LOGOUT")
						{
							parser = new FlashLoginParser();
						}
					}
					if (parser == null)
					{
						XmlNode root = doc.SelectSingleNode("//content");
						if (root != null)
						{
							Request.InputStream.Seek(0 , SeekOrigin.Begin);
							parser = new FlashContentParser();
						}
					}
					
				}
				catch 
				{
					parser = new FlashBrowseParser();
				}
				finally
				{
					if (parser == null)
					{
						parser = new FlashBrowseParser();
					}
				}
			}// if querystring.Count
			
			if (parser is FlashAboutParser)
			{
				return parser;
			}
			
			// before return the parser object we should validate the licence.
			if (LicenceHelper.HasValidLicences)
			{
				if (LicenceHelper.fCMSEnabled)
				{
					return parser;
				}
				else
				{
					// Without the content feature, a file-browser licence still allows every
					// parser except the content one.
					if (LicenceHelper.FileBrowserEnabled)
					{
						if (parser is FlashContentParser)
						{
							return null;
						}
						return parser;
					}
					else
					{
						return null;
					}
				}
			}
			else
			{
				return null;
			}
		}//CreateParser
		
	}// ParserFactory
}// namespace fCMS.Parsers
