using System;
using System.Web;

using fCMS.Security;
using fCMS.Commands;
using fCMS.Session;

namespace fCMS.Parsers
{
	/// <summary>
	/// Parses information from Upload queries.
	/// </summary>
	public class FlashUploadParser : FlashBaseParser
	{
		/// <summary>
		/// Both fields start empty, so the parameterless constructor followed by ParseQuery()
		/// passes empty strings, not null.
		/// </summary>
		private string queryString = string.Empty;
		private string fileName = string.Empty;

		public FlashUploadParser()
		{
		}
	
		/// <summary>
		/// Create a new Parser object for a particular upload query.
		/// </summary>
		/// <param name="querystring">The querystring.</param>
		/// <param name="filename">The name of the file.</param>
		/// <param name="hashcode">The hashcode.</param>
		public FlashUploadParser(string querystring,string filename,string hashcode)
		{
			this.HashCode = hashcode;
			this.queryString = querystring;
			this.fileName = filename;
		}

		public BrowserInfo ParseQuery()
		{
			return ParseQuery( this.queryString,this.fileName, this.HashCode );
		}

		/// <summary>
		/// Nothing is parsed. The arguments are wrapped as given, with the literal "path" and empty
		/// strings in the other slots. Storing the hashcode makes a later ParseQuery() reuse it.
		/// </summary>
		public BrowserInfo ParseQuery(string querystring, string filename, string hashcode)
		{
			this.HashCode = hashcode;
			return new BrowserInfo("path", filename, querystring, "", this.HashCode, string.Empty);
		}

		#region Properties
		public string QueryString
		{
			get
			{
				return this.queryString;
			}
			set
			{
				this.queryString = value;
			}
		}

		public string FileName
		{
			get
			{
				return this.fileName;
			}
			set
			{
				this.fileName = value;
			}
		}
		#endregion Properties
	}// UploadParser
}// namespace fCMS.Parsers
