/*
 * Exposes a static front over one shared SSMBaseLanguage instance, built for the executing
 * assembly. Every member forwards to that instance, so registration, loading and lookups through
 * any member act on the same state.
 */
using System;
using System.Collections;
using System.Reflection;
using LorvoRa;
using LorvoRa.Language;

namespace QUATEVOLanguage
{
	public class QUATEVOStrings
	{
		/// <summary>
		/// GetExecutingAssembly here gives the assembly containing this class; the static
		/// initialiser creates the instance once per type.
		/// </summary>
		private static SSMBaseLanguage Language = new SSMBaseLanguage(false, Assembly.GetExecutingAssembly());

		public static bool TranslationBuild
		{
			get { return Language.TranslationBuild; }
			set { Language.TranslationBuild = value; }
		}

		public static string TranslationLanguageFilesPath
		{
			get { return Language.GetTranslationLanguageFilesPath(); }
			// Assigning this property makes the same call as RegisterTranslationLanguageFilesPath
			// below.
			set { Language.RegisterTranslationLanguageFilesPath(value); }
		}

		public static ArrayList LanguageNames { get { return Language.LanguageNames; } }
		public static string RegisteredLanguage { get { return Language.GetRegisteredLanguage(); } }

		public static string GetEnglishName(String language) {
			return Language.GetEnglishName(language);
		}
		public static string GetForeignName(String language) {
			return Language.GetForeignName(language);
		}
		public static void LoadLanguage(String language) {
			Language.LoadLanguage(language);
		}
		public static void RegisterLanguage(String language) {
			Language.RegisterLanguage(language);
		}
		public static void RegisterTranslationLanguageFilesPath(string path) {
			Language.RegisterTranslationLanguageFilesPath(path);
		}
		/// <summary>
		/// Lookups see whatever earlier Register and Load calls left on the shared instance.
		/// </summary>
		public static string STR(String str) {
			return Language.STR(str);
		}
	}
}
