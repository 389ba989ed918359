/*
 * Holds one content field: its path (NodeName), the name of its parent element and its inner
 * markup. GetContent writes it back out as a field element. CompareTo orders fields by parent name
 * only, so sorting groups them by parent. UpdateContent merges page elements from new markup into
 * the stored content, matching them by their n attribute.
 */
using System;
using System.Xml;
using System.ComponentModel.Design;

using fCMS.Security;

namespace fCMS.Content
{
	/// <summary>
	/// Summary description for FieldInfo.
	/// </summary>
	public class FieldInfo : IComparable
	{
		private string nodeName			= String.Empty;

		private string nodeContent		= String.Empty;

		private string parentNode		= String.Empty;

		public FieldInfo()
		{
		}

		public FieldInfo(string nodename, string parentnode, string nodecontent) 
		{
			this.nodeName		= nodename;
			this.parentNode		= parentnode;
			this.nodeContent	= nodecontent;
		}

		public string NodeName
		{
			get { return this.nodeName;  }
			set { this.nodeName = value; }
		}

		public string ParentNode
		{
			get { return this.parentNode;  }
			set { this.parentNode = value; }
		}

		public string NodeContent
		{
			get { return this.nodeContent;  }
			set { this.nodeContent = value; }
		}

		public string GetContent()
		{
			// The path and the content are written as they are, and the content is raw markup.
			return "<field path=\"" + this.nodeName + "\">" + this.nodeContent + "</field>";
		}

		public void AddContent(string content)
		{
			this.nodeContent += content;
		}

		public void RemoveContent(string content)
		{
			// Removes every occurrence of the given text, not only the first.
			this.nodeContent = this.nodeContent.Replace(content, "");
		}

		public void ReplaceContent(string oldContent, string newContent)
		{
			this.nodeContent = this.nodeContent.Replace(oldContent, newContent);
		}

		/// <summary>
		/// Handles each incoming page by its n attribute. A page with empty text removes the
		/// matching stored pages, a page with text replaces them, and a page with no stored match
		/// is appended. With stored &lt;page n="1"&gt;x&lt;/page&gt;, an incoming &lt;page
		/// n="1"/&gt; removes it and an incoming &lt;page n="2"&gt;y&lt;/page&gt; adds a second
		/// page.
		/// </summary>
		public void UpdateContent(string content)
		{

			XmlDocument newDoc = new XmlDocument();
			newDoc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?><content>" + content + "</content>");
			XmlNodeList list = newDoc.SelectNodes("//page");
				
			foreach (XmlNode node in list)
			{
				string pageID = node.SelectSingleNode("@n").InnerText;
				bool delete = (node.InnerText == null || node.InnerText == String.Empty); 
				// The field's current content is reloaded for each page, so the lookup sees
				// changes made for earlier pages.
				newDoc.LoadXml(this.GetContent());

				XmlNodeList innerList = newDoc.SelectNodes("//page[@n='" + pageID + "']");
				if (innerList.Count > 0) 
				{
					foreach (XmlNode oldPage in innerList)
					{
						// The replacement is textual on the serialized form, so it takes effect
						// only where the stored text equals this OuterXml.
						string oldXml	= oldPage.OuterXml;
						if (delete) 
						{
							this.RemoveContent(oldXml);
						}
						else 
						{
							this.ReplaceContent(oldXml, node.OuterXml);
						}
					}
				}
				else {
					this.AddContent(node.OuterXml);
				}
			}
		}

		/// <summary>
		/// Fields with the same parent compare as equal whatever their path is, and comparing with
		/// anything other than a FieldInfo throws ArgumentException.
		/// </summary>
		public int CompareTo(object obj)
		{
			if(obj is FieldInfo)
			{
				return this.ParentNode.CompareTo((obj as FieldInfo).ParentNode);
			}
			throw new ArgumentException("The object to compare must be inherited from the FieldInfo class");
		}

	}
}
