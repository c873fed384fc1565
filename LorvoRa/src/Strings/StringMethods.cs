/*
 * Estimates the pixel width of a string in Tahoma 7 bold, 8 bold or 8 regular from fixed
 * per-character width tables, with no graphics context. Each measure adds the width from the first
 * table that holds the character, or nothing if no table does. It then adds one gap pixel for each
 * character other than '_' and space. The resize methods trim the string's end and append a suffix
 * until the estimated width fits.
 */
using System;

namespace LorvoRa.Strings
{
	/// <summary>
	/// Summary description for StringMethods.
	/// </summary>
	public class StringMethods
	{
		public static int MeasureTahoma7Bold(string str)
		{
			// Null or empty input measures 0.
			if(str != null && str.Length > 0)
			{
				int pixelCount=0;
				string char1pix="'";
				string char2pix="il,.:;!";
				string char3pix="jt\"- ";
				string char4pix="IJcfrsZ[]|/\\()`";
				// The first matching table wins, so 'Z', which also appears in the 4-pixel table,
				// counts 4.
				string char5pix="=+*?yxvuqponEFLSZabdeghk";
				string char6pix="{}~<>_^$#1234567890BCDGKNPRTUVXY";
				string char7pix="AHOQw&";
				string char8pix="MWm";
				string char9pix="@";
				string char10pix="%";

				for(int i=0;i<str.Length;i++)
				{
					char thechar=str[i];
					if(char1pix.IndexOf(thechar) != -1)
					{
						pixelCount+=1;
					}
					else if(char2pix.IndexOf(thechar) != -1)
					{
						pixelCount+=2;
					}
					else if(char3pix.IndexOf(thechar) != -1)
					{
						pixelCount+=3;
					}
					else if(char4pix.IndexOf(thechar) != -1)
					{
						pixelCount+=4;
					}
					else if(char5pix.IndexOf(thechar) != -1)
					{
						pixelCount+=5;
					}
					else if(char6pix.IndexOf(thechar) != -1)
					{
						pixelCount+=6;
					}
					else if(char7pix.IndexOf(thechar) != -1)
					{
						pixelCount+=7;
					}
					else if(char8pix.IndexOf(thechar) != -1)
					{
						pixelCount+=8;
					}
					else if(char9pix.IndexOf(thechar) != -1)
					{
						pixelCount+=9;
					}
					else if(char10pix.IndexOf(thechar) != -1)
					{
						// '%' adds 11 pixels.
						pixelCount+=11;
					}
					// No gap follows the last character. Example: "il" measures 2 + 1 + 2 = 5.
					if(thechar != '_' && thechar!=' ' && i<(str.Length-1))
					{
						pixelCount+=1;
					}
				}
				return(pixelCount);
			}
			return(0);
		}

