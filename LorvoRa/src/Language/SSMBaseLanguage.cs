using System;
using System.Collections;
using System.Reflection;
using System.IO;
using System.Text;

namespace LorvoRa.Language
{
	/// <summary>
	/// Class Description:
	/// This class contains all the details necessary to search for, access, and receive strings
	/// that exist in the various .lang language files that have been assembled. This class enables
	/// dynamic instantiation of only the language file you need which saves on memory, and it also
	/// provides access to the various production language files where as before the localization 
	/// controller only supported localization for translation languages.
	/// Some definitions:
	/// The translation language assembly is assembly compiled for the translation languages the
	/// we have the capability to make instantaneous changes to the language files and then recompile
	/// a new version to test our changes.  The concept here is that we don't publish this version, 
	/// only our translators are going to use it, and we'll use it to update the language
	/// files. After we are finished and the production language files are updated we won't 
	/// compile another version of the translation language.
	/// 
	/// The production language assembly is assembly compiled for the production languages. In this
	/// mode there is no direct access to the language files that are compiled, and so once the 
	/// translation languages are updated and compiled into the final production assembly there should
	/// be no need to make changes to the language files.
	/// </summary>	

	public class SSMBaseLanguage
	{
		/// <summary>
		/// registry root under which the language settings are stored.
		/// </summary>	
		const uint HKEY_CURRENT_USER = 0x80000001;

		//***********************Member Variables***********************//
		/// <summary>
		/// switch that determines whether or not
		/// we're using translation or the production language assemblies.
		/// </summary>	
		bool _translationBuild;
		
		/// <summary>
		/// language names read from the translation language files, this is directly read from the 
		/// FOREIGN NAME= field of the language file.
		/// </summary>	
		ArrayList _languageNames;

		/// <summary>
		/// this is the name of the language(s) as represented on the file system, it's typically
		/// english (converted to lower case) + "_" + 3-letter-id + ".lang":  ex english_deu.lang
		/// </summary>	
		ArrayList _languageFiles;
		
		/// <summary>
		/// the language description in English.  If no english is listed, then assume the
		/// target language is English already.
		/// </summary>	
		ArrayList _englishNames;

		/// <summary>
		/// Lists od all strings paired with their keys which act as entry points into the
		/// hashtable.
		/// </summary>	
		Hashtable _strings;

		/// <summary>
		/// reference to the assembly when a non-translation build is loaded.
		/// </summary>	
		Assembly _assembly;		
		
		//***********************Constructor************************//
		/// <summary>
		/// constructor for the SSMBaseLanguage class, finds the available languages and loads
		/// the strings of the registered language.
		/// </summary>
		/// <param name="isTranslatorBuild">Loads translation language asembly not embedded assebly if true.</param>
		/// <param name="assembly">If not null, contains reference to embedded resource assembly which contains the language files, including english.</param>
		public SSMBaseLanguage(bool isTranslatorBuild, Assembly assembly)
		{
			// Language names must be fetched before reading the registry choice, because
			// validation looks names up in those lists.
			_strings = new Hashtable();
			_translationBuild = isTranslatorBuild;
			if (assembly != null)
				_assembly = assembly;
			else
				_assembly = Assembly.GetExecutingAssembly();
			FetchLanguages();
			FetchStrings(GetRegisteredLanguage());
		}
		
		//***********************Accessors/Mutators************************//
		
		//specifies whether most of the functions should play along when 
		//we're using the translation language files instead of those in 
		//the assembly
		public bool TranslationBuild
		{
			get { return _translationBuild; }
			set { _translationBuild = value; }
		}
		
		public ArrayList LanguageNames
		{
			get { return _languageNames; }
			set { _languageNames = value; }
		}

		/// <summary>
		/// Rebuilds the language lists before loading, so files added since construction are seen.
		/// </summary>
		public void LoadLanguage(string language)
		{
			FetchLanguages();
			FetchStrings(language);
		}
		
		//***********************Public Methods************************//
		
		//-------------------FETCH-------------------//
		
