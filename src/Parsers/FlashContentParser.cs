using System;
using System.Web;
using System.IO;
using System.Xml;

using fCMS.Commands;

namespace fCMS.Parsers
{
	/// <summary>
	/// Parses a stream containing content info.
	/// <seealso cref="fCMS.Commands.ContentInfo"/>
	/// </summary>
	/// <remarks>
	/// This parser derives from FlashBaseParser which means the data
	/// that is going to be parsed should be from a Stream object.
	/// </remarks>
	public class FlashContentParser : FlashBaseParser
	{	
		public FlashContentParser()
		{
		}
	
		/// <summary>
		/// Create a new Parser object with the Flash Stream being a particular one.
		/// </summary>
		/// <param name="stream">The stream that should be parsed.</param>
		public FlashContentParser(System.IO.Stream stream)
		{
			this.flashStream = stream;
		}

		/// <summary>
		/// Parses the Flash Stream.
		/// </summary>
		/// <returns>Information from the stream.</returns>
		public ContentInfo ParseStream()
		{
			return this.ParseStream( flashStream );		
		}
		
		/// <summary>
		/// Parses the given stream.
		/// </summary>
		/// <param name="stream">The stream that would be parsed.</param>
		/// <returns>The Information from the stream.</returns>
		public ContentInfo ParseStream(Stream stream)
		{	
			// Any load failure, such as malformed XML or an unreadable stream, makes this method
			// return null instead of throwing.
			XmlDocument doc = new XmlDocument();
			try
			{
				doc.Load( stream );
			}
			catch
			{
				return null;
			}			
			// "//content" matches the first content element anywhere in the document, not only the
			// document element.
			XmlNode root = doc.SelectSingleNode("//content");			
			if (root == null)
			{
				return null;
			}
				
			// Missing attributes stay as empty strings, so ContentInfo never receives null for
			// action or path.
			string action = string.Empty;
			string path = string.Empty;
			string xml = string.Empty;
			if (root.SelectSingleNode("@action") != null)
			{
				action = root.SelectSingleNode("@action").InnerText;
			}
			if (root.SelectSingleNode("@path") != null)
			{
				path = root.SelectSingleNode("@path").InnerText;
			}
			if (root.SelectSingleNode("@SID") != null)
			{
				// HashCode changes only when SID is present. Otherwise the value the parser
				// already holds is passed on.
				this.HashCode = root.SelectSingleNode("@SID").InnerText;
			}			
			// InnerXml keeps the child markup of content, not just its text.
			xml = root.InnerXml;
				
			return new ContentInfo(action,path,this.HashCode,xml);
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

	}// FlashContentParser
    
}// namespace fCMS.Parsers
