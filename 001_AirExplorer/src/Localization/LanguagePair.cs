using System.Globalization;

namespace Localization
{
    /*
     * A structure that holds a language's culture name and its native name
     */
    internal struct LanguagePair
    {
        private string _nativeLang, _locale;
        
        public LanguagePair(string locale, string nativeLang) {
            _nativeLang = nativeLang;
            _locale = locale;
        }

        public string NativeLanguage { 
            get {
                return _nativeLang;
                    }
        }
        public string CultureInfo { 
            get {
                return _locale;
                } }
    }
}
