using System;
using System.Collections;
using Microsoft.Win32;
using System.Security.Cryptography;

using fCMS.Security;
using fCMS.Settings;
using fCMS.Messages;


namespace fCMS.Session
{
	/// <summary>
	/// Provides all the methods to handle a SessionHelper.
	/// </summary>
	public class SessionHelper
	{
		
		/// <summary>
		/// Every request reads or changes this list, so each use of it holds its lock.
		/// </summary>
		private static ArrayList list = new ArrayList();
		
		private SessionHelper()
		{

		}

		/// <summary>
		/// Generates a Session for a given session ID.
		/// </summary>
		/// <param name="sessionID">The session ID.</param>
		/// <returns></returns>
		public static UserInfo CreateNewSession(string sessionID)
		{
			// The hash code is the 32 hex digits of a new GUID without dashes.
			System.Guid g = System.Guid.NewGuid();
			string hashCode = g.ToString().Replace("-","");
			UserInfo info = new UserInfo(sessionID,hashCode);

			// Duplicate session IDs are not checked. A second entry with the same ID is added, and
			// lookups return the first one.
			lock (list)
			{
				list.Add( info );
			}
			return info;
		}// CreateNewSession

		/// <summary>
		/// Removes a session from a SessionID 
		/// </summary>
		/// <param name="sessionID">The id of the session.</param>
		public static void RemoveSession(string sessionID)
		{
			lock (list)
			{
				foreach(UserInfo o in list)
				{
					if (o.SessionID == sessionID)
					{
						// Removing inside foreach works only because the loop breaks at once. The
						// enumerator would throw on the next step.
						list.Remove( o ); 
						break;
					}
				}
			}
		}// RemoveSession

		/// <summary>
		/// Removes a session from a given info of an user's info
		/// </summary>
		/// <param name="info"></param>
		public static void RemoveSession(UserInfo info)
		{
			RemoveSession( info.SessionID );
		}

		/// <summary>
		/// Checks if a user exists in the collection
		/// </summary>
		/// <param name="sessionID">The user's session id.</param>
		/// <returns></returns>
		public static bool UserExists(string sessionID)
		{
			bool exists = false;
			lock (list)
			{
				foreach(UserInfo o in list)
				{
					if (o.SessionID == sessionID)
					{
						exists = true; 
						break;
					}
				}
			}
			return exists;
		}// UserExists

		/// <summary>
		/// Checks if a user exists in the collection
		/// </summary>
		/// <param name="info">The info of a user</param>
		/// <returns></returns>
		public static bool UserExists(UserInfo info)
		{
			return UserExists(info.SessionID);
		}// UserExists

		/// <summary>
		/// Returns a session object from a given hascode
		/// </summary>
		/// <param name="hashCode">the hascode of the connection</param>
		/// <returns></returns>
		public static UserInfo GetSession(string hashCode)
		{
			// Looks up by hash code, while GetUser matches the ASP.NET session ID.
			UserInfo info = null;
			lock (list)
			{
				foreach(UserInfo o in list)
				{
					if (o.HashCode == hashCode)
					{
						info = o; 
						break;
					}
				}
			}
			return info;
		}// GetSession
		
		public static UserInfo GetUser( string sessionId)
		{
			UserInfo info=null;
			lock (list)
			{
				foreach(UserInfo o in list)
				{
					if (o.SessionID == sessionId)
					{
						info = o; 
						break;
					}
				}
			}
			return info;
		}// GetUser
		
		public static UserInfo UpdateUser(UserInfo userInfo, string sessionId)
		{
			UserInfo info=null;
			lock (list)
			{
				foreach(UserInfo o in list)
				{
					if (o.SessionID == sessionId)
					{
						// Assign changes the stored object in place, so every holder of that
						// reference sees the update. No match returns null, and userInfo is not
						// added.
						o.Assign( userInfo );
						info = o;
						break;
					}
				}
			}
			return info;
		}//UpdateUser

		public static UserInfo UpdateSession( UserInfo userInfo, string hashCode)
		{
			UserInfo info=null;
			lock (list)
			{
				foreach(UserInfo o in list)
				{
					if (o.HashCode == hashCode)
					{
						o.Assign( userInfo );
						info = o;
						break;
					}
				}
			}
			return info;
		}// UpdateSession
		public static int TotalUsers
		{
			get
			{
				return list.Count;
			}
		}// TotalUsers
		
		public static int LoggedUsers
		{
			get
			{			
				int logged = 0;
				lock (list)
				{
					foreach (UserInfo o in list)
					{
						if (o.Logged)
						{
							logged++;
						}
					}
				}
				return logged;
			}//get
		}// LoggedUsers
		
		/// <summary>
		/// Anonymous means registered in the list but not logged in.
		/// </summary>
		public static int AnonymousUsers
		{
			get
			{
				return TotalUsers - LoggedUsers;
			}
		}
	}// SessionHelper
}// namespace fCMS.Session
