/*
 * Holds one row of licence details, either for a developer host or for a key file, as built by
 * LicenceHelper.LicenceInformation and rendered by FlashAboutParser. All values come in through
 * the constructor, and every property except ExpireDate can be changed afterwards.
 */
using System;

namespace fCMS.Licencing
{
	public class LicenceInfo
	{
		private string fileName = string.Empty;
		private string companyName = string.Empty;
		private string domainName = string.Empty;
		/// <summary>
		/// Read-only after construction; LicenceHelper passes MaxValue for developer hosts.
		/// </summary>
		private DateTime expireDate = DateTime.MinValue;
		private LicenceVersion licenceVersion = LicenceVersion.None;
		private ExpireVersion expireVersion = ExpireVersion.None;

		public LicenceInfo(string filename, string company, string domain, DateTime expiredate, 
			LicenceVersion licence, ExpireVersion expire)
		{
			fileName = filename;
			companyName = company;
			domainName = domain;
			expireDate = expiredate;
			licenceVersion = licence;
			expireVersion = expire;
		}

		public string FileName
		{
			get {return fileName;}
			set {fileName = value;}
		}

		public string CompanyName
		{
			get {return companyName;}
			set {companyName = value;}
		}

		public string DomainName
		{
			get {return domainName;}
			set {domainName = value;}
		}

		public DateTime ExpireDate
		{
			get {return expireDate;}
		}

		public LicenceVersion LicenceVersion
		{
			get {return licenceVersion;}
			set {licenceVersion = value;}
		}

		public ExpireVersion ExpireVersion
		{
			get {return expireVersion;}
			set {expireVersion = value;}
		}
	}
}
