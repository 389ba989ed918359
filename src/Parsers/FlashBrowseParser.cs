using System.IO;
using System.Xml;

using fCMS.Commands;

namespace fCMS.Parsers
{
	/// <summary>
	/// This class encapsulates the parsing process from Flash File Browser XML passed by object
	/// or <see cref="stream"/>. 
	/// </summary>
	public class FlashBrowseParser : FlashBaseParser
	{

		/// <summary>
		/// Default constructor
		/// </summary>
		public FlashBrowseParser() {}


		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="stream">Passes the stream containing XML containing commands</param>
		public FlashBrowseParser(Stream stream)
		{
			flashStream = stream;
		}

		/// <summary>
		/// Parses the <see cref="stream"/> passes information in a new object.
		/// </summary>
		public BrowserInfo ParseStream()
		{
			return ParseStream(flashStream);
		}

		/// <summary>
		/// Parses a File Browser stream into a new <see cref="BrowserInfo"/> object.
		/// </summary>
		/// <param name="stream">Contains the Flash generated XML</param>
		public BrowserInfo ParseStream(Stream stream)
		{
			XmlDocument doc = new XmlDocument();
			// A null resolver stops the document from fetching external DTDs or entities.
			doc.XmlResolver = null;
			try
			{
				// Malformed XML or a stream error returns null instead of throwing, so callers
				// must check for null.
				doc.Load(stream);
			}
			catch
			{
				return null;
			}
			// Takes the first fb element anywhere in the document.
			XmlNode node = doc.SelectSingleNode("//fb");
			
			//Check if content is not parsable
			if (node == null)
				return null;

			// Attributes that are missing stay as empty strings, not null.
			string command = string.Empty;
			string fileName = string.Empty;
			string folderName = string.Empty;
			string filter = string.Empty;
			string get = string.Empty;

			//Check if commado element exists
			if (node.SelectSingleNode("@action") != null)
				command = node.SelectSingleNode("@action").InnerText;
			
			//Check if filename element exists
			if (node.SelectSingleNode("@filename") != null)
				fileName = node.SelectSingleNode("@filename").InnerText;
			
			//Check if folder element exists
			if (node.SelectSingleNode("@folder") != null)
				folderName = node.SelectSingleNode("@folder").InnerText;
			if (node.SelectSingleNode("@filter") != null)
				filter = node.SelectSingleNode("@filter").InnerText;

			//Check if SID element exists
			if (node.SelectSingleNode("@SID") != null)
				HashCode = node.SelectSingleNode("@SID").InnerText;
			if (node.SelectSingleNode("@get") != null)
				get = node.SelectSingleNode("@get").InnerText;

			// When the request has no SID, HashCode keeps any value set by an earlier parse or
			// assignment.
			return new BrowserInfo(command, fileName, folderName, filter, HashCode, get);
		}

		/// <summary>
		/// Returns current assigned <see cref="flashStream"/> for the parser
		/// </summary>
		public Stream FlashStream
		{
			get {return flashStream;}
			set {flashStream = value;}
		}
	}
}
