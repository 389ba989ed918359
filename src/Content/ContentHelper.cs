/*
 * Reads and rewrites one XML content store, whose file path comes from settings. In the store,
 * fields are field elements keyed by a path attribute and grouped under named parent elements.
 * GetContent returns either the whole store or, for a list of paths, a new content document with
 * the matching fields grouped by parent and a type element listing the paths that were not found.
 * EditContent merges the submitted fields into the stored ones by parent and path, writes the
 * rebuilt store back to the same file and returns an fb status element. Both methods turn fields
 * into FieldInfo objects and sort them by parent name so that equal parents sit next to each other
 * when the markup is rebuilt.
 */
using System;
using System.Xml;
using System.Collections;

using fCMS.Commands;
using fCMS.Settings;
using fCMS.Messages;

namespace fCMS.Content
{
	/// <summary>
	/// Summary description for ContentHelper.
	/// </summary>
	public class ContentHelper
	{
		/// <summary>
		/// Prepended to each document that is built from strings here.
		/// </summary>
		public const string xmlDeclaration = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";

		private ContentHelper()
		{
		}

		public static XmlDocument GetContent(ContentInfo contentInfo)
		{
			string xmlResponse				= String.Empty;
			string type						= String.Empty;
			ArrayList nodes					= new ArrayList();
			XmlDocument xmlContentStore		= new XmlDocument();
			string xmlContentFilePath		= SettingsInfo.GetContentXml();

			try 
			{
				// If the file is missing or is not valid XML, an empty content root is used, so a
				// get still answers with empty content instead of throwing.
				xmlContentStore.Load(xmlContentFilePath);	
			} 
			catch 
			{
				xmlContentStore.LoadXml(xmlDeclaration + "<content/>");
			}

			// Check if we need to get the entire content
			if (contentInfo.CompleteContent)
			{
				return xmlContentStore;
			} 
				// Get the select content
			else 
			{
				foreach(string path in contentInfo.Paths)
				{
					// Each path matches every field carrying that path attribute, at any depth in
					// the store.
					string xpExpression		= "//field[@path='" + path + "']";
					XmlNodeList matchingNodes	= xmlContentStore.SelectNodes(xpExpression);

					if (matchingNodes.Count > 0) 
					{
						foreach (XmlNode node in matchingNodes) 
						{
							if (node != null) 
							{
								string fieldPath		= node.SelectSingleNode("@path").InnerText;
								// The parent element's name is kept so that the output can regroup
								// fields under the same parent.
								string fieldParent	= node.ParentNode.Name;
								string fieldContent	= node.InnerXml;
								FieldInfo contentInfoNode = new FieldInfo(fieldPath, fieldParent, fieldContent);

								nodes.Add(contentInfoNode);
							}
						}
					} 
					else 
					{
						// Paths with no match are collected into one type element. Each path is
						// escaped because it is placed inside an attribute value.
						if (type == String.Empty) 
						{
							type = "<type>";
						}
						type		+= "<field path=\"" + System.Security.SecurityElement.Escape(path) + "\"/>";
					}
				}
				
				string current = String.Empty;
				xmlResponse += "<content>";
				if (nodes.Count > 0)
					nodes.Sort();
				
				// Opens a tag for the first parent, closes it and opens a new one whenever the
				// parent changes, and closes the last one. For parents [a, a, b] this yields
				// <a>f1f2</a><b>f3</b>.
				for (int i = 0; i < nodes.Count; i++)
				{
					FieldInfo node = nodes[i]  as FieldInfo;
					if (i == 0)
						xmlResponse += "<" + node.ParentNode + ">";
					else  
						if (current != node.ParentNode)
					{
						xmlResponse += "</" + current + "><" + node.ParentNode + ">";
					}
					current = node.ParentNode;
					xmlResponse += node.GetContent();
					if (i == nodes.Count - 1) 
					{
						xmlResponse += "</" + node.ParentNode + ">";
					}
				}
				if (type != String.Empty) 
				{
					xmlResponse += type + "</type>";
				}
				if (xmlResponse.StartsWith("<content>"))
				{
					xmlResponse += "</content>";
				}
				XmlDocument retResult = new XmlDocument();
				if (xmlResponse == String.Empty)
					retResult = MessageBuilder.getXmlError(ErrorCodes.UnknownCommand);
				else 
				{ 
					xmlResponse = xmlDeclaration + xmlResponse;
					// This is not inside a try, so field content or parent names that form
					// malformed markup make LoadXml throw to the caller.
					retResult.LoadXml(xmlResponse);
				}
				return retResult;
			}
		}
		
