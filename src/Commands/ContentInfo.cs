/*
 * Carries one content request. It turns the action word into a get or an edit, splits an optional
 * path argument into a list of field paths, and keeps the raw field markup sent for an edit.
 * ContentHelper reads Paths and CompleteContent to answer a get, and calls ParseContent to merge
 * an edit. The session user is looked up from the hash only by the constructors that take one.
 */
using System;
using System.Xml;

using fCMS.Session;
using fCMS.Security;
using fCMS.Messages;

namespace fCMS.Commands
{
	/// <summary>
	/// Summary description for ContentInfo.
	/// </summary>
	public class ContentInfo : CommandInfo
	{
		/// <summary>
		/// Stays null when no path was given, and CompleteContent depends on that.
		/// </summary>
		private string[] paths			= null;
		
		private string contentStream	= String.Empty;

		/// <summary>
		/// Empty constructor (required for serialization)
		/// </summary>
		public ContentInfo () {}

		/// <summary>
		/// Paths are joined by "|-|". It is turned into "~" before the split, so "a|-|b" gives
		/// ["a","b"], and a literal "~" inside a path also splits it.
		/// </summary>
		public ContentInfo (string action, string path)
		{
			this.actionType		= getActionType(action);
			if (path == null || path == String.Empty)
				this.paths		= null;
			else 
				this.paths		= (path.Replace("|-|", "~")).Split('~');
			// A request built this way carries no user or hash.
			this.userInfo		= null;
			this.contentStream	= String.Empty;
		}
		
		public ContentInfo (string action, string hashcode, string contentstream) 
		{
			this.actionType		= getActionType(action);
			this.paths			= null;
			this.hashCode		= hashcode;
			this.userInfo		= SessionHelper.GetSession(hashcode);
			this.contentStream	= contentstream;
		}

		public ContentInfo (string action, string path, string hashcode, string contentstream)
		{
			this.actionType		= getActionType(action);
			if (path == null || path == String.Empty)
				this.paths		= null;
			else 
				this.paths		= (path.Replace("|-|", "~")).Split('~');
			this.hashCode		= hashcode;
			this.userInfo		= SessionHelper.GetSession(hashcode);
			this.contentStream	= contentstream;
		}


		#region Private Methods
		
		/// <summary>
		/// Only the exact lowercase words "get" and "edit" are recognised, and anything else, null
		/// included, gives Unknown.
		/// </summary>
		private ActionType getActionType (string action)
		{
			ActionType type = ActionType.Unknown;
			switch(action)
			{
				case "get"	: type =  ActionType.GetContent; break;
				case "edit"	: type =  ActionType.EditContent; break;
				default		: type = ActionType.Unknown; break;
			}
			return type;
		}

		#endregion


			#region Accessors

		/// <summary>
		/// True only for a get with no paths, in which case GetContent returns the whole stored
		/// document.
		/// </summary>
		public bool CompleteContent
		{
			get	{ return (this.actionType == ActionType.GetContent && this.paths == null); }
		}

		public string[] Paths
		{
			get { return this.paths; }
		}

		public string ContentStream
		{
			get { return this.contentStream; }
			set { this.contentStream = value; }
		}

		/// <summary>
		/// The submitted markup is wrapped in one content root so that several top-level fields
		/// parse together. Malformed markup throws an XmlException, which EditContent reports as an
		/// error status. The method returns every field element at any depth.
		/// </summary>
		public XmlNodeList ParseContent()
		{
			XmlDocument content = new XmlDocument();
			string contentToLoad = "<?xml version=\"1.0\" encoding=\"utf-8\"?><content>" + this.ContentStream + "</content>";
			content.LoadXml(contentToLoad);
			return content.SelectNodes("//field");
		}

		#endregion
	}
}
