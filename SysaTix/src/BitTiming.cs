/*
 * Builds and verifies challenge/response activation codes. GenerateChallenge packs several values
 * into five 5-character blocks, each ending with a checksum symbol: checksums of user and company,
 * the assembly version, a day count, the serial, and a hash of disk and OS identifiers. A key is
 * valid when BitTimingResponse.Enc of the checksum-stripped challenge, keyed with a version or
 * demo string, reproduces the key's bits. BitTimingResponse converts between bytes and a 32-symbol
 * alphabet, five bits per character. Demo keys are limited by elapsed days, tracked through
 * time-based GUIDs stored in the files Mode1 and Mode2 under Settings.ConfigDir.
 */
using System;
using System.CodeDom;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using ApplicationSettings;

namespace SysaTix
{
	/// <summary>
	/// Gathers machine-specific values; each method reports failure as false or an empty string
	/// instead of throwing.
	/// </summary>
	internal class HWID
	{
		[System.Runtime.InteropServices.DllImport("Rpcrt4.dll")]
		static extern Int32 UuidCreateSequential(out Guid guid);
		[System.Runtime.InteropServices.DllImport("ole32.dll")]
		static extern Int32 CoCreateGuid(out Guid guid);

		/// <summary>
		/// Windows UUID (Guid) Generation.  
		/// Algorithm:  
		/// RPC (UuidCreateSequential) first
		/// COM (CoCreateGuid) second
		/// </summary>
		/// <returns>True if a Guid was created</returns>
		public static Boolean GenerateGuid(out Guid guid)
		{
			guid = Guid.Empty;
			int result;
			try
			{
				result = UuidCreateSequential(out guid);
			}
			catch
			{
				// Falls back to CoCreateGuid only if the first call throws, not when it returns a
				// nonzero status.
				try
				{
					result = CoCreateGuid(out guid);
				}
				catch
				{
					return false;
				}
			}
			// A nonzero status or an empty GUID counts as failure.
			if(result != 0 || guid.Equals(Guid.Empty))
				return false;
			return true;
		}

		public static string GetHardDiscID()
		{
			try
			{
				string location = Path.GetDirectoryName(
					Assembly.GetExecutingAssembly().Location);
				// A location that does not start with a letter, such as a network share path,
				// yields an empty ID.
				char driveLetter = location[0];
				if(!Char.IsLetter(driveLetter))
					return string.Empty;
				System.Management.ManagementObject driveInformation = 
					new System.Management.ManagementObject(
					"Win32_LogicalDisk.DeviceID=\"" + driveLetter + ":\"");
					
				return (string)driveInformation["VolumeSerialNumber"];
			}
			catch
			{
				return string.Empty;
			}
		}

		public static string GetProductKey()
		{
			string productkey = null;
			try
			{
				// A missing subkey makes OpenSubKey return null and the next call throw; the empty
				// catch leaves productkey null, so ProductId is tried next.
				productkey = (string)Microsoft.Win32.Registry.LocalMachine
					.OpenSubKey("Software",false)
					.OpenSubKey("Microsoft",false)
					.OpenSubKey("Windows",false)
					.OpenSubKey("CurrentVersion",false)
					.GetValue("ProductKey");
			}
			catch
			{
			}

			if(productkey == null)
			{
				try
				{
					productkey = (string)Microsoft.Win32.Registry.LocalMachine
										  .OpenSubKey("Software", false)
										  .OpenSubKey("Microsoft", false)
										  .OpenSubKey("Windows", false)
						      .OpenSubKey("CurrentVersion", false)
						      .GetValue("ProductId");
				}
				catch
				{
					
				}
			}

			// Empty when neither value can be read, which still gives EncodeHW a defined input.
			return productkey == null ? string.Empty : productkey;
		}
	}
	
	public class BitTiming
	{

		public BitTiming ()
		{

		}