		/// <summary>
		/// Acquires the names of the languages from the various language files. Depending on whether
		/// the imported streams are from the translation or production languages files it will instantiate
		/// the various string buffers and parsing appropriately.
		/// </summary>
		private ArrayList FetchLanguages()
		{
			// Holds disk paths in a translation build, or resource names from the assembly
			// otherwise.
			string [] fileManifestNames = null;
			StreamReader sr = null;
			
			// Lists are cleared, not recreated, so callers holding LanguageNames see it refilled.
			if (_languageFiles != null)
			{
				_languageFiles.Clear();
			}
			if (_languageNames != null)
			{
				_languageNames.Clear();
			}
			if (_englishNames != null)
			{
				_englishNames.Clear();
			}

			if (_translationBuild)
			{
				//get a list of files in the translation languages directory (go grab em
				//directly off the file system)
				BaseRegistry registry = new BaseRegistry(BaseGlobals.FullFramework);
				string path = registry.GetString(HKEY_CURRENT_USER, @"Software\OBDELIN\SSMCE", @"LanguageFilesPath");
				// A missing or unset path leaves no files, and the lists below stay empty.
				if (Directory.Exists(path))
				{
					fileManifestNames = Directory.GetFiles(path);
				}
			}
			else
			{
				//get a rundown of the language and language files currently in the embedded
				//language library -- why spend all this time on dynamically fetching all these files just to know
				//what languages are available? determining languages this way makes it far easier to add changes...since
				//we're embedding .lang files -- we might as well just grab them directly from the list of embedded resources
				fileManifestNames = _assembly.GetManifestResourceNames();
			}

			if (fileManifestNames != null)
			{
				for (int i = 0;i < fileManifestNames.Length;i++)
				{
					// Only names ending in ".lang" are read; every other file or resource is
					// ignored.
					if (fileManifestNames[i].EndsWith(".lang"))
					{
						if (!_translationBuild)
						{
							//we read the embedded resource stream
							Stream str = _assembly.GetManifestResourceStream(fileManifestNames[i]);
							if (str != null)
							{
								sr = new StreamReader(str, Encoding.Unicode);
							}
							//since these are embedded resources, we use the fullpath exp to find the name later
						}
						else
						{
							//translation build we get the language files by the file path
							sr = new StreamReader(fileManifestNames[i], Encoding.Unicode);
						}
						
						if (sr != null)
						{
							// Only the first ENGLISH NAME line decides; the file is closed after
							// the first line read whether or not it matched, so the name pair must
							// open the file.
							while (!sr.EndOfStream)
							{
								//english version first, then foreign
								string line = sr.ReadLine();
								// Expected as ENGLISH NAME = name; with FOREIGN NAME = name; on
								// the very next line.
								if (line.Contains(@"ENGLISH NAME") && line.EndsWith(@";") && line.Contains(@"="))
								{
									//encountered the name for this language in English
									//standardizes the ENGLISH NAME= field, eliminates "ENGLISH NAME = "
									//and the trailing ';'.
									string transLine = line.Replace(@"ENGLISH NAME", @" ");
									transLine = transLine.Replace('=', ' ');
									transLine = transLine.Replace(';', ' ');
									transLine = transLine.Trim();
	
									if (_englishNames == null)
									{
										_englishNames = new ArrayList();
									}
									_englishNames.Add(transLine);
									
									//always read the next line for the foreign language version
									line = sr.ReadLine();
									if (line.Contains(@"FOREIGN NAME") && line.EndsWith(@";") && line.Contains(@"="))
									{
										//standardizes the FOREIGN NAME= field, eliminates "FOREIGN NAME = "
										//and the trailing ';'.
										transLine = line.Replace(@"FOREIGN NAME", @" ");
										transLine = transLine.Replace('=', ' ');
										transLine = transLine.Replace(';', ' ');
										transLine = transLine.Trim();
		
										if (_languageNames == null)
										{
											_languageNames = new ArrayList();
										}
										_languageNames.Add(transLine);
												
										if (_languageFiles == null)
										{
											_languageFiles = new ArrayList();
										}
										// A file is listed only when both names are present, but
										// an English name is added even without a foreign one,
										// which can shift the pairing across entries.
										_languageFiles.Add(fileManifestNames[i]);
									}
								}
					
								//should always have a treatment of the language names at this point.
								sr.Close();
								break;
							}
						}
					}
				}
			}
			//prefix the file and english name entries with the language name so they
			//keep their pairing when sorted
			for (int i = 0;i < _languageNames.Count;i++)
			{
				string temp = (string)_languageNames[i] + (string)_languageFiles[i];
				_languageFiles[i] = temp;
				temp = (string)_languageNames[i] + (string)_englishNames[i];
				_englishNames[i] = temp;
			}
			//now we'll sort the things here so things are always presented in the same order
			_languageFiles.Sort();
			_languageNames.Sort();
			_englishNames.Sort();
			//now that we have them sorted, we can strip the language name identifiers off the front of the file
			//and english name entries.  Note language name and english name will now index consistently with the corresponding language entry.

			for (int i = 0;i < _languageNames.Count;i++)
			{
				string fileName = (string)_languageFiles[i];
				// The prefix is removed by the length of the sorted foreign name at the same
				// index, which relies on the three lists sorting alike.
				fileName = fileName.Remove(0, ((string)_languageNames[i]).Length);
				_languageFiles[i] = fileName;
				fileName = (string)_englishNames[i];
				fileName = fileName.Remove(0, ((string)_languageNames[i]).Length);
				_englishNames[i] = fileName;
			}
			return _languageNames;
		}
		
		
		//-------------------SET AND REGISTER-------------------//
		public void RegisterTranslationLanguageFilesPath(string path)
		{
			BaseRegistry registry = new BaseRegistry(BaseGlobals.FullFramework);
			registry.SetString(HKEY_CURRENT_USER, @"Software\OBDELIN\SSMCE", @"LanguageFilesPath", path);
		}
		
