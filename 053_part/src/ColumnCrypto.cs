/*
 * Runs text through the native CBF export and applies that transform to the values of listed
 * DataTable columns. EncryptText and DecryptText send non-empty strings to CallNative, which pads
 * the input, calls CBF and reads back a NUL-trimmed ANSI result. InterleaveStrings merges two
 * strings, and ExtractPayload and ExtractKeyPart take the odd and even positions back out. Command
 * calls with action codes below 1200 report native failures as exceptions, not as empty strings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

internal static class ColumnCrypto
{
	[DllImport("MibelixCBF7", EntryPoint = "CBF", CallingConvention = CallingConvention.StdCall)]
	public static extern IntPtr CBF(int Action, string sIn, string sOut, int length, int stdKey);

	public static string EncryptText(string value, int stdKey = 0)
	{
		string text;
		// An empty value returns "" without calling the native library; a null value throws on
		// Length.
		bool hasValue = value.Length > 0;
		if (hasValue)
		{
			text = CallNative(16734, value, stdKey);
		}
		else
		{
			text = "";
		}
		return text;
	}

	public static string DecryptText(string value, int stdKey = 0)
	{
		string text;
		bool hasValue = value.Length > 0;
		if (hasValue)
		{
			text = CallNative(975812, value, stdKey);
		}
		else
		{
			text = "";
		}
		return text;
	}

	public static DataTable DecryptTableColumns(DataTable table)
	{
		List<string> list = new List<string>();
		int index = 0;
		while (index < ColumnNames.Length)
		{
			list.Add(ColumnNames[index]);
			index++;
		}
		foreach (DataColumn dataColumn in table.Columns)
		{
			if (list.IndexOf(dataColumn.ColumnName) > -1)
			{
				foreach (DataRow dataRow in table.Rows)
				{
					string text = DecryptText(dataRow[dataColumn.ColumnName].ToString(), 0);
					// The result is written back only when it is non-empty or the cell was already
					// empty, so a cell whose native call returned "" keeps its original text.
					if (text.Length > 0 || dataRow[dataColumn.ColumnName].ToString().Length == 0)
					{
						dataRow[dataColumn.ColumnName] = text;
					}
				}
			}
		}
		return table;
	}

	public static DataTable EncryptTableColumns(DataTable table)
	{
		List<string> list = new List<string>();
		int index = 0;
		while (index < ColumnNames.Length)
		{
			list.Add(ColumnNames[index]);
			index++;
		}
		foreach (DataColumn dataColumn in table.Columns)
		{
			if (list.IndexOf(dataColumn.ColumnName) > -1)
			{
				foreach (DataRow dataRow in table.Rows)
				{
					string text = EncryptText(dataRow[dataColumn.ColumnName].ToString(), 0);
					if (text.Length > 0 || dataRow[dataColumn.ColumnName].ToString().Length == 0)
					{
						dataRow[dataColumn.ColumnName] = text;
					}
				}
			}
		}
		return table;
	}

	public static string GenerateToken()
	{
		char[] alphabet = StringDecoder.DecodeString("", 2).ToCharArray();
		byte[] randomBytes = new byte[1];
		using (RNGCryptoServiceProvider rngcryptoServiceProvider = new RNGCryptoServiceProvider())
		{
			rngcryptoServiceProvider.GetNonZeroBytes(randomBytes);
			randomBytes = new byte[36];
			rngcryptoServiceProvider.GetNonZeroBytes(randomBytes);
		}
		// Each of the 36 non-zero random bytes picks a character by b % alphabet.Length, so the
		// token always has 36 characters.
		StringBuilder stringBuilder = new StringBuilder(36);
		byte[] bytes = randomBytes;
		int index = 0;
		while (index < bytes.Length)
		{
			byte b = bytes[index];
			stringBuilder.Append(alphabet[b % alphabet.Length]);
			index++;
		}
		return stringBuilder.ToString();
	}

	public static bool MatchesEncrypted(string value, string combined)
	{
		value = value.Trim();
		return ExtractPayload(combined) == value;
	}

	public static string ExtractPayload(string combined)
	{
		string text = "";
		int position = 0;
		bool truncated = false;
		// A 72-character input gives positions 1, 3, …, 71, which is 36 characters; an
		// 80-character input gives 88, capped to 72, so the tail from index 72 is appended. Inputs
		// of 36 characters or fewer return "".
		int limit = (combined.Length - 36) * 2;
		if (limit > 72)
		{
			limit = 72;
			truncated = true;
		}
		position = 1;
		while (position < limit)
		{
			text += combined.Substring(position, 1);
			position += 2;
		}
		if (truncated)
		{
			text += combined.Substring(position - 1);
		}
		return text;
	}

	public static bool IsInvalidLength(string value)
	{
		return value.Length != 36;
	}

	public static bool IsValidKey(string combined)
	{
		try
		{
			// Only an exception counts as failure; action 18 is below 1200, so CallNative lets
			// native errors reach this catch, and its string result is ignored.
			string key = ExtractKeyPart(combined);
			CallNative(18, key, 0);
		}
		catch
		{
			return false;
		}
		return true;
	}

	public static bool IsValidKeyDirect(string key)
	{
		try
		{
			CallNative(18, key, 0);
		}
		catch
		{
			return false;
		}
		return true;
	}

	public static bool IsNativeAvailable()
	{
		try
		{
			CallNative(20, "", 1);
		}
		catch
		{
			return false;
		}
		return true;
	}

	public static string ExtractKeyPart(string combined)
	{
		string text = "";
		bool truncated = false;
		int position = 0;
		// For 72 characters this yields positions 0, 2, …, 70. For 50 the limit is 28, giving
		// positions 0 to 26 plus everything from index 28. A capped input gets no tail.
		int limit = (combined.Length - 36) * 2;
		if (limit > 72)
		{
			limit = 72;
			truncated = true;
		}
		try
		{
			while (position < limit)
			{
				text += combined.Substring(position, 1);
				position += 2;
			}
			if (!truncated)
			{
				text += combined.Substring(position);
			}
		}
		catch
		{
			return "";
		}
		return text;
	}

	/// <summary>
	/// Characters alternate starting with second, so second fills the even positions; for first
	/// "ab" and second "XYZ" the result is "XaYbZ".
	/// </summary>
	public static string InterleaveStrings(string first, string second)
	{
		string text = "";
		int index = 0;
		int length = (first.Length > second.Length) ? first.Length : second.Length;
		index = 0;
		while (index < length)
		{
			if (index < second.Length)
			{
				text += second.Substring(index, 1);
			}
			if (index < first.Length)
			{
				text += first.Substring(index, 1);
			}
			index++;
		}
		return text;
	}

	public static void Initialize()
	{
		CallNative(1111, "", 0);
	}

	private static string CallNative(int action, string input, int stdKey = 0)
	{
		try
		{
			string text = input;
			string s = text;
			string result = "";
			// Commands pass input as both buffers and read no result.
			bool isCommand = action < 1200;
			if (isCommand)
			{
				CBF(action, text, s, input.Length, stdKey);
			}
			else
			{
				int length = input.Length;
				// Rounds up to a multiple of four and pads with NUL, so 5 characters become 8.
				int paddedLength = (length + 3) / 4 * 4;
				IntPtr intPtr = Marshal.AllocCoTaskMem(6);
				if (paddedLength > length)
				{
					text = text.PadRight(paddedLength, '\0');
				}
				Marshal.FreeCoTaskMem(intPtr);
				if (action == 16734)
				{
					intPtr = Marshal.AllocCoTaskMem(paddedLength * 2);
				}
				else
				{
					intPtr = Marshal.AllocCoTaskMem(paddedLength);
				}
				Marshal.FreeCoTaskMem(intPtr);
				intPtr = CBF(action, text, s, paddedLength, stdKey);
				// The read length doubles for 16734 and halves otherwise, so 8 padded characters
				// read 16 or 4 bytes.
				if (action == 16734)
				{
					paddedLength *= 2;
				}
				else
				{
					paddedLength /= 2;
				}
				// Cutting at the first NUL drops padding bytes read past the result.
				result = TrimAtNull(Marshal.PtrToStringAnsi(intPtr, paddedLength).ToString().Trim());
			}
			return result;
		}
		// A failed command (action below 1200) reaches its caller, so IsValidKey and
		// IsNativeAvailable can report it; text calls return "".
		catch (Exception) when (action >= 1200)
		{
			return "";
		}
	}

	private static string TrimAtNull(string value)
	{
		string text = "";
		for (int i = 0; i < value.Length; i++)
		{
			char c = value[i];
			if (c == '\0')
			{
				break;
			}
			text += c.ToString();
		}
		return text;
	}

	static ColumnCrypto()
	{
		// Built once at type initialization; the table methods copy this public array on every
		// call.
		ColumnNames = new string[]
		{
			StringDecoder.DecodeString("", 4), StringDecoder.DecodeString("", 7), StringDecoder.DecodeString("", 2), StringDecoder.DecodeString("", 5),
			StringDecoder.DecodeString("", 3), StringDecoder.DecodeString("", 7), StringDecoder.DecodeString("", 8), StringDecoder.DecodeString("", 2),
			StringDecoder.DecodeString("", 6), StringDecoder.DecodeString("", 1), StringDecoder.DecodeString("", 8), StringDecoder.DecodeString("", 7),
			StringDecoder.DecodeString("", 6), StringDecoder.DecodeString("", 7), StringDecoder.DecodeString("", 7), StringDecoder.DecodeString("", 2),
			StringDecoder.DecodeString("", 5), StringDecoder.DecodeString("", 8), StringDecoder.DecodeString("", 2), StringDecoder.DecodeString("", 6),
			StringDecoder.DecodeString("", 3), StringDecoder.DecodeString("", 2), StringDecoder.DecodeString("", 3), StringDecoder.DecodeString("", 1),
			StringDecoder.DecodeString("", 5), StringDecoder.DecodeString("", 6), StringDecoder.DecodeString("", 7), StringDecoder.DecodeString("", 7),
			StringDecoder.DecodeString("", 8), StringDecoder.DecodeString("", 3), StringDecoder.DecodeString("", 2)
		};
	}

	public static string[] ColumnNames;
}