		/// <summary>
		/// Always returns 25 characters in this layout: '0', name and company checksums, version[0]
		/// | version[1..2], date[0..1] | date[2], serial[0..2] | serial[3], hardware[0..2] |
		/// hardware[3..6], each block followed by its checksum.
		/// </summary>
		public static string GenerateChallenge(string userName, string companyName, int serial, 
			DateTime dateForChallenge)
		{
			char nameChksum = CreateChecksum(userName);
			char companyChecksum = CreateChecksum(companyName);
			string version = EncodeVersion();
			string date = EncodeDate(dateForChallenge);
			string hardware = EncodeHW();
			// Serial caps the serial at 20 bits. Three bytes give five symbols, and the first four
			// hold exactly those 20 bits.
			string devCode = BitTimingResponse.BufferToString(
				new byte[]
				{							
					(byte)(serial & 0xFF),
					(byte)((serial >> 8)  & 0xFF),
					(byte)((serial >> 16) & 0x0F)
				});
			devCode = devCode.Substring(0, 4);


			string str;
			str = '0'.ToString();
			 
			string part1 = str  + 
				nameChksum + 
				companyChecksum + 
				version[0];
			// Each block's checksum covers its four data symbols, as CheckChecksums and
			// ActivatePanel expect.
			part1 += CreateChecksum(part1);
			string part2 = version.Substring(1, 2) + date.Substring(0, 2);
			part2 += CreateChecksum(part2);
			string part3 = date[2] + devCode.Substring(0, 3);
			part3 += CreateChecksum(part3);
			string part4 = devCode[3] + hardware.Substring(0, 3);
			part4 += CreateChecksum(part4);
			string part5 = hardware.Substring(3, 4);
			part5 += CreateChecksum(part5);
			return 
				part1 + 
				part2 + 
				part3 + 
				part4 + 
				part5;
		}

