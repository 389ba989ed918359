using System;
using System.Web;


using fCMS.Security;


namespace fCMS.Commands
{
	/// <summary>
	/// CommandInfo is the base class that holds all the command specific information.
	/// </summary>
	public class CommandInfo
	{
		
		/// <summary>
		/// Information about the user that is issuing the command.
		/// </summary>
		protected UserInfo userInfo				= null;

		/// <summary>
		/// Action type that determines how the command is executed.
		/// </summary>
		protected ActionType actionType	= ActionType.Unknown;

		/// <summary>
		/// Unique session hash.
		/// </summary>
		protected string hashCode = String.Empty;

		/// <summary>
		/// Empty constructor (required for serialization)
		/// </summary>
		public CommandInfo () {}

		/// <summary>
		/// Sets the hashcode and gets the session for the user.
		/// </summary>
		/// <param name="hashcode">The Hashcode to set.</param>
		public CommandInfo (string hashcode)
		{
			// The session is fetched once, here. Changing the hash afterwards does not refresh
			// userInfo.
			this.hashCode		= hashcode;
			this.userInfo	= fCMS.Session.SessionHelper.GetSession(hashcode);
		}

		
		
		/// <summary>
		/// Gets or sets userInfo object.
		/// </summary>
		public UserInfo UserInformation
		{
			// Null until a session is assigned or looked up. IsAuthenticated and IsAuthorized
			// treat null as failure.
			get { return userInfo; }
			set { userInfo = value; }
		}

		/// <summary>
		/// Gets or sets the ActionType.
		/// </summary>
		public ActionType Action
		{
			get { return actionType; }
			set { actionType = value; }
		}


		
	}
}
