/*
 * Wraps one licence key file and translates KeyDecryptor's results into LicenceVersion,
 * ExpireVersion and an expiry date. Nothing is decrypted until IsValid is read; until then the
 * properties report the trial defaults below. LicenceHelper.Initialize reads IsValid once per key
 * file and keeps only keys that return true.
 */
using System;

namespace fCMS.Licencing
{
	public sealed class LicenceKey
	{
		private string fileName = string.Empty;
		private string registeredCompany = "Trial version";
		private string registeredDomain = "localhost";
		private ExpireVersion expireVersion = ExpireVersion.ExpireIn30Days;
		private LicenceVersion licenceVersion = LicenceVersion.FileBrowserOnly;
		private DateTime expireDate = DateTime.MinValue;
		
		public LicenceKey() {}

		public LicenceKey(string filename)
		{
			fileName = filename;
		}

		/// <summary>
		/// Each read decrypts the file again and overwrites the fields as a side effect. Any
		/// exception, including a checksum or file-name mismatch, makes it return false before any
		/// field is touched.
		/// </summary>
		public bool IsValid
		{
			get
			{
				KeyDecryptor dec = new KeyDecryptor(fileName);

				try
				{

					dec.DecryptFile();
					registeredCompany = dec.RegisteredCompany;
					registeredDomain = dec.RegisteredDomain;

					switch(dec.fCMSPeriod)
					{
						case Period.Full:
							expireVersion = ExpireVersion.NoExpiration;
							break;
						case Period.Trial30Days:
							expireVersion = ExpireVersion.ExpireIn30Days;
							break;
						default:
							expireVersion = ExpireVersion.None;
							break;
					}

					switch(dec.fCMSVersion)
					{
						case Version.fCMS:
							licenceVersion = LicenceVersion.FullVersion;
							break;
						case Version.FileBrowser:
							licenceVersion = LicenceVersion.FileBrowserOnly;
							break;
							default:
							licenceVersion = LicenceVersion.None;
							break;
					}
					expireDate = dec.DateCreated;
					return true;
				}
				catch 
				{
					return false;
				}
			}
		}

		public string FileName
		{
			get {return fileName;}
			set {fileName = value;}
		}

		public string RegisteredCompany
		{
			get {return registeredCompany;}
		}

		public string RegisteredDomain
		{
			get {return registeredDomain;}
		}

		public ExpireVersion Expiration
		{ 
			get {return expireVersion;}
		}

		public LicenceVersion Licence
		{
			get {return licenceVersion;}
		}

		public DateTime ExpireDate
		{
			// Always the creation date plus 30 days, whatever the period; callers check Expiration
			// to decide whether it applies.
			get {return expireDate.AddDays(30);}
		}
	}
}
