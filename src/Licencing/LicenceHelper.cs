using System;
using System.IO;
using System.Web.UI;

namespace fCMS.Licencing
{
	/// <summary>
	/// Helper class for performing licence validations.
	/// </summary>
	public class LicenceHelper
	{
		/// <summary>
		/// Comma-separated hosts that count as licensed without any key file. An empty string means
		/// no hosts.
		/// </summary>
		const string allowedDomains = "";

		const string wwwPrefix = "WWW.";

		private static SecurityOptions licenceOptions = SecurityOptions.IncludeLicenceKeys;

		/// <summary>
		/// This static state is shared by every request in the application domain, and each call to
		/// Initialize replaces it.
		/// </summary>
		static Page page;

		static System.Collections.ArrayList licences;
		
		private LicenceHelper() {}

		/// <summary>
		/// Retrieves the correct host name from committed page
		/// </summary>
		private static string GetHost()
		{
			string host = page.Request.ServerVariables["SERVER_NAME"].ToUpper();
			if (!host.StartsWith(wwwPrefix))
				host = wwwPrefix + host;

			return host;
		}

		private static bool CheckDomain(LicenceKey licence)
		{
			string host = GetHost();
			string domain = licence.RegisteredDomain.ToUpper();
			if (!domain.StartsWith(wwwPrefix))
				domain = wwwPrefix + domain;

			return host == domain;
		}

		private static bool CheckDomain()
		{
			bool status = false;
			string host = GetHost();
			string[] hosts = GetAllowedHosts();
			foreach (string h in hosts)
				if (host == h.ToUpper())
				{
					status = true;
					break;
				}

			return status;
		}

		private static string[] GetAllowedHosts()
		{
			string[] hosts = allowedDomains.Split(',');
			// Splitting an empty string yields one empty element, which is treated as no hosts.
			if (hosts.Length == 1 && hosts[0] == String.Empty)
				hosts = new string[0];
			return  hosts;
		}

		/// <summary>
		/// Must run before any other member, because the properties read the list and the page set
		/// here. Only the folder of the current page is scanned, and key files that fail decryption
		/// are dropped without notice.
		/// </summary>
		public static void Initialize(Page webPage, SecurityOptions securityOptions)
		{
			licenceOptions = securityOptions;
			licences = new System.Collections.ArrayList();
			page = webPage;
			string rootDir = page.Server.MapPath(".");

			string[] licenceFiles = Directory.GetFiles(rootDir, "*.key");
			foreach(string licenceFile in licenceFiles)
			{
				LicenceKey key = new LicenceKey(licenceFile);
				if (key.IsValid)
					licences.Add(key);
			}
		}

		/// <summary>
		/// Retrieves all available licences 
		/// </summary>
		public static LicenceKey[] LicenceKeys
		{
			get
			{
				int licenceCount = licences.Count;
				if (licenceCount > 0) 
				{
					LicenceKey[] keys = new LicenceKey[licences.Count];
					for (int i = 0; i < licences.Count; i++)
						keys[i] = licences[i] as LicenceKey;
					return keys;
				}
				else
					return new LicenceKey[] {};
			}
		}

		/// <summary>
		/// Retrieves all licences in LicenceHelper without verifying them
		/// </summary>
		public static LicenceInfo[] LicenceInformation
		{
			get
			{
				string[] hosts = GetAllowedHosts();
				// Allowed hosts fill the first slots, and key files follow, offset by
				// hosts.Length.
				int allKeys = hosts.Length + LicenceKeys.Length;
				var infos = new LicenceInfo[allKeys];

				// List all allowed hosts
				for (int i=0; i<hosts.Length;i++)
					infos[i] = new LicenceInfo("-", "Developer licence", hosts[i], DateTime.MaxValue, LicenceVersion.FullVersion, ExpireVersion.NoExpiration);
				
				// List all key files
				for (int i=hosts.Length; i<allKeys; i++)
				{
					var key = LicenceKeys[i-hosts.Length];
					var file = new FileInfo(key.FileName);
					infos[i] = new LicenceInfo(file.Name, key.RegisteredCompany, key.RegisteredDomain, key.ExpireDate, key.Licence, key.Expiration);
				}
				return infos;
			}
		}
		
		/// <summary>
		/// Retrieves the currently selecter security options
		/// </summary>
		public static SecurityOptions LicenceOptions
		{ 
			get {return licenceOptions;}
		}

		/// <summary>
		/// Returns true if host is set in allowedDomain list
		/// or any given KeyFiles are valid.
		/// </summary>
		public static bool HasValidLicences
		{
			get
			{
				// Only IncludeLicenceKeys performs a check; every other option counts as licensed.
				if (licenceOptions == SecurityOptions.IncludeLicenceKeys)
				{	
					// Check if current host is allowed
					bool valid = CheckDomain();
						
					// Check Keys for host name
					if (!valid)
						foreach (LicenceKey key in licences)
							if (CheckDomain(key))
							{
								valid = true;
								break;
							}

					return valid;
				}
				else
					return true;
			}
		}


		/// <summary>
		/// Returns true if host is set in allowedDomain list and
		/// any given KeyFiles are valid.
		/// </summary>
		public static bool fCMSEnabled 
		{
			get 
			{	
				// Only FullVersion keys count here. Trial keys count until ExpireDate, and keys
				// whose expiration is None never count.
				if (HasValidLicences)
				{
					//No hard coded licence file
					if (licenceOptions == SecurityOptions.fCMS)
						return true;
					
					// Check if current host is allowed
					bool valid = CheckDomain();
						
					// Check Keys for host name and version
					if (!valid)
						foreach (LicenceKey key in licences)
							if (CheckDomain(key) && key.Licence == LicenceVersion.FullVersion)
							{
								if (key.Expiration == ExpireVersion.NoExpiration)
								{
									valid = true;
									break;
								}
								else if (key.Expiration == ExpireVersion.ExpireIn30Days)
								{
									if(key.ExpireDate > DateTime.Now)
									{
										valid = true;
										break;
									}
								}
							}
					return valid;
				}
				else
					return false;
			}
		}

		/// <summary>
		/// Returns true if host is set in allowedDomain list and
		/// any given KeyFiles are valid.
		/// </summary>
		public static bool FileBrowserEnabled 
		{
			get 
			{	
				if (HasValidLicences)
				{
					//No hard coded licence file
					if (licenceOptions == SecurityOptions.IncludeLicenceKeys)
					{
						// Check if current host is allowed
						bool valid = CheckDomain();
						
						// Check Keys for host name and version
						if (!valid)
							foreach (LicenceKey key in licences)
								if (CheckDomain(key) && key.Licence == LicenceVersion.FileBrowserOnly)
								{
									if (key.Expiration == ExpireVersion.NoExpiration)
									{
										valid = true;
										break;
									}
									else if (key.Expiration == ExpireVersion.ExpireIn30Days)
									{
										if(key.ExpireDate > DateTime.Now)
										{
											valid = true;
											break;
										}
									}
								}

						return valid;
					}
					else
						return true;
				}
				else
					return false;
			}
		}
	}
}
