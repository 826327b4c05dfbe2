/*
 * Loads translated strings from XML files in a "Language" folder beside the executable and looks
 * them up by key. A static constructor creates the one shared instance; its constructor maps each
 * language code found in file names to its file, and loads the current culture only when an en-US
 * file exists. LoadLanguage reads every "entry" element into entries, keeping the first value for
 * each key. Translate looks a key up, briefly switches to en-US when the current language lacks
 * it, and otherwise returns the key itself.
 */
using System;
using System.IO;
using System.Globalization;
using System.Collections;
using System.Reflection;

namespace Localization
{
    [DefaultMember("Item")]
    internal class LanguageManager
    {
        private static LanguageManager instance;

        private string languageDirectory;
        private string filePrefix;
        private string fileExtension;
        private string cultureName;
        private string currentLanguage;
        /// <summary>
        /// Key to translated text for the loaded language; cleared whenever Language is set.
        /// </summary>
        private SortedList entries;
        /// <summary>
        /// Language code, such as "de-DE", to file name, filled by FindLanguageFiles.
        /// </summary>
        private SortedList languageFiles;
        private bool hasLanguageFiles;

        static LanguageManager()
        {
            instance = new LanguageManager();
        }

        public static LanguageManager Instance()
        {
            return instance;
        }

        public bool HasLanguageFiles()
        {
            return hasLanguageFiles;
        }

        public LanguageManager()
        {
            entries = new SortedList();
            languageFiles = new SortedList();

            languageDirectory = Path.Combine(System.Windows.Forms.Application.StartupPath, "Language");
            // File names must start with the lowercased app name and an underscore, e.g.
            // "foo_de-DE.xml" for an app named Foo.
            filePrefix = AppInfo.GetAppName().ToLower() + "_";
            fileExtension = "xml";
            cultureName = CultureInfo.CurrentCulture.Name;

            if (cultureName.Length > 2)
            {
                cultureName.Split("-".ToCharArray());
            }

            // Without an en-US file nothing is loaded here, and Translate then ends up returning
            // each key unchanged.
            hasLanguageFiles = FindLanguageFiles();
            if (hasLanguageFiles)
            {
                LoadLanguage(cultureName);
            }
        }

        private void LoadLanguage(string language)
        {
            System.Xml.XmlTextReader reader = null;
        
            try
            {
                // Null or empty selects the current culture.
                if (language == null || language.Length == 0)
                {
                    language = cultureName;
                }

                // Fallback derived from the culture name: e.g. culture "de-AT" with no de-AT file
                // tries "de-DE", then "en-US".
                if (!languageFiles.Contains(language))
                {
                    string[] parts = null;
                    parts = cultureName.Split("-".ToCharArray());
                    string candidate = parts[0] + "-" + parts[0].ToUpper();

                    if (languageFiles.Contains(candidate))
                        language = candidate;
                    else
                        language = "en-US";
                }

                string fileName = languageFiles[language].ToString();
                reader = new System.Xml.XmlTextReader(Path.Combine(languageDirectory, fileName));
                     
                while (reader.Read())
                {
                    if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.LocalName.Equals("entry"))
                    {
                        // The first occurrence of a key wins; the literal two-character sequence
                        // \n in the text becomes a real newline.
                        if (!entries.Contains(reader["key"]))
                        {
                            try
                            {
                                entries.Add(reader["key"], reader.ReadString().Replace("\\n", "\n"));
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (reader != null)
                    reader.Close();

                // Set in finally, so currentLanguage names the attempted language even when
                // reading the file failed.
                currentLanguage = language;
            }
        }

        public string Translate(string key)
        {
            try
            {
                // Keys longer than 55 characters are returned as they are, with no lookup.
                if (key.Length > 55) {
                    return key;
                }

                string b;

                lock (this)
                {
                    object entryKey = key;
                    b = (string)entries[entryKey];
                    
                    if (b == null)
                    {
                        // A miss reloads the en-US table, reads the key, then reloads the previous
                        // language, so each miss costs two file loads; the lock keeps other
                        // Translate calls from seeing the swapped table.
                        if (currentLanguage != "en-US")
                        {
                            string oldlang = currentLanguage;

                            Language = "en-US";
                            b = (string)entries[entryKey];
                            Language = oldlang;
                        }
                    }

                    if (b == null)
                    {
                        b = key;
                    }
                }

                return b;
            }
            catch
            {                
                // Any exception, such as a null key, yields an empty string rather than the key.
                return "";
            }
        }

        public String Language {
            get {
                return currentLanguage;
            }
            // Clearing first means no entries from the previous language survive the reload.
            set {
                entries.Clear();
                LoadLanguage(value);
            }
        }

        /// <summary>
        /// Codes come back in the sorted key order of languageFiles.
        /// </summary>
        public string[] GetLanguageCodes()
        {
            string[] a = new string[languageFiles.Count];
            IList c = languageFiles.GetKeyList();
            
            for (int i = 0; i < languageFiles.Count; i++)
            {
                a[i] = c[i].ToString();
            }

            return a;
        }

        private bool FindLanguageFiles()
        {
            DirectoryInfo a = new DirectoryInfo(languageDirectory);

            if (!a.Exists)
            {
                return false;
            }

            FileSystemInfo[] files = a.GetFiles(filePrefix + "*." + fileExtension);
            foreach (FileSystemInfo file in files)
            {
                // Captures everything between the prefix and ".xml", e.g. "foo_pt-BR.xml" gives
                // "pt-BR"; if two files yield the same code, the first one kept wins.
                System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(filePrefix + "(?<lang>.*)\\." + fileExtension, 
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase | 
                    System.Text.RegularExpressions.RegexOptions.Multiline | 
                    System.Text.RegularExpressions.RegexOptions.IgnorePatternWhitespace);

                string lang = regex.Match(file.Name).Result("${lang}");
                if (!languageFiles.ContainsKey(lang))
                {
                    languageFiles.Add(lang, file.Name);
                }
            }

            return languageFiles.Contains("en-US");
        }

        /// <summary>
        /// The placeholders are taken from the translated text, so each translation must keep the
        /// indices that args fills.
        /// </summary>
        public string TranslateFormat(string key, object[] args) {
            return string.Format(Translate(key), args);
        }
    }
}