		/// <summary>
		/// returns the path where the translation language files are normally kept, indirectly
		/// this is also the path to store files we create for the translation process.
		/// </summary>
		public string GetTranslationLanguageFilesPath()
		{
			BaseRegistry registry = new BaseRegistry(BaseGlobals.FullFramework);
			String stored = registry.GetString(HKEY_CURRENT_USER, @"Software\OBDELIN\SSMCE",
				@"LanguageFilesPath");
			// Falls back when the stored path is missing: the device documents folder, or the
			// assembly folder on the desktop.
			if (Directory.Exists(stored))
			{
				return stored;
			}
			//temporary hardcoding
			string path = @"\My Documents";
			if (BaseGlobals.FullFramework)
			{
				// CodeBase is a URI form of the location, so the folder returned may keep a file:
				// prefix.
				path = Path.GetDirectoryName(_assembly.GetName().CodeBase);
			}

			return path;
		}
		
		/// <summary>
		/// returns the currently registered language where the language name matches the language
		/// names available in the various resource manifest name path/filenames in the assemblies
		/// currently being used.
		/// </summary>
		public string GetRegisteredLanguage()
		{
			//try to load the currently registered language, if it's invalid or empty, load English
			BaseRegistry registry = new BaseRegistry(BaseGlobals.FullFramework);
			string language = registry.GetString(HKEY_CURRENT_USER, @"Software\OBDELIN\SSMCE", "Language");
			// An empty or unknown stored language loads English instead.
			if (language == "" || !IsValidLanguage(language))
				language = "English";
			return language;
		}
		
		/// <summary>
		/// neededby external functions to verify the language
		/// </summary>
		/// <param name="language">Verifies whether or not the language is current</param>
		public bool IsValidLanguage(string language)
		{
			// Accepts both the foreign and the English form of a name.
			for (int i = 0;i < _languageNames.Count;i++)
			{
				if (language == (string)_languageNames[i])
					return true;
				if (language == (string)_englishNames[i])
					return true;
			}
			return false;
		}
		
		/// <summary>
		/// Registers the specified language in the registry, falling back to English when
		/// the language is not valid. If success returns true otherwise false.
		/// </summary>
		/// <param name="language">Name of the language to register.</param>
		public bool RegisterLanguage(string language)
		{
			bool success = true;
			// The name is turned into its English form first, so the registry always stores
			// English names; an unknown name becomes NO_ENGLISH_NAME and then English.
			language = GetEnglishName(language);
			
			//registers the selected language into the registry
			if (!IsValidLanguage(language))
			{
				language = "English";
				success = false;
			}

			BaseRegistry registry = new BaseRegistry(BaseGlobals.FullFramework);
			registry.SetString(HKEY_CURRENT_USER, @"Software\OBDELIN\SSMCE", "Language", language);
			
			return success;
		}
		
		/// <summary>
		/// Locates the English name version that matches the passed language string passed the
		/// langauge should already be converted to English
		/// </summary>
		/// <param name="language">name of the language we want in English</param>
		/// <returns>English name of the language requested</returns>
		public string GetEnglishName(string language)
		{
			//if a valid forign term was selected, get the english name for the language selected
			for (int i = 0;i < _englishNames.Count;i++)
			{
				// Returns the input unchanged when it already is an English name.
				if (language == (string)_englishNames[i])
					return language;
			}
			for (int i = 0;i < _languageNames.Count;i++)
			{
				if (language == (string)_languageNames[i])
				{
					//make sure an english name exists for this index
					if (_englishNames.Count > i)
						return (string)_englishNames[i];
				}
			}
			return "NO_ENGLISH_NAME";
		}
		
