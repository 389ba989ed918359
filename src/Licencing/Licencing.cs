/*
 * Enumerations naming product editions, licence periods and expiry kinds, and the security option
 * a page passes when it starts the licence helper.
 */
using System;

namespace fCMS.Licencing
{
	/// <summary>
	/// Summary description for Licencs.
	/// </summary>
	public enum Version 
	{
		fCMS,
		FileBrowser,
		Unknown
	}

	public enum Period 
	{
		Unknown,
		Trial30Days,
		Full
	}

	public enum LicenceVersion
	{
		FullVersion,
		FileBrowserOnly,
		None
	}
	
	public enum ExpireVersion 
	{
		NoExpiration,
		ExpireIn30Days,
		None
	}

	public enum SecurityOptions
	{
		IncludeLicenceKeys,
		fCMS,
		FileBrowser
	}
}
