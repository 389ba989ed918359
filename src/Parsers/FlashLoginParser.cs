using System;
using System.Web;
using System.IO;
using System.Xml;

using fCMS.Security;
using fCMS.Commands;
using fCMS.Session;

namespace fCMS.Parsers
{
	/// <summary>
	/// Parses information from a stream to get the LoginInfo object.
	/// <seealso cref="fCMS.Commands.LoginInfo"/>
	/// </summary>
	public class FlashLoginParser : FlashBaseParser
	{
		
		public FlashLoginParser()
		{
			
		}
	
		/// <summary>
		/// Create a new Parser object with the Flash Stream being a particular one.
		/// </summary>
		/// <param name="stream">The stream that should be parsed.</param>
		public FlashLoginParser(System.IO.Stream stream)
		{
			this.flashStream = stream;
		}
		
		public LoginInfo ParseStream()
		{
			return this.ParseStream( flashStream );		
		}// ParseStream

		public LoginInfo ParseStream(Stream stream)
		{
		
			// Any load failure returns null, the same as an unknown action.
			XmlDocument doc = new XmlDocument();
			try
			{
				doc.Load( stream );
			}
			catch
			{
				return null;
			}

			// Unlike the content parser, the attributes are read from the document element itself.
			XmlNode root = doc.DocumentElement;
			if (root == null)
			{
				return null;
			}

			string action = string.Empty;
			string username = string.Empty;
			string password = string.Empty;
			if (root.SelectSingleNode("@action") != null)
			{
				action = root.SelectSingleNode("@action").InnerText;
			}

			// The action is compared case-insensitively, so "login" and "Login" both match. A
			// missing username or password becomes an empty string, and no login is attempted
			// here.
			if (action.ToUpper() == "LOGIN")
			{
				if (root.SelectSingleNode("@username") != null)
				{
					username = root.SelectSingleNode("@username").InnerText;
				}

				if (root.SelectSingleNode("@password") != null)
				{
					password = root.SelectSingleNode("@password").InnerText;
				}

				UserInfo info = new UserInfo();
				info.UserName = username;
				info.Password = password;
				return new LoginInfo(info);
			}
			
			// Logout needs an SID attribute. Without it, and for any action other than login or
			// logout, null is returned.
			if (action.ToUpper() == "LOGOUT")
			{
				string hashCode;
				if (root.SelectSingleNode("@SID") != null)
				{
					hashCode = root.SelectSingleNode("@SID").InnerText;

					// GetUser returns null when nothing matches, and that null is passed on to
					// LoginInfo.
					UserInfo info = SessionHelper.GetUser( hashCode );
					LoginInfo loginInfo = new LoginInfo(info);
					loginInfo.Action = ActionType.LogOut;
					return loginInfo;
				}
				return null;
			}// logout
			return null;
		}// ParseStream

		public System.IO.Stream FlashStream
		{
			get
			{
				return this.flashStream;
			}
			set
			{
				this.flashStream = value;
			}
		}// FlashStream
	}// LoginParser
}// namespace fCMS.Parsers
