/*
 * Pairs a culture identifier with a language's native name, both set at construction and read-only
 * afterwards; default(LanguageInfo) holds null for both.
 */
namespace Localization
{
    struct LanguageInfo
    {
        public LanguageInfo(string cultureInfo, string nativeLanguage)
        {
            this.nativeLanguage = nativeLanguage;
            this.cultureInfo = cultureInfo;
        }

        private string nativeLanguage;
        private string cultureInfo;
        public string NativeLanguage { get { return nativeLanguage; } }
        public string CultureInfo { get { return cultureInfo; } }
    }
}
