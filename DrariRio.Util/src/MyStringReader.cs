/*
 * A StringReader with parsing helpers. GetWord returns the next word, bounded by a delimiter or by
 * double quotes. ReadInt parses an optionally negative integer in decimal or in 0x-prefixed hex.
 * Each helper also consumes the character that ends the token.
 */
using System;
using System.Text;
using System.IO;

namespace DrariRio.Util
{
	/// <summary>
	/// MyStringReader - implements useful StringReader (special reader) primitives.
	/// </summary>
	public class MyStringReader : StringReader
	{
		public MyStringReader(string str) : base(str)
		{
		}

		/// <summary>
		/// Returns "" at end of input. The delimiter or closing quote is read and dropped, and a
		/// read of -1 or 0 also ends the word.
		/// </summary>
		public string GetWord(int delimiter)
		{
			StringBuilder sb = new StringBuilder(100);

			int ch = Read();

			if (ch == -1)
			{
				return "";
			}

			// if ch starts with ", return until next "
			if (ch == '"')
			{
				while ((ch = Read()) > 0 && ch != '"')
				{
					sb.Append((char) ch);
				}
			}
			else
			{
				// read until delimiter	
				sb.Append((char) ch);
				while ((ch = Read()) > 0 && ch != delimiter)
				{
					sb.Append((char) ch);
				}
			}

			return sb.ToString();
		
		}

		public string GetWord()
		{
			return GetWord(' ');
		}

		/// <summary>
		/// Accumulates hex digits until the first non-hex character, which is consumed; with no
		/// digits it returns 0. Example: "1F " gives 1*16+15 = 31.
		/// </summary>
		private int ReadHex()
		{
			int sum = 0;
			while (true)
			{
				int ch = Read();

				if (ch >= '0' && ch <= '9')
					ch -= '0';
				else if (ch >= 'a' && ch <= 'f')
					ch = ch - 'a' + 10;
				else if (ch >='A' && ch <= 'F')
					ch = ch - 'A' + 10;
				else
					return sum;

				sum = sum * 16 + ch;
			}
		}

		/// <summary>
		/// Returns Int32.MinValue when no digit follows the blanks and optional sign. Examples:
		/// "-0x10" gives -16, and "012" gives 12 because the leading 0 adds nothing.
		/// </summary>
		public int ReadInt()
		{
			int ch = Read();

			while (ch == ' ' || ch=='\t')
				ch =Read();

			bool bNegative = false;
			if (ch=='-')
			{
				bNegative = true;
				ch =Read(); 
			}

			if (ch >='0' && ch <= '9')
			{
				int sum = 0;
				if (ch=='0')
				{
					ch = Read();
					if (ch == 'x' || ch == 'X')
					{
						return bNegative ? -ReadHex() : ReadHex();
					}
				}

				// decimal number
				while (ch >= '0' && ch <= '9')	
				{
					sum = sum * 10 + ch - '0';
					ch = Read();
				} 

				if (bNegative)
					sum = -sum;

				return sum;
			}
			else
				return Int32.MinValue;

		}
	}
}