		/// <summary>
		/// Both strings must be 25 characters with valid block checksums. Dropping the checksums
		/// leaves 20 symbols, which is 100 bits or 13 bytes each. The key is accepted if it matches
		/// the challenge encrypted under any of the three version strings.
		/// </summary>
		public bool Auth(string challenge, string key)
		{
			if(!CheckChecksums(challenge) || !CheckChecksums(key))
				return false;
			byte[] challengeBytes = 
				BitTimingResponse.StringToBuffer(RemoveChecksums(challenge));
			byte[] keyBytes = BitTimingResponse.StringToBuffer(RemoveChecksums(key));

			string[] validVersions = {"All Versions", "Version 1.x", "Version 1.0.x"};
			foreach(string validKey in validVersions)
			{
				if(CheckKey(challengeBytes, keyBytes, validKey))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Keeps positions 0-2, 11-13, 15-18 and 20-23: the leading symbol, the name and company
		/// checksums, and the serial and hardware symbols. It drops the version and date symbols
		/// and every block checksum, so the 14-character result is the same for a given user,
		/// serial and machine on any day.
		/// </summary>
		private static string StripDate(string challenge)
		{
			return 
				challenge.Substring( 0,  3) + 
				challenge.Substring(11,  3) + 
				challenge.Substring(15,  4) + 
				challenge.Substring(20,  4);
		}

		/// <summary>
		/// Accepts when any of these holds, tried in order: the key fits the stored challenge; date
		/// is within three days before to one day after today, not today, and the key fits the
		/// regenerated challenge; or a demo key still has days left. All of these first require the
		/// stored challenge to match a freshly generated one apart from date and version. The
		/// second case overwrites auth.HardwareID, so the caller's object holds the new challenge
		/// afterwards.
		/// </summary>
		public static bool CheckAuth(Auth auth, DateTime date, bool ignoreTime)
		{
			if(   auth.UserName == null ||
				auth.CompanyName == null ||
				auth.HardwareID == null ||
				auth.Key == null ||
				auth.SerialNumber == null)
				return false;

			BitTiming bitAuth = new BitTiming();
			int serial = Serial(auth.SerialNumber);
			if(serial == -1)
				return false;
			if(auth.HardwareID.Length != 25 || auth.Key.Length != 25)
				return false;
			
			string newCode = GenerateChallenge(auth.UserName, auth.CompanyName,
												serial, date);
										
		
			// Does the hardware id match the others if you ignore the date?

			string strippedNewCode = StripDate(newCode);
			string strippedHWID = StripDate(auth.HardwareID);
			// A different user, company, serial or machine fails here, before any key is checked.
			if(string.Compare(strippedHWID, strippedNewCode, true) != 0)
				return false;

			// Auth normally
			if(bitAuth.Auth(auth.HardwareID, auth.Key))
				return true;

			// Auth with a date check if the user has changed his clock by a few days
			if(auth.HardwareID != newCode && date.Date != DateTime.Now.Date && 
			   (date.Date - DateTime.Now.Date).TotalDays >= -3 && 
			   (date.Date - DateTime.Now.Date).TotalDays <= 1)
			{
				if(bitAuth.Auth(newCode, auth.Key))
				{
					auth.HardwareID = newCode;
					return true;
				}
			}
			
			// ignoreTime treats elapsed time as zero; otherwise TimeLeft gives days since the
			// Mode1 stamp, or -1. Example: an 8-week demo key gives 56 days, and after 50 elapsed
			// days 6 remain, so it passes; -1 always fails.
			int time = ignoreTime ? 0 : TimeLeft();
			int weeks = Demo(auth.HardwareID, auth.Key) - time;
			if(time != -1 && weeks > 0)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Writes a time-based GUID in braced form to Mode1, overwriting the file; TimeLeft counts
		/// elapsed days from this stamp. For a date other than today, that date is written into the
		/// GUID's timestamp. Does nothing if no GUID can be made.
		/// </summary>
		public static void StoreMode1(DateTime forDate)
		{
			// Generate a timestamp in UUID format
			Guid guid;
			if(!HWID.GenerateGuid(out guid))
				return;
			if(forDate.Date != DateTime.Now.Date)
			{
				SetGuidDate(ref guid, forDate);
			}
			string path = Path.Combine(Settings.ConfigDir, "Mode1");
			using(TextWriter writer = new StreamWriter(path))
			{
				writer.WriteLine(guid.ToString("B"));
				writer.Flush();
			}
		}

		/// <summary>
		/// Same as StoreMode1 but for Mode2, which TimeLeft rewrites on each successful call.
		/// </summary>
		public static void StoreMode2(DateTime forDate)
		{
			// Generate a timestamp in UUID format
			Guid guid;
			if(!HWID.GenerateGuid(out guid))
				return;
			if(forDate.Date != DateTime.Now.Date)
			{
				SetGuidDate(ref guid, forDate);
			}
			string path = Path.Combine(Settings.ConfigDir, "Mode2");
			using(TextWriter writer = new StreamWriter(path))
			{
				writer.WriteLine(guid.ToString("B"));
				writer.Flush();
			}
		}

		/// <summary>
		/// Reads the 60-bit timestamp of a time-based UUID from ToByteArray's little-endian time
		/// fields (bytes 0-3, 4-5 and 6-7), skipping the version nibble in the top of byte 7. The
		/// count is in 100-nanosecond units since the Gregorian UUID epoch, the same unit as
		/// DateTime ticks, so it is added to that epoch's ticks.
		/// </summary>
		private static DateTime GetGuidDate(Guid guid)
		{
			byte[] bytes = guid.ToByteArray();
			long ticks = 0;
			ticks |= (long)bytes[0];
			ticks |= (long)bytes[1] << 8;
			ticks |= (long)bytes[2] << 16;
			ticks |= (long)bytes[3] << 24;
			ticks |= (long)bytes[4] << 32;
			ticks |= (long)bytes[5] << 40;
			ticks |= (long)bytes[6] << 48;
			ticks |= (long)(bytes[7] & 0xF) << 56;
			DateTime start = new DateTime(1582, 10, 15, 0, 0, 0);
			return new DateTime(ticks + start.Ticks);
		}

		/// <summary>
		/// Inverse of GetGuidDate; byte 7 is ORed, so its upper version nibble is kept.
		/// </summary>
		private static void SetGuidDate(ref Guid guid, DateTime date)
		{
			byte[] bytes = guid.ToByteArray();
			long ticks = (date - new DateTime(1582, 10, 15, 0, 0, 0)).Ticks;
			bytes[0] = (byte)(ticks & 0xFF);
			bytes[1] = (byte)((ticks >> 8) & 0xFF);
			bytes[2] = (byte)((ticks >> 16) & 0xFF);
			bytes[3] = (byte)((ticks >> 24) & 0xFF);
			bytes[4] = (byte)((ticks >> 32) & 0xFF);
			bytes[5] = (byte)((ticks >> 40) & 0xFF);
			bytes[6] = (byte)((ticks >> 48) & 0xFF);
			bytes[7] |= (byte)((ticks >> 56) & 0xF);
			guid = new Guid(bytes);
		}

		/// <summary>
		/// Returns whole days since the Mode1 stamp. Returns -1 when either file is missing or
		/// empty, a stamp does not parse, no GUID can be made, or the current UTC time is not later
		/// than both stamps. Because Mode2 is rewritten with the current time on each success,
		/// setting the clock back before the last call makes later calls return -1.
		/// </summary>
		public static int TimeLeft()
		{
			try
			{

				// Load timestamp from file
				string timeStamp1 = string.Empty;
				string timeStamp2 = string.Empty;
				string path = Path.Combine(Settings.ConfigDir, "Mode1");
				using(TextReader reader = new StreamReader(path))
				{
					timeStamp1 = reader.ReadLine();
				}

				path = Path.Combine(Settings.ConfigDir, "Mode2");
				using(TextReader reader = new StreamReader(path))
				{
					timeStamp2 = reader.ReadLine();
				}

				// ReadLine returns null for an empty file.
				if(timeStamp1 == null || timeStamp2 == null)
				{
					return -1;
				}

				DateTime date1 = GetGuidDate(new Guid(timeStamp1));
				DateTime date2 = GetGuidDate(new Guid(timeStamp2));
				
				Guid currentTime;
				if(HWID.GenerateGuid(out currentTime) && DateTime.UtcNow > date1 && 
					DateTime.UtcNow > date2)
				{
					StoreMode2(DateTime.Now);
					return (DateTime.UtcNow - 
						GetGuidDate(new Guid(timeStamp1))).Days;
				}
				
			}
			catch
			{
			}
			return -1;
		}

		public static int Demo(string challenge, string key)
		{
			if(!CheckChecksums(challenge) || !CheckChecksums(key))
				return 0;
			byte[] challengeBytes = 
				BitTimingResponse.StringToBuffer(RemoveChecksums(challenge));
			byte[] keyBytes = BitTimingResponse.StringToBuffer(RemoveChecksums(key));
			// Tries demo keys for 1 to 8 weeks and returns the first matching length in days (7 to
			// 56). Returns 0 when none matches or a checksum fails.
			for(int week = 1; week <= 8; week++)
				if(CheckKey(challengeBytes, keyBytes, "Demo - " + week + " Woche"))
						return 7 * week;
			return 0;
		}		

		/// <summary>
		/// Encrypts the 13 challenge bytes under validKey, then encodes, truncates to 20 symbols
		/// and decodes back. Only the first 100 bits survive and the last 4 bits become zero,
		/// matching how keyBytes were built from 20 symbols; the key must equal this byte for byte.
		/// </summary>
		private static bool CheckKey(byte[] challengeBytes, byte[] keyBytes, string validKey)
		{
			BitTimingResponse resp = new BitTimingResponse();
			byte[] solution = resp.Enc(challengeBytes, validKey);
			string codeStr = BitTimingResponse.BufferToString(solution);
			solution = BitTimingResponse.StringToBuffer(codeStr.Substring(0, 20));
			// Both arrays are 13 bytes when the inputs are 20 symbols; a length mismatch fails.
			if(solution.Length == keyBytes.Length)
			{
				bool ok = true;
				for(int i = 0; i < keyBytes.Length; i++)
					if(solution[i] != keyBytes[i]) 
					{ 
						ok = false; 
						break; 
					}
				if(ok)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Each 5-character block's last symbol must be the checksum of its first four.
		/// </summary>
		private static bool CheckChecksums(string str)
		{
			if(str.Length != 25)
				return false;
			return 
				CreateChecksum(str.Substring( 0, 4)) == str[ 4] &&
				CreateChecksum(str.Substring( 5, 4)) == str[ 9] &&
				CreateChecksum(str.Substring(10, 4)) == str[14] &&
				CreateChecksum(str.Substring(15, 4)) == str[19] &&
				CreateChecksum(str.Substring(20, 4)) == str[24];
		}

		/// <summary>
		/// Drops positions 4, 9, 14, 19 and 24, turning 25 characters into 20; the input needs at
		/// least 24 characters.
		/// </summary>
		public static string RemoveChecksums(string str)
		{
			return 
				str.Substring( 0, 4) +
				str.Substring( 5, 4) +
				str.Substring(10, 4) +
				str.Substring(15, 4) +
				str.Substring(20, 4);
		}

		/// <summary>
		/// Trims, lower-cases and removes spaces, tabs, CR and LF, so "A b" and "ab" get the same
		/// checksum. ASCII encoding turns non-ASCII characters into '?'. The low 5 bits of the
		/// first MD5 byte become one symbol of the 32-character alphabet.
		/// </summary>
		public static char CreateChecksum(string name)
		{
			// name and strings must be converted to lower and have white space ' '
			// removed.
			string ckecksumString = name.Trim().ToLower();
			ckecksumString = ckecksumString.Replace(" ", string.Empty)
				.Replace("\t", string.Empty)
				.Replace("\r", string.Empty)
				.Replace("\n", string.Empty);
			byte[] nameBytes = 
				System.Text.Encoding.ASCII.GetBytes(ckecksumString);
			byte chksum = (byte)(new MD5CryptoServiceProvider().
				ComputeHash(nameBytes)[0] & 0x1F);
			string chksumString = BitTimingResponse.BufferToString(
				new byte[]{chksum});
			return chksumString[0];
		}

		private static string EncodeVersion()
		{			
			Version version = Assembly.GetExecutingAssembly().GetName().Version;
			// Casting keeps only the low 8 bits of Major and Minor. The 16 bits make four symbols,
			// of which the first three (15 bits) are kept.
			byte[] vers = new byte[] {(byte)version.Major, (byte)version.Minor};
			string encodedVersion = BitTimingResponse.BufferToString(vers);
			return encodedVersion.Substring(0, 3);
		}

		private static string EncodeHW()
		{
			// Hashes the volume serial followed by the product key or ID; if both are unavailable,
			// the hash of empty input is used. Returns eleven symbols, of which GenerateChallenge
			// uses seven.
			string hwProductData = HWID.GetHardDiscID() + 
				HWID.GetProductKey();

			byte[] productIDBytes = Encoding.ASCII.GetBytes(hwProductData);
			byte[] hardwareID = new MD5CryptoServiceProvider().ComputeHash(
				productIDBytes);
			string hardwareString = BitTimingResponse.BufferToString(hardwareID);
			return hardwareString.Substring(0, 11);
		}

		private static string EncodeDate(DateTime date)
		{
			DateTime baseDate = new DateTime(1980, 1, 1);
			// Whole days from the base date. Only the low 16 bits are encoded, and the first three
			// symbols keep 15 of them; for example, 1000 days gives the bytes E8 03.
			int days = (int)((date - baseDate).TotalDays);
			byte[] dateBytes = new byte[] {(byte)(days & 0xFF), 
											  (byte)((days >> 8) & 0xFF)};
			string dateString = BitTimingResponse.BufferToString(dateBytes);
			return dateString.Substring(0, 3);
		}

		/// <summary>
		/// Expects five symbols, a hyphen and three symbols, after whitespace is removed and
		/// letters are upper-cased. The first 24 bits of the five symbols are decrypted with the
		/// three-symbol suffix as key. The top nibble of the third byte must be zero, and the first
		/// three symbols of the MD5 of the result must equal the suffix. Returns 0 to 0xFFFFF, or
		/// -1 on any failure.
		/// </summary>
		public static int Serial(string serial)
		{
			if(serial == null) return -1;
			string serialNumberString = serial.Trim().ToUpper()
					.Replace(" ", string.Empty)
					.Replace("\t", string.Empty)
					.Replace("\r", string.Empty)
					.Replace("\n", string.Empty);

			string[] parts = serialNumberString.Split('-');
			if(parts.Length != 2)return -1;
			parts[0] = parts[0].Trim();
			string sequenceStr = parts[1].Trim();
			if(parts[0].Length != 5 || sequenceStr.Length != 3)
			{
				return -1;
			}

			byte[] firstSerialPart = new byte[3];
			Array.Copy(BitTimingResponse.StringToBuffer(parts[0]), 
				firstSerialPart, 3);
			byte[] seq = new BitTimingResponse().Dec(firstSerialPart, sequenceStr);
			if(((int)seq[2] & 0xF0) != 0)
			{
				return -1; // Invalid Serial Number
			}
			string checkSum = BitTimingResponse.BufferToString(
				new MD5CryptoServiceProvider().ComputeHash(seq));
			checkSum = checkSum.Substring(0, 3);
			for(int i = 0; i < checkSum.Length; i++)
				if(sequenceStr[i] != checkSum[i])// Invalid Serial number
					return -1;
			// Little-endian: seq[0] is the low byte, giving at most 20 bits.
			int serialNumber = (int)seq[0] | ((int)seq[1] << 8) 
				| ((int)seq[2] << 16); 
			return serialNumber;
		}
	}


	/// <summary>
	/// Reversible byte mixing and the 5-bit text encoding used by all codes.
	/// </summary>
	internal class BitTimingResponse
	{
		
		public BitTimingResponse()
		{

		}

		/// <summary>
		/// Works on a clone, so the input array is left unchanged. Runs Length+1 passes; each pass
		/// adds, modulo 256, the key byte XOR the preceding cyclic neighbour to Length-1 positions,
		/// shifting the start by one per pass. keyString must be non-empty, since its length is a
		/// modulus.
		/// </summary>
		public byte[] Enc(byte[] enc, string keyString)
		{
			byte[] inc = (byte[])enc.Clone();
			byte[] cc = Encoding.ASCII.GetBytes(keyString);
			for(int pass = 0; pass <= inc.Length; pass++)
			{
				for(int b = 0; b < inc.Length - 1; b++)
				{
					int I0 = (b + pass) % inc.Length;
					int I1 = I0 == 0 ? inc.Length - 1 : I0 - 1;
					int I2 = (pass * (inc.Length - 1) + I0) % cc.Length;
					inc[I0] += (byte)(cc[I2] ^ inc[I1]);
				}
			}
			return inc;
		}

		/// <summary>
		/// Undoes Enc by running the same steps in reverse order with subtraction. This works
		/// because each step reads a neighbour other than the byte it changes, and that neighbour
		/// still holds the value Enc saw.
		/// </summary>
		public byte[] Dec(byte[] buffer, string keyString)
		{
			buffer = (byte[])buffer.Clone();
			byte[] cc = Encoding.ASCII.GetBytes(keyString);
			for(int pass = buffer.Length; pass >= 0; pass--)
			{
				for(int b = buffer.Length - 2; b >= 0; b--)
				{
					int I0 = (b + pass) % buffer.Length;
					int I1 = I0 == 0 ? buffer.Length - 1 : I0 - 1;
					int I2 = (pass * (buffer.Length - 1) + I0) % cc.Length;
					buffer[I0] -= (byte)(cc[I2] ^ buffer[I1]);
				}
			}
			return buffer;
		}
		
		/// <summary>
		/// Returns up to count bits, at most 8, starting at bit start, least significant first. It
		/// continues into the next byte when needed, and bits past the end of the buffer read as
		/// zero.
		/// </summary>
		private static byte GetBits(byte[] buffer, int start, int count)
		{
			byte result = (byte)0, reg;
			int bt = start / 8;
			if(bt >= buffer.Length)
				return (byte)0;
			reg = buffer[bt];
			int shift = start % 8;
			int val = 0;
			for( int i = shift; i - shift < count && i < 8; i++)
				result |= (byte)(((reg >> i) & 0x01) << val++);
			if(bt + 1 >= buffer.Length)
				return result;
			reg = buffer[bt + 1];
			for(int i = 0; 8 - shift + i < count; i++)
				result |= (byte)(((reg >> i) & 0x01) << val++);
			
			return result;
		}

		/// <summary>
		/// Emits one symbol per 5 bits, rounding up, so 2 bytes give 4 symbols, 3 give 5 and 16
		/// give 26. Codes 0-9 become digits, 10-23 become A-N and 24-31 become P-W, skipping O.
		/// </summary>
		public static string BufferToString(byte[] buffer)
		{
			string result = string.Empty;
			for( int i = 0; i < buffer.Length * 8; i+= 5)
			{
				byte code = GetBits(buffer, i, 5);
				if(code < 10)			 code += 0x30;
				else if(code < 10 + 14)  code = (byte)(code - 10 + 0x41);
				else					 code = (byte)(code - 10 + 0x41 + 1);
				result += Encoding.ASCII.GetString(new byte[]{code}, 0, 1);
			}

			return result;
		}

		public static byte[] StringToBuffer(string str)
		{
			// Since each character represents 5 bits this will create a buffer that 
			// is at least as large, but more likely to have "training" zeros.
			byte[] result = new byte[(str.Length * 5) / 8 + 
				((str.Length * 5) % 8 == 0 ? 0 : 1)];
			int frameOffset = 0;
			for(int strIndex = 0; strIndex < str.Length; strIndex++)
			{
				byte[] codeNum = new byte[1];
				Encoding.ASCII.GetBytes(str, strIndex, 1, codeNum, 0);
				byte codeChar = codeNum[0];
				byte code;
				// Reverses BufferToString's mapping; characters from O upward are shifted down by
				// one because O is skipped.
				if(codeChar >= (byte)'0' && codeChar <= (byte)'9')
					code = (byte)(codeChar - (byte)'0');
				else if(codeChar < (byte)'O') 
					code = (byte)(codeChar - 0x41 + 10);
				else 
					code = (byte)(codeChar - 0x41 - 1 + 10);
				// Bits are written least significant first and continue across byte boundaries;
				// for example, 20 symbols fill 100 bits of 13 bytes, leaving 4 zero bits at the
				// end.
				for(int byteOffset = 0; byteOffset < 5; byteOffset++)
				{
					int index = frameOffset / 8;
					if((((code) >> byteOffset) & 0x01) == 1)
						result[index] |= (byte)(1 << (frameOffset % 8));
					frameOffset++;
				}
			}

			return result;
		}
	}
}
