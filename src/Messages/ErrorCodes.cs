/*
 * Result codes that the storage helpers and page handlers return, which are turned into XML error
 * messages.
 */
namespace fCMS.Messages
{
	/// <summary>
	/// Summary description for ErrorCodes.
	/// </summary>
	public enum  ErrorCodes
	{
		NotDir,
		ErrorOpenningDir,
		DirNotEmpty,
		CantDeleteRoot,
		DirAlreadyExists,
		CantRenameDir,
		CantCreateDir,
		CantRenameRoot,
		FileSizeOverflow,
		CantMoveFile,
		UploadFailed,
		EmptyFilename,
		NotFile,
		CantDeleteFile,
		FileExists,
		CantRenameFile,
		ExtensionBlocked,
		FatalException,
		FileNotFound,
		UnknownCommand,
		MissingCommand,
		AccessDenied,
		NotAuthorized,
		NoLicense,
		/// <summary>
		/// Success is the last member, so its implicit value is 24, and a default-initialized code
		/// means NotDir.
		/// </summary>
		Success
	}
}
