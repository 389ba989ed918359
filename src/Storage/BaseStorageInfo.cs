using System;
using System.Xml.Serialization;
using System.IO;

namespace fCMS.Storage
{
	/// <summary>
	/// Base class for the items of the storage.
	/// </summary>
	public class BaseStorageInfo
	{
		private string name = string.Empty;
		/// <summary>
		/// Protected so that subclasses can set their kind in their constructors. It defaults to
		/// File.
		/// </summary>
		protected StorageType type = StorageType.File;

		public BaseStorageInfo()
		{
		}

		#region Properties
		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				this.name = value;
			}
		}// Name

		public StorageType Type
		{
			get
			{
				return this.type;
			}
			set
			{
				this.type = value;
			}
		}// Type
		#endregion Properties
	}// BaseStorageInfo
}
