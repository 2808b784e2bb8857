/*
 * Decodes a string by XOR-ing each character's low and high bytes with a running seed, taken from
 * the assembly's public key token plus an offset, then swapping them and interning the result.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;

internal class StringDecoder
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static string DecodeString(string encoded, int offset)
	{
		int seed = Seed + offset;
		char[] array = encoded.ToCharArray();
		for (int i = 0; i < array.Length; i++)
		{
			array[i] = (char)((array[i] & 255 ^ seed++) << 8 | (byte)(array[i] >> 8 ^ seed++));
		}
		return string.Intern(new string(array));
	}

	private static readonly int Seed = BitConverter.ToInt32(Assembly.GetExecutingAssembly().GetName().GetPublicKeyToken(), 4);
}