		public static XmlDocument EditContent(ContentInfo contentInfo)
		{
			string returnString = String.Empty;
			string xmlOutput	= xmlDeclaration;
			try 
			{
				XmlDocument xmlContentStore		= new XmlDocument();
				// The text is read first so that an empty file can be loaded as an empty content
				// root. A missing file throws and ends in the error status.
				System.IO.StreamReader file		= System.IO.File.OpenText(SettingsInfo.GetContentXml());
				string storedText				= file.ReadToEnd();
				file.Close();
				if (storedText.Length == 0) {
					xmlContentStore.LoadXml(xmlDeclaration + "<content/>");
				}
				else {
					xmlContentStore.Load(SettingsInfo.GetContentXml());		
				}	
				
				XmlNodeList storedFields		= xmlContentStore.SelectNodes("//field");
				XmlNodeList newFields			= contentInfo.ParseContent();
				
				ArrayList oldNodes				= new ArrayList();
				ArrayList newNodes				= new ArrayList();

				foreach (XmlNode node in storedFields) 
				{
					string nodePath		= node.SelectSingleNode("@path").InnerText;
					string nodeParent	= node.ParentNode.Name;
					string nodeContent	= node.InnerXml;
					FieldInfo fieldInfo	= new FieldInfo(nodePath, nodeParent, nodeContent);
					oldNodes.Add(fieldInfo);
				}

				oldNodes.Sort();
				
				foreach (XmlNode node in newFields) 
				{
					string nodePath		= node.SelectSingleNode("@path").InnerText;
					string nodeParent	= node.ParentNode.Name;
					string nodeContent	= node.InnerXml;
					FieldInfo fieldInfo	= new FieldInfo(nodePath, nodeParent, nodeContent);
					newNodes.Add(fieldInfo);
				}

				newNodes.Sort();
				
				// A submitted field matches a stored one when both the parent name and the path
				// are equal. Only the first match is updated, and its pages are merged through
				// UpdateContent. A field with no match is appended whole.
				foreach (FieldInfo fi in newNodes)
				{
					bool updated = false;
					for (int i = 0; i < oldNodes.Count; i++)
					{
						FieldInfo op = oldNodes[i] as FieldInfo;
						if (fi.ParentNode == op.ParentNode && fi.NodeName == op.NodeName)
						{
							op.UpdateContent(fi.NodeContent);
							updated = true;
							break;
						}
					}
					if (updated == false)
					 oldNodes.Add(fi);
				}
				returnString += "<content>";
				// Sorting and then reversing writes parents in descending name order, so stored
				// parents b and a are written b first.
				oldNodes.Sort();
				oldNodes.Reverse();
				
				string current = String.Empty;
				
				
				for (int i = 0; i < oldNodes.Count; i++)
				{
					FieldInfo node = oldNodes[i]  as FieldInfo;
					if (i == 0)
						returnString += "<" + node.ParentNode + ">";
					else  
						if (current != node.ParentNode)
					{
						returnString += "</" + current + "><" + node.ParentNode + ">";
					}
					current = node.ParentNode;
					returnString += node.GetContent();
					if (i == oldNodes.Count - 1) 
					{
						returnString += "</" + node.ParentNode + ">";
					}
				}
				if (returnString.StartsWith("<content>"))
				{
					returnString += "</content>";
				}
				returnString = xmlDeclaration + returnString;
				// The rebuilt text is reloaded before Save, so markup that does not parse throws
				// here and the file is not overwritten.
				xmlContentStore.LoadXml(returnString);
				xmlContentStore.Save(SettingsInfo.GetContentXml());
				xmlOutput += "<fb status=\"ok\"/>";
			} 
			catch 
			{
				// Any failure from reading, parsing, merging or saving is reported only as an
				// error status.
				xmlOutput += "<fb status=\"error\"/>";
			}

			XmlDocument result = new XmlDocument();
			result.LoadXml(xmlOutput);
			return result;
		}
	}
}
