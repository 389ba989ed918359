/*
 * Reads a licence key file and recovers its registered domain, company, key name, product version,
 * period and creation date. The file starts with six header bytes, each XORed with one of six key
 * bytes to give a field length. The six fields follow in that order, each byte XORed with its
 * field's key plus the byte's offset within the field. After decoding, a one-byte additive
 * checksum is checked and the embedded key name must match the file's own name; only then are the
 * public properties overwritten. Callers either pass DecryptNow to a constructor or call
 * DecryptFile later, then read the properties.
 */
using System;
using System.IO;
using System.Security;

namespace fCMS.Licencing
{
	public sealed class KeyDecryptor
	{
		/// <summary>
		/// Defaults returned by the properties until a decryption succeeds.
		/// </summary>
		private string registeredCompany = "Trial version";
		private string registeredDomain = "localhost";
		private string fileName = "licence.key";
		/// <summary>
		/// Default values for the six header and field keys; the eight-argument constructor
		/// replaces them.
		/// </summary>
		private byte key1 = 16;
		private byte key2 = 20;
		private byte key3 = 28;
		private byte key4 = 34;
		private byte key5 = 39;
		private byte key6 = 47;

		/// <summary>
		/// These stay Unknown and MinValue until DecryptFile gets through all its checks.
		/// </summary>
		private Version fcmsVersion = Version.Unknown;
		private Period fcmsPeriod = Period.Unknown;
		private DateTime dateCreated = DateTime.MinValue;

		public KeyDecryptor()
		{
		}

		public KeyDecryptor(string FileName)
		{
			fileName = FileName;
		}

		/// <summary>
		/// With DecryptNow false this only stores the path, like the one-argument constructor; with
		/// true, any decryption failure surfaces as a SecurityException from the constructor
		/// itself.
		/// </summary>
		public KeyDecryptor(string FileName, bool DecryptNow)
		{
			fileName = FileName;
			if (DecryptNow)
				DecryptFile(FileName, key1, key2, key3, key4, key5, key6);
		}

		/// <summary>
		/// The custom keys are stored, so later parameterless DecryptFile calls reuse them.
		/// </summary>
		public KeyDecryptor(string FileName, byte hashKey1, byte hashKey2, byte hashKey3, byte hashKey4, byte hashKey5, byte hashKey6, bool DecryptNow)
		{
			fileName = FileName;
			key1 = hashKey1;
			key2 = hashKey2;
			key3 = hashKey3;
			key4 = hashKey4;
			key5 = hashKey5;
			key6 = hashKey6;

			if (DecryptNow)
				DecryptFile(FileName, key1, key2, key3, key4, key5, key6);
		}

		/// <summary>
		/// Any name other than the two recognised ones yields Version.Unknown rather than throwing;
		/// StringToPeriod below behaves the same way for periods.
		/// </summary>
		private Version StringToVersion(string version)
		{
			Version retval = Version.Unknown;
			switch(string.IsInterned(version))
			{
				case "fCMS":
					retval = Version.fCMS;
					break;
				case "FileBrowser":
					retval = Version.FileBrowser;
					break;
				default:
					retval = Version.Unknown;
					break;
			}
			return retval;
		}

		private Period StringToPeriod(string period)
		{
			Period retval = Period.Unknown;
			switch(string.IsInterned(period))
			{
					
				case "Full":
					retval = Period.Full;
					break;
				case "Trial30Days":
					retval = Period.Trial30Days;
					break;
				default:
					retval = Period.Unknown;
					break;
			}
			return retval;
		}

		/// <summary>
		/// Expects at least eight digits: four for the year, then two for the month and two for the
		/// day. Shorter or non-numeric input throws, and DecryptFile turns that into a
		/// SecurityException.
		/// </summary>
		private DateTime StringToDate(string date)
		{
			int year = Convert.ToInt32(date.Substring(0,4));
			int month = Convert.ToInt32(date.Substring(4,2));
			int day = Convert.ToInt32(date.Substring(6,2));

			return new DateTime(year, month, day);
		}

		/// <summary>
		/// Decrypts an existing fCMS key using default hash-key values
		/// </summary>
		public void DecryptFile()
		{
			// Uses the stored FileName and keys, so it decrypts whatever path the constructor or
			// the FileName setter last set.
			DecryptFile(FileName, key1, key2, key3, key4, key5, key6);
		}

		/// <summary>
		/// Decrypts an existing fCMS key using default hash-key values
		/// </summary>
		public void DecryptFile(string FileName)
		{
			// Decrypts the given path with the stored keys without changing the stored FileName.
			DecryptFile(FileName, key1, key2, key3, key4, key5, key6);
		}

