/*
 * Loads UI strings from XML files in a "Language" folder under the application's start path and
 * serves them through one static instance. The constructor lists the files named by the program
 * prefix and a culture. Only when an en-US file exists does it load the system culture's strings
 * into a key-to-text table. Translate looks a key up in that table and, on a miss, loads en-US for
 * a moment to look there before loading the previous language again.
 */
namespace Localization2
{
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;


[DefaultMember("Item")]
internal class Localizer
{
	private static Localizer instance;

	private string languageFolder;

	private string filePrefix;

	private string fileExtension;

	private string systemCulture;

	private string currentLanguage;

	/// <summary>
	/// Key to text for the current language only; it is cleared and refilled on each switch.
	/// </summary>
	private SortedList entries;

	/// <summary>
	/// Culture name taken from the file name, mapped to that file name.
	/// </summary>
	private SortedList languageFiles;

	/// <summary>
	/// True only when the folder exists and holds an en-US file; otherwise nothing is loaded at
	/// startup.
	/// </summary>
	private bool isLocalized;

	static Localizer()
	{
		instance = new Localizer();
	}

	public static Localizer GetInstance()
	{
		return instance;
	}

	public bool IsLocalized()
	{
		return isLocalized;
	}

	public Localizer()
	{
		entries = new SortedList();
		languageFiles = new SortedList();
		languageFolder = Path.Combine(Application.StartupPath, "Language");
		filePrefix = StringUtils.SizeFormatter.ProgramNameShort.ToLower() + "_";
		fileExtension = "xml";
		systemCulture = CultureInfo.CurrentCulture.Name;
		isLocalized = FindLanguageFiles();
		if (isLocalized)
		{
			LoadLanguage(systemCulture);
		}
	}

	/// <summary>
	/// When no file matches, it falls back to a culture built from the system culture's language
	/// part ("de-AT" gives "de-DE"), else to en-US. Any error stops loading silently, and
	/// currentLanguage is still set in finally.
	/// </summary>
	private void LoadLanguage(string language)
	{
		XmlTextReader xmlTextReader = null;
		try
		{
			if (language == null || language.Length == 0)
			{
				language = systemCulture;
			}
			if (!languageFiles.Contains(language))
			{
				string[] array = null;
				array = systemCulture.Split("-".ToCharArray());
				string neutralCulture = array[0] + "-" + array[0].ToUpper();
				if (languageFiles.Contains(neutralCulture))
				{
					language = neutralCulture;
				}
				else
				{
					language = "en-US";
				}
			}
			string fileName = languageFiles[language].ToString();
			xmlTextReader = new XmlTextReader(Path.Combine(languageFolder, fileName));
			xmlTextReader.XmlResolver = null;
			while (xmlTextReader.Read())
			{
				// Only the first entry for a key is kept; later duplicates are skipped, and "\n"
				// escapes become newlines.
				if (xmlTextReader.NodeType == XmlNodeType.Element && xmlTextReader.LocalName.Equals("entry") && !entries.Contains(xmlTextReader["key"]))
				{
					try
					{
						entries.Add(xmlTextReader["key"], xmlTextReader.ReadString().Replace("\\n", "\n"));
					}
					catch (Exception)
					{
					}
				}
			}
		}
		catch (Exception)
		{
		}
		finally
		{
			if (xmlTextReader != null)
			{
				xmlTextReader.Close();
			}
			currentLanguage = language;
		}
	}

	/// <summary>
	/// Words over 55 characters are returned without lookup. Each miss outside en-US reloads two
	/// files, and the lock keeps other Translate calls from seeing the swapped table. Any
	/// exception, including a null word, gives an empty string.
	/// </summary>
	public string Translate(string word)
	{
		try
		{
			if (word.Length > 55)
			{
				return word;
			}
			lock (this)
			{
				string text = (string)entries[word];
				if (text == null && currentLanguage != "en-US")
				{
					string previousLanguage = currentLanguage;
					Language = "en-US";
					text = (string)entries[word];
					Language = previousLanguage;
				}
				if (text == null)
				{
					text = word;
				}
				return text;
			}
		}
		catch
		{
			return "";
		}
	}

	public string Language
	{
		get
		{
			return currentLanguage;
		}
		// Cleared first because LoadLanguage skips keys that are already present.
		set
		{
			entries.Clear();
			LoadLanguage(value);
		}
	}

	public string[] GetAvailableLanguages()
	{
		string[] languages = new string[languageFiles.Count];
		IList keyList = languageFiles.GetKeyList();
		for (int i = 0; i < languageFiles.Count; i++)
		{
			languages[i] = keyList[i].ToString();
		}
		return languages;
	}

	private bool FindLanguageFiles()
	{
		DirectoryInfo directoryInfo = new DirectoryInfo(languageFolder);
		bool result;
		if (!directoryInfo.Exists)
		{
			result = false;
		}
		else
		{
			FileSystemInfo[] files = directoryInfo.GetFiles(filePrefix + "*." + fileExtension);
			for (int i = 0; i < files.Length; i++)
			{
				FileSystemInfo fileSystemInfo = files[i];
				// The culture is whatever sits between the prefix and the extension, so a file
				// named prefix plus "fr-FR.xml" is listed under fr-FR.
				Regex regex = new Regex(filePrefix + "(?<lang>.*)\\." + fileExtension, RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.IgnorePatternWhitespace);
				string lang = regex.Match(fileSystemInfo.Name).Result("${lang}");
				if (!languageFiles.ContainsKey(lang))
				{
					languageFiles.Add(lang, fileSystemInfo.Name);
				}
			}
			// True only if en-US exists, because it is the last fallback.
			result = languageFiles.Contains("en-US");
		}
		return result;
	}

	public string TranslateFormat(string word, params object[] p)
	{
		return string.Format(Translate(word), p);
	}
}
}
