/*
 * Carries a login or logout request. Every constructor sets the action to LogIn, and the user
 * comes either from the session found by hash or from a given UserInfo. Request is passed on when
 * login permissions are built.
 */
using System.Web;
using fCMS.Session;
using fCMS.Security;

namespace fCMS.Commands
{
	/// <summary>
	/// Summary description for LoginInfo.
	/// </summary>
	public class LoginInfo: CommandInfo
	{
		private System.Web.HttpRequest request;
		
		public LoginInfo() {
			this.actionType		= ActionType.LogIn;
		}

		public LoginInfo(string hashcode):base (hashcode) {
			this.actionType		= ActionType.LogIn;
			this.hashCode		= hashcode;
			this.userInfo		= SessionHelper.GetSession(hashCode);
		}

		public LoginInfo(UserInfo userinfo) {
			this.actionType		= ActionType.LogIn;
			this.userInfo		= userinfo;
		}

		public HttpRequest Request
		{ 
			get { return this.request; }
			set { this.request = value; }
		}
	}
}
