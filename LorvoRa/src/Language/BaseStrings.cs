/*
 * Static access to one shared SSMBaseLanguage: LoadLanguage switches its language, and STR looks
 * strings up through it.
 */
namespace LorvoRa.Language
{
	public class BaseStrings
	{
		private static SSMBaseLanguage Language = new SSMBaseLanguage(false, null);

		static public string STR(string str)
		{
			return Language.STR(str);
		}

		static public void LoadLanguage(string language)
		{
			Language.LoadLanguage(language);
		}
	}
}