		/// <summary>
		/// Locates the foreign name version that matches the passed language string
		/// </summary>
		/// <param name="language">language that we would like the foreign name of</param>
		/// <returns>foreign version of the language name requested</returns>
		public string GetForeignName(string language)
		{
			// English names map to their foreign form; a foreign name is returned as given.
			for (int i = 0;i < _englishNames.Count;i++)
			{
				if (language == (string)_englishNames[i])
				{
					if (_languageNames.Count > i)
						return (string)_languageNames[i];
				}
			}
			for (int i = 0;i < _languageNames.Count;i++)
			{
				if (language == (string)_languageNames[i])
					return (string)_languageNames[i];
			}
			return "NO_FOREIGN_NAME";
		}

		/// <summary>
		/// Locates the correct language and fills the strings hashtable with the corresponding
		/// string paires for the specified language
		/// </summary>
		/// <param name="language">the language from which to create the string hashtable</param>
		private int FetchStrings(string language)
		{
			if (_strings == null)
			{
				_strings = new Hashtable();
			}
			else
			{
				_strings.Clear();
			}

			string langFile = "";
			int dups = 0;
			
			// make sure that our target language is really foreign (that's what the language
			// files are labeled as :-/
			language = GetForeignName(language);
			int i;
			
			//find the indicated language file (the resource manifest path/name in this case)
			for (i = 0;i < _languageNames.Count;i++)
			{
				// No match leaves langFile empty, and the read below then finds no stream or
				// fails.
				if ((string)_languageNames[i] == language)
				{
					langFile = (string)_languageFiles[i];
					break;
				}
			}

			StreamReader sr = null;
			Stream langStream = null;
			try
			{
				if (!_translationBuild)
				{
					//get a resource stream from the assembly
					langStream = _assembly.GetManifestResourceStream(langFile);
					if (langStream != null)
					{
						sr = new StreamReader(langStream, Encoding.Unicode);
						//since these are embedded resources, we use the fullpath exp to find the name later
					}
				}
				else
				{
					//load the indicated translation langauge directly off the filesystem
					sr = new StreamReader(langFile, Encoding.Unicode);
				}
			}
			catch
			{
				// Any failure opening the file leaves the table empty, so STR returns keys as
				// given.
				return 0;
			}
			
			if (sr != null)
			{
				while (!sr.EndOfStream)
				{
					string line = sr.ReadLine();
					//string pairs are indicated as
					// "ParsePreambleLengthCheck" = "ParsePreambleLengthCheck";
					int left = line.IndexOf('"');
					// Only lines whose very first character is a quote are string pairs.
					if (left == 0)
					{
						int pos = -1;
						int split = -1;
						// Four spacings around = are accepted; pos is the separator length to
						// skip, e.g. " = with quotes is 5.
						if (line.Contains("\" = \""))
						{
							split = line.IndexOf("\" = \"", left + 1);
							pos = 5;
						}
						else if (line.Contains("\"= \""))
						{
							split = line.IndexOf("\"= \"", left + 1);
							pos = 4;
						}
						else if (line.Contains("\" =\""))
						{
							split = line.IndexOf("\" =\"", left + 1);
							pos = 4;
						}
						else if (line.Contains("\"=\""))
						{
							split = line.IndexOf("\"=\"", left + 1);
							pos = 3;
						}
						if (split > left)
						{
							// Key length is split - 1, which works only because the opening quote
							// is at index 0.
							string key = line.Substring(left + 1, split - 1);
							left = line.LastIndexOf('"');
							//only ADD to the language if we've got a valid line pair from the language table
							if (split < left)
							{
								// Value runs from after the separator to the last quote on the
								// line, so quotes inside a value are kept.
								string val = line.Substring(split + pos, left - split - pos);
								try
								{
									// A repeated key keeps its first value; later ones are only
									// counted.
									_strings.Add(key, val);
								}
								catch (Exception)
								{
									dups++;
									//error adinding a string to the table
								}
							}
						}
					}
				}
			}

			return _strings.Count;
		}
		
		/// <summary>
		/// Returns the string for the particular language requested, foreign if the passed key
		/// is also foreign.
		/// </summary>
		/// <param name="key">identifies the browse string to return</param>
		public string STR(string key)
		{
			string val = "";
			try
			{
				val = (string)_strings[key];
				// Missing keys return the key itself, so untranslated text still shows something.
				if (val == null)
				{
					//no translation found, fall back to the key itself
					val = key;
				}
			}
			catch
			{
				val = key;
			}

			return val;
		}
	}
}
