/*
 * Keeps a list of PermissionInfo entries. Only the indexer and Add are public; the lookup, insert
 * and removal helpers are protected for subclasses. The indexer casts each stored item back to
 * PermissionInfo.
 */
using System;
using System.Collections;

namespace fCMS.Security
{
	/// <summary>
	/// A collection of PermissionInfo objects.
	/// </summary>
	public class PermissionInfoCollection : System.Collections.CollectionBase
	{
		public PermissionInfoCollection()
		{
		}

		public virtual PermissionInfo this[int index]
		{
			get
			{
				return (PermissionInfo)List[index];
			}
			set
			{
				List[index] = value;
			}// set
		}// Item

		public virtual int Add(PermissionInfo value) 
		{       
			return List.Add(value);
		}// Add

		protected virtual int IndexOf(PermissionInfo value) 
		{       
			return List.IndexOf(value);
		}// IndexOf

		protected virtual void Insert(int index, PermissionInfo value) 
		{       
			List.Insert(index, value);
		}// Insert

		protected virtual void Remove(PermissionInfo value) 
		{      
			List.Remove(value);
		}// Remove

		protected virtual bool Contains(PermissionInfo value) 
		{      
			return List.Contains(value);
		}// Contains

		/// <summary>
		/// Returns the first entry whose folder name matches the given one exactly, case included,
		/// or null when none does. Items must not be null, because each item's name is read.
		/// </summary>
		protected virtual PermissionInfo GetElementByFolder(string folderName)
		{
			PermissionInfo info = null;
			for (int i=0; i < List.Count; i++)
			{
				if ( (List[i] as PermissionInfo).FolderName == folderName )
				{
					info = (List[i] as PermissionInfo);
					break;
				}// if
			}// for
			return info;
		}// GetElementByFolder
	}// PermissionInfoCollection
}// namespace fCMS.Security