		/// <summary>
		/// Decrypted an existing fCMS key using custom hash-key values
		/// </summary> 
		/// <param name="FileName">A string containing the file path of the key</param>
		/// <param name="hashKey1">Byte value 1</param>
		/// <param name="hashKey2">Byte value 2</param>
		/// <param name="hashKey3">Byte value 3</param>
		/// <param name="hashKey4">Byte value 4</param>
		/// <param name="hashKey5">Byte value 5</param>
		/// <param name="hashKey6">Byte value 6</param>
		public void DecryptFile(string FileName, byte hashKey1, byte hashKey2, byte hashKey3, byte hashKey4, byte hashKey5, byte hashKey6)
		{
			string regDomain = string.Empty;
			string regCompany = string.Empty;
			string keyName = string.Empty;
			string fcmsVersionName = string.Empty;
			string fcmsPeriodName = string.Empty;
			string fcmsDate = string.Empty;
			byte CRC = 0;

			bool decryptionFailed = false;
			// Six length bytes precede the data, one per field, in the same order as the six key
			// arguments.
			int headerSize = 6;

			// Checked before opening, so a missing file is reported as a SecurityException like
			// the other failures here.
			if(!File.Exists(FileName))
				throw new SecurityException("Could not decrypt file. The file could not be found.");

			FileStream fs = new FileStream(FileName, FileMode.Open, FileAccess.Read);
			BinaryReader br = new BinaryReader(fs);
			int fileSize = (int)fs.Length;
			byte[] fileData = new byte[fileSize];
			fileData = br.ReadBytes((int)fs.Length);

			try
			{
				// Each length is a header byte XORed with a key byte, so a field holds at most 255
				// characters. An empty or too short file makes these reads throw
				// IndexOutOfRangeException, which the catch below reports as a SecurityException.
				int domainLength = fileData[0] ^ hashKey1;
				int companyLength = fileData[1] ^ hashKey2;
				int nameLength = fileData[2] ^ hashKey3;
				int versionLength = fileData[3] ^ hashKey4;
				int periodLength = fileData[4] ^ hashKey5;
				int dateLength = fileData[5] ^ hashKey6;

				// Each field starts where the previous one ends, and its n-th byte is XORed with
				// its key plus n. With a key of k, the first three bytes use k, k+1 and k+2.
				// Lengths that run past the end of the file throw and are reported below.
				for(int i = headerSize; i < domainLength + headerSize; i++)
					regDomain += (char)(fileData[i]  ^ (hashKey1 + i - headerSize));
				
				for(int i = headerSize + domainLength; i < domainLength + companyLength + headerSize; i++)
					regCompany += (char)(fileData[i] ^ (hashKey2 + i - domainLength - headerSize));		

				for(int i = headerSize + domainLength + companyLength; i < domainLength + companyLength + nameLength + headerSize; i++)
					keyName += (char)(fileData[i] ^ (hashKey3 + i - domainLength - companyLength - headerSize));		

				for(int i = headerSize + domainLength + companyLength + nameLength; i < domainLength + companyLength + nameLength + versionLength + headerSize; i++)
					fcmsVersionName += (char)(fileData[i] ^ (hashKey4 + i - domainLength - companyLength - nameLength - headerSize));		

				for(int i = headerSize + domainLength + companyLength + nameLength + versionLength; i < domainLength + companyLength + nameLength + versionLength + periodLength + headerSize; i++)
					fcmsPeriodName += (char)(fileData[i] ^ (hashKey5 + i - domainLength - companyLength - nameLength - versionLength - headerSize));

				for (int i = headerSize + domainLength + companyLength + nameLength + versionLength + periodLength; i < domainLength + companyLength + nameLength + versionLength + periodLength + dateLength + headerSize; i++)
					fcmsDate += (char)(fileData[i] ^ (hashKey6 + i - domainLength - companyLength - nameLength - versionLength - periodLength - headerSize));
			}
			catch(Exception e) 
			{
				decryptionFailed = true;
				throw new SecurityException("Decryption failed. " + e.Message);
			}
			finally
			{
				// The reader and stream are closed on both success and failure, before any
				// validation runs.
				br.Close();
				fs.Close();
			}

			if (!decryptionFailed)
			{
				// Sums every byte except the last two, wrapping at 256, and compares the sum with
				// the final byte; for example, bytes summing to 300 give 44.
				for (int i=0; i<fileSize-2; i++)
					// We need to force overflow
					unchecked { CRC += fileData[i]; }

				// Since checksum has been calculated using overflow
				// it must be calculated and verified using overflow
				if (CRC != fileData[fileSize - 1])
					throw new SecurityException("CRC validation failed. The file may be damaged or not in correct format.");
			
				// FileInfo.Name includes the extension, so renaming the key file makes an
				// otherwise intact key fail.
				if(keyName != new FileInfo(FileName).Name)
					throw new SecurityException("Encryption algorhtym does not match the given filename.");

				try
				{
					// Domain, company, version and period are assigned before the date is parsed,
					// so a bad date leaves those four updated while dateCreated keeps its old
					// value.
					registeredDomain = regDomain;
					registeredCompany = regCompany;
					fcmsVersion = StringToVersion(fcmsVersionName);
					fcmsPeriod = StringToPeriod(fcmsPeriodName);
					dateCreated = StringToDate(fcmsDate);
				}
				catch(Exception e)
				{
					throw new SecurityException("Encryption algorhtym does not match decryption routine. " + e.Message);
				}
			}
		}

		public string RegisteredCompany
		{
			get {return registeredCompany;}
		}

		public string RegisteredDomain
		{
			get {return registeredDomain;}
		}

		public string FileName
		{
			get {return fileName;}
			set {fileName = value;}
		}

		public Version fCMSVersion
		{
			get {return fcmsVersion;}
		}

		public Period fCMSPeriod
		{
			get {return fcmsPeriod;}
		}

		public DateTime DateCreated
		{
			get {return dateCreated;}
		}
	}
}
