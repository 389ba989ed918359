/*
 * Single page endpoint for a Flash client. Each request starts the licence helper, loads settings
 * and asks a factory for a parser chosen from the request. The parser's type picks a handler.
 * Upload, login, browse and content handlers run a command through CommandHelper and send its XML
 * reply, while redirect and about write generated content. A null parser gets a NoLicense XML
 * error.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Xml;
using System.IO;
using fCMS.Messages;
using fCMS.Parsers;
using fCMS.Storage;
using fCMS.Commands;
using fCMS.Security;
using fCMS.Session;
using fCMS.Settings;
using fCMS.Licencing;

namespace fCMS.Web
{
	/// <summary>
	/// Summary description for Index.
	/// </summary>
	public class Index : System.Web.UI.Page
	{
		private void Page_Load(object sender, System.EventArgs e)
		{	
			//start licencing system
			LicenceHelper.Initialize(this,SecurityOptions.fCMS);
			// Settings are read on each load from the page's physical folder, before any parser or
			// command uses SettingsInfo.
			SettingsInfo.ReadSettings(this.Server.MapPath("."));
            
			// A null parser is reported as a missing licence, not as a bad request.
			FlashBaseParser parser = ParserFactory.CreateParser(Request);
			if(parser != null)
			{
				if(parser is FlashUploadParser)
				{
					DoUpload(parser as FlashUploadParser);
				}
				else if(parser is FlashLoginParser)
				{
					DoLogin(parser as FlashLoginParser);
				}
				else if (parser is FlashBrowseParser)
				{
					DoBrowse(parser as FlashBrowseParser);
				}
				else if(parser is FlashContentParser)
				{
					DoContent(parser as FlashContentParser);
				}
				else if(parser is FlashRedirectParser)
				{
					DoRedirect(parser as FlashRedirectParser);
				}
				else if(parser is FlashAboutParser)
				{
					DoAbout(parser as FlashAboutParser);
				}
			}
			else
			{
				XmlDocument xmlDoc =  MessageBuilder.getXmlError(ErrorCodes.NoLicense);
				Response.ContentType = "text/xml";
				Response.AddHeader("Content-type","text/xml");
				Response.Write(xmlDoc.InnerXml);
			}
			// Ending the response stops ASP.NET from rendering page markup after the handler's
			// output.
			Response.End();
		}

		#region Handlers
		protected void DoUpload(FlashUploadParser parser)
		{
			XmlDocument xmlDoc = new XmlDocument();
			string path = Request.QueryString["path"];
			string sessionId = Request.QueryString["SID"];
			// The checks run in order: missing path, no posted file, blocked extension, then size.
			// Only the first failure is reported.
			if(path==null)
			{
				xmlDoc = MessageBuilder.getUploadXmlError(ErrorCodes.ErrorOpenningDir);
			}
			else if(Request.Files.Count==0)
			{
				xmlDoc = MessageBuilder.getUploadXmlError(ErrorCodes.EmptyFilename);
			}
			else
			{
				// Only the first posted file is handled, and any others are ignored.
				HttpPostedFile file =  Request.Files[0];
				if(SettingsInfo.IsExtensionAllowed(file.FileName))
				{
					if(SettingsInfo.IsFileSizeAllowed((int)file.InputStream.Length))
					{
                        // A missing SID becomes an empty string, so the parser gets a non-null
                        // hash code.
                        if(sessionId==null) sessionId = string.Empty;
						parser.QueryString = path;
						parser.HashCode = sessionId;
						parser.FileName = file.FileName;
						BrowserInfo bInfo = parser.ParseQuery();
						// The posted stream is attached after ParseQuery, so the command can save
						// its bytes.
						bInfo.FileStream = file.InputStream;
						CommandHelper ch = new CommandHelper(bInfo);						
						xmlDoc = ch.ExecuteCommand();
					}
					else
					{
						xmlDoc = MessageBuilder.getUploadXmlError(ErrorCodes.FileSizeOverflow);
					}
				}
				else
				{
					xmlDoc = MessageBuilder.getUploadXmlError(ErrorCodes.ExtensionBlocked);
				}
			}
            // The fb element's status becomes the HTTP status code, and its errorMsg is sent as
            // plain text. A missing node or a non-numeric status throws here.
            Response.StatusCode = Convert.ToInt32(xmlDoc.SelectSingleNode("//fb").SelectSingleNode("@status").InnerText);
			Response.AddHeader("Content-type","text/plain");			
			Response.ContentType = "text/plain";
			Response.Write(xmlDoc.SelectSingleNode("//fb").SelectSingleNode("@errorMsg").InnerText);
		}

		protected void DoLogin(FlashLoginParser parser)
		{
            LoginInfo lInfo = parser.ParseStream( Request.InputStream);
			CommandHelper ch = new CommandHelper(lInfo);
			lInfo.Request = Request;
            lInfo.UserInformation = SessionHelper.UpdateUser(lInfo.UserInformation, Session.SessionID);
			XmlDocument xmlDoc = ch.ExecuteCommand() ;
            // UpdateUser runs again after execution, so it receives the user as the login command
            // left it, keyed by this session's id.
            lInfo.UserInformation = SessionHelper.UpdateUser(lInfo.UserInformation, Session.SessionID);
			Response.ContentType = "text/xml";
			Response.AddHeader("Content-type","text/xml");
			Response.Write(xmlDoc.InnerXml);
		}

		protected void DoBrowse(FlashBrowseParser parser)
		{
            // Browse and content requests read their command from the request body, whereas
            // uploads take theirs from the query string.
            CommandInfo inf = parser.ParseStream(Request.InputStream);
            CommandHelper ch = new CommandHelper(inf);
            XmlDocument xmlDoc = ch.ExecuteCommand();
			Response.ContentType = "text/xml";
			Response.AddHeader("Content-type","text/xml");
			Response.Write(xmlDoc.InnerXml);
		}

		protected void DoContent(FlashContentParser parser)
		{
			CommandInfo inf = parser.ParseStream(Request.InputStream);
			CommandHelper ch = new CommandHelper(inf);
			XmlDocument xmlDoc =  ch.ExecuteCommand();
			Response.ContentType = "text/xml";
			Response.AddHeader("Content-type","text/xml");
			Response.Write(xmlDoc.InnerXml);	
		}

		protected void DoRedirect(FlashRedirectParser parser)
		{
			// The movie value is passed as is, so a missing parameter leaves MovieUrl null.
			string movieUrl = Request.QueryString["movie"];
			parser.MovieUrl = movieUrl;
			Response.Write(parser.GenerateContent());
		}

		protected void DoAbout(FlashAboutParser parser)
		{
			Response.Write(parser.GenerateContent());	
		}
		#endregion

		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent wires Page_Load to the Load event. Without that call, the page would
		/// write no reply.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Windows Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
