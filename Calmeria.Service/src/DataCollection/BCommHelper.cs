/*
 * Static, stateless helpers that convert text between big-endian and little-endian UTF-16 bytes,
 * write each character's code as hex, and map Norwegian and Swedish letters onto ASCII
 * punctuation.
 */
using System;
using System.Text;

namespace Calmeria.Service.DataCollection
{
	public static class BCommHelper
	{
		public static string ConvertBigEndianBytesToString(byte[] data, int index, int count)
		{
			Encoding encoding1 = Encoding.Unicode;
			Encoding encoding2 = Encoding.BigEndianUnicode;
			byte[] bytes = data;
			// Only the count bytes starting at index are read as big-endian UTF-16; the rest of
			// the array is ignored.
			byte[] newdata = Encoding.Convert(encoding2, encoding1, bytes, index, count);
			return encoding1.GetString(newdata);
		}

		public static byte[] ConvertStringToBigendianUnicode(string s)
		{
			Encoding unicode = Encoding.Unicode;
			Encoding encoding = Encoding.BigEndianUnicode;
			byte[] bytes = unicode.GetBytes(s);
			return Encoding.Convert(unicode, encoding, bytes);
		}

		public static string ConvertStringToHexString(string data)
		{
			StringBuilder retValue = new StringBuilder(data.Length * 2);

			foreach (char c in data.ToCharArray()) {
			    int value = System.Convert.ToInt32(c);
				// "{0:X}" has no width, so 'A' (65) gives "41" but '\n' (10) gives just "A".
				retValue.Append(String.Format("{0:X}", value));
			}

			return retValue.ToString();
		}

		public static string ReplaceNorwegianCharacters(string input)
		{
		    const string sourceChars = "æÆøØåÅ";
		    const string destChars = "{[|\\}]";
			string outText = input;
			for (int index = 0; index < sourceChars.Length; index++) {
				outText = outText.Replace(sourceChars[index], destChars[index]);
				const string swedishChars = "äÄöÖåÅ";
				// The Swedish letter at the same index gets the same target, so 'ø' and 'ö' both
				// become '|'.
				outText = outText.Replace(swedishChars[index], destChars[index]);
			}
			return outText;
		}
	}
}
