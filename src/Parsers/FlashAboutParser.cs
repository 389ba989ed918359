/*
 * Produces a complete XHTML about page as one string. It joins a fixed header, a table of product
 * and system details, a table of installed licences when key files are in use, and a fixed footer.
 * Product naming follows LicenceHelper.LicenceOptions and licence rows come from
 * LicenceHelper.LicenceInformation, so LicenceHelper.Initialize has to have run first. Session
 * counts come from SessionHelper, and all values are concatenated into the markup as they are.
 */
using System;

using fCMS.Licencing;
using fCMS.Session;

namespace fCMS.Parsers
{
	/// <summary>
	/// Summary description for FlashAboutParser.
	/// </summary>
	public class FlashAboutParser : FlashBaseParser
	{
		private const string header = @"<!DOCTYPE html PUBLIC ""-//W3C//DTD XHTML 1.0 Transitional//EN"" ""http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd"">
<html xmlns=""http://www.w3.org/1999/xhtml"">
<head>
<meta http-equiv=""Content-Type"" content=""text/html; charset=iso-8859-1"" /><title>.NET Backend About Box</title>
<style type=""text/css"">
	<!--
	body,td,th
	{
		font-family: Verdana, Tahoma, Arial, Helvetica;
		font-size: 13px;
	}

	.header
	{
		font-size: 16px;
		font-weight: bold;
	}

	.headcell
	{
		background-color: #CCCCCC;
		font-weight: bold;
	}


	.tablehead
	{
		border: #333333;
		border-style: solid;
		border-width: thin;
		width: 800px;
		align: center;
	}
	-->
</style>
</head>
<body>
	<div align=""center"">
";
		/// <summary>
		/// Closes the div and body opened at the end of header.
		/// </summary>
		private const string footer = @"	</div>
</body>
</html>";

		public FlashAboutParser() {}
	
		/// <summary>
		/// Any value other than the two product licences, such as None, shows as Unknown Version.
		/// </summary>
		private string LicenceToString(LicenceVersion licence)
		{
			switch(licence)
			{
				case LicenceVersion.FullVersion:
					return "fCMS Full Version";
				case LicenceVersion.FileBrowserOnly:
					return "File Browser Only";
			}
			return "Unknown Version";
		}

		/// <summary>
		/// For 30-day keys the date passed is LicenceKey.ExpireDate, which is creation plus 30
		/// days. A date before today reads Expired on, and today or later reads Expires on, in the
		/// server's short date format.
		/// </summary>
		private string ExpirationToString(ExpireVersion expiration, DateTime date)
		{
			switch(expiration)
			{
				case ExpireVersion.NoExpiration:
					return "Permanent";
				case ExpireVersion.ExpireIn30Days:
					if (date < DateTime.Today)
						return "Expired on " + date.ToShortDateString();
					return "Expires on " + date.ToShortDateString();
			}
			return "Unknown";
		}

		/// <summary>
		/// Only the FileBrowser option changes the name shown; fCMS, IncludeLicenceKeys and any
		/// other value give fCMS.
		/// </summary>
		private string GetProductInfo()
		{
			SecurityOptions option = LicenceHelper.LicenceOptions;
			string productName = "fCMS";

			switch(option)
			{
				case SecurityOptions.fCMS:
					productName = "fCMS";
					break;
				case SecurityOptions.FileBrowser:
					productName = "Flash File Manager";
					break;
				case SecurityOptions.IncludeLicenceKeys:
					productName = "fCMS";
					break;
			}
			return productName;
		}

		private string DisplaySystemInfo()
		{
			string name = System.Reflection.Assembly.GetExecutingAssembly().FullName;
			string app = name.Split(',')[1].Split('=')[1];
			string framework = Environment.Version.ToString();
			string machine = Environment.MachineName;
			string os = Environment.OSVersion.ToString();
			// Reports the identity the process runs under, written as domain/user.
			string user = Environment.UserDomainName + "/" + Environment.UserName;
			string assembly = System.Reflection.Assembly.GetExecutingAssembly().CodeBase;
			// GetProductInfo is evaluated three times while building the table; it only reads
			// LicenceOptions, so all three agree.
			string outString = "	<p align=\"center\" class=\"header\">" + GetProductInfo() + " and System information</p>" + 
				@"		<table border=""1"" align=""center"" class=""tablehead"">
			<tr>
				<td align=""center"" class=""headcell"" width=""300"">" + GetProductInfo() + @" back-end version</td>
				<td align=""center"">" + app + @"</td>
			<tr>
				<td align=""center"" class=""headcell"" width=""300"">" + GetProductInfo() + @" Code Base location</td>
				<td align=""center"">" + assembly + @"</td>
			</tr>
			</tr>
			<tr>
				<td align=""center"" class=""headcell"" width=""300"">.NET version installed</td>
				<td align=""center"">" + framework + @"</td>
			</tr>
			<tr>
				<td align=""center"" class=""headcell"" width=""300"">Machine Name</td>
				<td align=""center"">" + machine + @"</td>
			</tr>
			<tr>
				<td align=""center"" class=""headcell"" width=""300"">Operating System version</td>
				<td align=""center"">" + os + @"</td>
			</tr>
			<tr>
				<td align=""center"" class=""headcell"" width=""300"">Current user impersonation</td>
				<td align=""center"">" + user + @"</td>
			</tr>
			<tr>
				<td align=""center"" class=""headcell"" width=""300"">Users online</td>
				<td align=""center"">" + SessionHelper.TotalUsers + " total (" + 
				SessionHelper.LoggedUsers + " logged, " + 
				SessionHelper.AnonymousUsers + " anonymous)" + 
				@"</td>
			</tr>
		</table>
";
			return outString;
		}

		private string DisplayLicenceKeys()
		{
			string outString = 
			@"	<p align=""center"" class=""header"">Installed licence keys</p>
		<table border=""1"" align=""center"" class=""tablehead"">
			<tr>
			   <td class=""headcell"" align=""center"">Key File</td>
			   <td class=""headcell"" align=""center"">Licenced to </td>
			   <td class=""headcell"" align=""center"">Allowed Domain Name </td>
			   <td class=""headcell"" align=""center"">Backend functionality </td>
			   <td class=""headcell"" align=""center"">Validity period </td>
			</tr>
";
			// Developer hosts come first in this list, followed by each key file that passed
			// validation.
			LicenceInfo[] licences = LicenceHelper.LicenceInformation;
			foreach(LicenceInfo info in licences)
			{
				outString += "\t\t\t<tr>\n";
				outString += "\t\t\t   <td align=\"center\">" + info.FileName + "</td>\n";
				outString += "\t\t\t   <td align=\"center\">" + info.CompanyName + "</td>\n";
				outString += "\t\t\t   <td align=\"center\">" + info.DomainName + "</td>\n";
				outString += "\t\t\t   <td align=\"center\">" + LicenceToString(info.LicenceVersion) + "</td>\n";
				outString += "\t\t\t   <td align=\"center\">" + ExpirationToString(info.ExpireVersion, info.ExpireDate) + "</td>\n";
				outString += "\t\t\t</tr>\n";
			}
			outString += @"		</table>
";
			return outString;
		}

		public string GenerateContent()
		{
			string outString = header;

			// Display .NET and Microsoft System info here
			outString += DisplaySystemInfo();

			// Display file info, if key file securioty option is used
			if (LicenceHelper.LicenceOptions == SecurityOptions.IncludeLicenceKeys)
				outString += DisplayLicenceKeys();

			outString += footer;
			return outString;
		}
	}
}
