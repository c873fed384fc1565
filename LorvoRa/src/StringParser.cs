/*
 * Checks whether a string looks like a plain decimal number: only digits, at most one decimal
 * point, and a minus sign allowed only as the first character.
 */
namespace LorvoRa
{
	public class StringParser
	{
		public StringParser()
		{
		}

		// Could use regular expressions in .NET CF.
		public bool IsStringNumeric(string str)
		{
			bool retVal = false;
			
			bool haveDecPoint = false;
			// An empty string stays false; any other string starts as true until some character
			// rules it out.
			if (str.Length > 0)
				retVal = true;
			for (int i=0; i<str.Length; i++)
			{
				char c = str[i];
				if (!(c >= '0' && c <= '9'))
				{
					if (c != '.' && c != '-')
					{
						retVal = false;
						break;
					}
				}
				// A minus sign is accepted only at index 0, so "-3.5" passes but "3-5" fails at
				// index 1.
				if (c == '-' && i != 0)
				{
					retVal = false;
					break;
				}
				if (c == '.')
				{			
					if (haveDecPoint == true)
					{
						retVal = false;
						break;
					}
					else
					{
						haveDecPoint = true;
					}
				}
			}			
			return retVal;
		}
	}
}