		public static int MeasureTahoma8Bold(string str)
		{
			if(str != null)
			{
				if(str.Length > 0)
				{
					// Starts at 1 pixel and adds a gap after every character, including the last.
					// Example: "il" measures 1 + 2 + 1 + 2 + 1 = 7.
					int pixelCount=1;
					string char1pix="il!:;'.,";
					string char2pix="j ";
					string char3pix="frtI()-[]";
					string char4pix="cszCEFJL/\\\"?`";
					string char5pix="abdeghknopquvxyBDKNPSTVXYZ$*{}|1234567890";
					string char6pix="AGHOQRU^_+=";
					string char7pix="w~#&<>";
					string char8pix="M@";
					string char9pix="mW";
					string char10pix="%";

					for(int i=0;i<str.Length;i++)
					{
						char thechar=str[i];
						if(char1pix.IndexOf(thechar) != -1)
						{
							pixelCount+=2;
						}
						else if(char2pix.IndexOf(thechar) != -1)
						{
							pixelCount+=3;
						}
						else if(char3pix.IndexOf(thechar) != -1)
						{
							pixelCount+=4;
						}
						else if(char4pix.IndexOf(thechar) != -1)
						{
							pixelCount+=5;
						}
						else if(char5pix.IndexOf(thechar) != -1)
						{
							pixelCount+=6;
						}
						else if(char6pix.IndexOf(thechar) != -1)
						{
							pixelCount+=7;
						}
						else if(char7pix.IndexOf(thechar) != -1)
						{
							pixelCount+=8;
						}
						else if(char8pix.IndexOf(thechar) != -1)
						{
							pixelCount+=9;
						}
						else if(char9pix.IndexOf(thechar) != -1)
						{
							pixelCount+=11;
						}
						else if(char10pix.IndexOf(thechar) != -1)
						{
							pixelCount+=12;
						}
						if(thechar != '_' && thechar!=' ')
						{
							pixelCount+=1;
						}
					}
					return(pixelCount);
				}
			}
			return(0);
		}
		public static string Tahoma8BoldResizeWidthToPixels(int maxPixels,string str,string suffix)
		{
			int size=MeasureTahoma8Bold(str);
			int suffixlen=suffix.Length+1;
			if(size > maxPixels)
			{
				while(size > maxPixels)
				{
					// Each pass removes suffix length + 1 characters and appends the suffix, so
					// the string gets one character shorter. Example with suffix "..": "abcdef"
					// becomes "abc..", then "ab..". If the string gets shorter than suffix length
					// + 1 before it fits, Remove throws ArgumentOutOfRangeException.
					str=str.Remove(str.Length-suffixlen,suffixlen);
					str=str+suffix;
					size=MeasureTahoma8Bold(str);
				}
			}
			return(str);
		}
		public static string Tahoma7BoldResizeWidthToPixels(int maxPixels,string str,string suffix,int delChars)
		{
			int size=MeasureTahoma7Bold(str);
			if(size > maxPixels)
			{
				if(delChars > 0)
				{
					// delChars characters are dropped and the suffix appended before the loop.
					// size is not re-measured, so the loop runs at least once. Example with
					// "abcdef", "..", delChars 1: "abcde.." becomes "abcd.." on the first pass.
					str=str.Remove(str.Length-delChars,delChars);
				}
				int suffixlen=suffix.Length+1;
				str=str+suffix;
				while(size > maxPixels)
				{
					str=str.Remove(str.Length-suffixlen,suffixlen);
					str=str+suffix;
					size=MeasureTahoma7Bold(str);
				}
			}
			return(str);
		}
		public static int MeasureTahoma8Regular(string str)
		{
			if(str != null)
			{
				if(str.Length > 0)
				{
					// Uses the same scheme as the 8 bold measure: starts at 1 and adds a gap after
					// each character other than '_' and space.
					int pixelCount=1;
					string char1pix="il!'";
					string char2pix="j";
					string char3pix="Ifrst:-[]()|/\\,.\" ;";
					string char4pix="JLckz{}?`";
					string char5pix="BEFKPSTVXYZabdeghnopquvxy$*1234567890";
					string char6pix="AGHNRU_";
					string char7pix="CMOQm~#^&+=<>";
					string char8pix="D";
					string char9pix="Ww@";
					string char10pix="%";

					for(int i=0;i<str.Length;i++)
					{
						char thechar=str[i];
						if(char1pix.IndexOf(thechar) != -1)
						{
							pixelCount+=1;
						}
						else if(char2pix.IndexOf(thechar) != -1)
						{
							pixelCount+=2;
						}
						else if(char3pix.IndexOf(thechar) != -1)
						{
							pixelCount+=3;
						}
						else if(char4pix.IndexOf(thechar) != -1)
						{
							pixelCount+=4;
						}
						else if(char5pix.IndexOf(thechar) != -1)
						{
							pixelCount+=5;
						}
						else if(char6pix.IndexOf(thechar) != -1)
						{
							pixelCount+=6;
						}
						else if(char7pix.IndexOf(thechar) != -1)
						{
							pixelCount+=7;
						}
						else if(char8pix.IndexOf(thechar) != -1)
						{
							pixelCount+=8;
						}
						else if(char9pix.IndexOf(thechar) != -1)
						{
							pixelCount+=9;
						}
						else if(char10pix.IndexOf(thechar) != -1)
						{
							pixelCount+=10;
						}
						if(thechar != '_' && thechar!=' ')
						{
							pixelCount+=1;
						}
					}
					return(pixelCount);
				}
			}
			return(0);
		}

	}
}
