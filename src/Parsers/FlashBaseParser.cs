/*
 * Base for the Flash request parsers. It keeps a session hash code and the matching UserInfo, and
 * setting either property updates the other. Setting a hash code looks the user up through
 * SessionHelper.GetSession; setting a user copies its HashCode, which is empty when the user is
 * null.
 */
using System;
using System.IO;

using fCMS.Session;
using fCMS.Security;

namespace fCMS.Parsers
{
	public class FlashBaseParser
	{
		private UserInfo userInfo;
		protected Stream flashStream;
		private string hashCode = string.Empty;

		protected void setHashCode(UserInfo userinfo)
		{
			if (userInfo != null)
				hashCode = userInfo.HashCode;
			else
				hashCode = String.Empty;
		}

		protected void setUserInfo(string hashcode)
		{
			userInfo = SessionHelper.GetSession(hashcode);
		}

		public FlashBaseParser() {}

		public FlashBaseParser(Stream stream)
		{
			flashStream = stream;
		}

		public string HashCode
		{
			get {return hashCode;}
			set 
			{
				hashCode = value;
				setUserInfo(hashCode);
			}
		}

		public UserInfo UserInformation
		{
			get {return userInfo;}
			set 
			{
				userInfo = value;
				setHashCode(userInfo);
			}
		}
	}
}
