using System;
using System.IO;
using System.Collections;
using System.Globalization;
using System.Xml;
using AirExplorer.Listeners;

namespace AirExplorer.Filter
{
    // RuleListenerFilter implements the localized string lookup system for UI elements.
    // This class loads language packs from the Language directory and provides string resources for UI controls,
    // with a singleton instance for app-wide access.
    [System.Reflection.DefaultMember("Item")]
    internal class RuleListenerFilter
    {
        // Localized resource filename path
        private String _LangPath;

        // Localized resource filename prefix
        private String _LangFilePrefix;

        // Localized resource filename suffix
        private String _LangFileSuffix;

        // Culture name of the system, e.g. zh-CN, en-US
        private String _DefaultLang;

        // Current localization culture
        private String _CurrentLang;

        // Whether the English language file exists
        private Boolean _LangAvailable;

        private static RuleListenerFilter _SpareInstance;

        // All localization strings for current language
        private SortedList _LangStrings = new SortedList();

        // All available languages and their corresponding resource file names
        private SortedList _LangFiles = new SortedList();

        // Singleton instance of RuleListenerFilter
        private static RuleListenerFilter _Instance = new RuleListenerFilter();

        // Singleton access for the RuleListenerFilter
        public static RuleListenerFilter MoveTest()
        {
            return _Instance;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public Boolean GetTest()
        {
            return _LangAvailable;
        }

        public RuleListenerFilter()
        {
            // Note - initialize built-in localized string files path and basic information
            _LangPath = Path.Combine(System.Windows.Forms.Application.StartupPath, "Language");
            // File names follow prefix_culture.xml, e.g. a "foo" prefix matches "foo_en-US.xml"
            // for culture "en-US".
            _LangFilePrefix = FacadeIdentifier.CreateStub().ToLower() + @"_";
            _LangFileSuffix = "xml";
            // Note - determine the current CultureInfo and corresponding language
            _DefaultLang = CultureInfo.CurrentCulture.Name;
            if (_DefaultLang.Length > 2)
            {
                // The split result is discarded, so _DefaultLang keeps the full culture name such
                // as "en-US".
                _DefaultLang.Split("-".ToCharArray());
            }

            // Strings are loaded only if an en-US file exists; otherwise every lookup returns its
            // key unchanged.
            _LangAvailable = LoadLangList();
            if (_LangAvailable)
            {
                // Note - display localized strings based on language
                LoadLanguage(_DefaultLang);
            }
        }

        // Load localized string resources from XML for the specified language
        private void LoadLanguage(string lang)
        {
            XmlReader reader = null;
            try
            {
                if (lang == null || lang.Length == 0)
                {
                    lang = _DefaultLang;
                }
                string fullName;
                // Note - use specified language first
                if (!_LangFiles.Contains(lang))
                {
                    // Note - use culture without culture specific alternative
                    String[] sp = null;
                    sp = _DefaultLang.Split("-".ToCharArray());
                    // For a system culture "de-AT" this builds "de-DE"; when that file is also
                    // absent the lookup falls back to en-US.
                    fullName = sp[0] + @"-" + sp[0].ToUpper();
                    if (_LangFiles.Contains(fullName))
                    {
                        lang = fullName;
                    }
                    else
                    {
                        lang = @"en-US";
                    }
                }
                // When en-US is chosen, LoadLangList has already confirmed that file exists.
                string fileName = _LangFiles[lang].ToString();
                var settings = new XmlReaderSettings
                {
                    DtdProcessing = DtdProcessing.Prohibit,
                    XmlResolver = null
                };
                reader = XmlReader.Create(Path.Combine(_LangPath, fileName), settings);
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.LocalName.Equals("entry"))
                    {
                        // The first entry for a key wins; later duplicates are skipped.
                        if (!_LangStrings.Contains(reader["key"]))
                        {
                            try
                            {
                                // A literal backslash-n in the XML becomes a real line break in
                                // the UI text.
                                _LangStrings.Add(reader["key"], reader.ReadString().Replace(@"\n", "\n"));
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
                // Note - no exception handling
            }
            finally
            {
                // Note - close the reader handles
                if (reader != null) reader.Close();
                // Note - set current language
                _CurrentLang = lang;
            }
        }

        // Get localized string by key with fallback to English and then to the key itself
        [System.Runtime.CompilerServices.SpecialName]
        public String InterruptTest(String reference)
        {
            String result;
            try
            {
                // If the reference is a long string, return it directly
                if (reference.Length > 55)
                {
                    result = reference;
                }
                else
                {
                    String text;
                    lock (this)
                    {
                        text = (String)_LangStrings[reference];
                        if (text == null && _CurrentLang != @"en-US")
                        {
                            // Note - find in English version if current version is not available
                            var previous = _CurrentLang;
                            // The English fallback reloads the whole en-US file and then reloads
                            // the previous language, which costs two file reads per missing key.
                            Language = @"en-US";
                            text = (String)_LangStrings[reference];
                            Language = previous;
                        }

                        // An unknown key comes back as itself rather than null.
                        if (text == null) text = reference;
                    }
                    result = text;
                }
            }
            catch
            {
                // A null reference throws here, and an empty string is returned in that case.
                result = "";
            }
            return result;
        }

        // Current language property; setting it triggers loading of corresponding resource file
        public String Language
        {
            get
            {
                return _CurrentLang;
            }
            set
            {
                // Strings are cleared first because LoadLanguage only adds keys that are missing
                // and would otherwise keep the old language's text.
                _LangStrings.Clear();
                LoadLanguage(value);
            }
        }

        // Return list of available language keys
        [System.Runtime.CompilerServices.SpecialName]
        public String[] RunTest()
        {
            var result = new string[_LangFiles.Count];
            IList keys = _LangFiles.GetKeyList();
            for (Int32 i = 0; i < _LangFiles.Count; i++)
            {
                result[i] = keys[i].ToString();
            }
            return result;
        }

        // Scan language folder for available localization files and populate the language map
        private Boolean LoadLangList()
        {
            DirectoryInfo dir = new DirectoryInfo(_LangPath);
            if (!dir.Exists)
            {
                return false;
            }
            foreach (FileSystemInfo fsInfo in dir.GetFiles(_LangFilePrefix + "*." + _LangFileSuffix))
            {
                System.Text.RegularExpressions.Regex p = new System.Text.RegularExpressions.Regex(
                    _LangFilePrefix + @"(?<lang>.*)\." + _LangFileSuffix,
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase
                    | System.Text.RegularExpressions.RegexOptions.Multiline
                    | System.Text.RegularExpressions.RegexOptions.IgnorePatternWhitespace
                    );
                // For "foo_fr-FR.xml" this yields "fr-FR"; the pattern is anchored neither at
                // start nor end.
                String lang = p.Match(fsInfo.Name).Result("${lang}");
                if (!_LangFiles.ContainsKey(lang))
                {
                    _LangFiles.Add(lang, fsInfo.Name);
                }
            }

            return _LangFiles.Contains(@"en-US");
        }

        // Localized string for the key, formatted with the arguments
        public String ViewTest(String key, object[] args)
        {
            return String.Format(InterruptTest(key), args);
        }

        // Localized string for the key, formatted with the argument
        public String DeleteTest(String key, object arg)
        {
            return String.Format(InterruptTest(key), arg);
        }

        internal static bool PopAdvisableProducer()
        {
            return _SpareInstance == null;
        }
    }
}
