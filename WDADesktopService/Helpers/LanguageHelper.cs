/*
 * Maps the current UI culture to one of the culture names the app has texts for, and looks up
 * localized strings in the WPF application resources. GetSimplifiedLangId splits the culture's
 * LCID into a primary language and a sublanguage, matches them against the constant tables below
 * and falls back to en-US. GetLanguage returns the resource text for a key, or the key itself when
 * no text is found.
 */
using System.Globalization;
using System.Windows;

namespace WDADesktopService.Helpers
{
    public static class LanguageHelper
    {
        /// <summary>
        /// Primary language numbers as they appear in the low 10 bits of an LCID, for example 0x09
        /// in en-US's 0x0409.
        /// </summary>
        public const int LANG_NEUTRAL = 0x00;
        public const int LANG_CHINESE = 0x04;
        public const int LANG_ENGLISH = 0x09;
        public const int LANG_FRENCH = 0x0C;
        public const int LANG_GERMAN = 0x07;
        public const int LANG_GREEK = 0x08;
        public const int LANG_ITALIAN = 0x10;
        public const int LANG_JAPANESE = 0x11;
        public const int LANG_KOREAN = 0x12;
        public const int LANG_PORTUGUESE = 0x16;
        public const int LANG_RUSSIAN = 0x19;
        public const int LANG_SPANISH = 0x0A;
        public const int LANG_DANISH = 0x06;
        public const int LANG_FINNISH = 0x0B;
        public const int LANG_DUTCH = 0x13;
        public const int LANG_NORWEGIAN = 0x14;
        public const int LANG_SWEDISH = 0x1D;
        public const int LANG_POLISH = 0x15;
        public const int LANG_CZECH = 0x05;
        public const int LANG_THAI = 0x1E;

        /// <summary>
        /// Sublanguage numbers only mean something together with their primary language, so several
        /// names share a value: SUBLANG_ENGLISH, SUBLANG_FRENCH and SUBLANG_PORTUGUESE_BRAZILIAN
        /// are all 1.
        /// </summary>
        public const int SUBLANG_ENGLISH = 0x01;
        public const int SUBLANG_ENGLISH_BRITAN = 0x02;
        public const int SUBLANG_FRENCH = 0x01;
        public const int SUBLANG_FRENCH_CANADIAN = 0x03;        
        public const int SUBLANG_PORTUGUESE_BRAZILIAN = 0x01;
        public const int SUBLANG_PORTUGUESE = 0x02;
        public const int SUBLANG_CHINESE_TRADITIONAL = 0x01;
        public const int SUBLANG_CHINESE_SIMPLIFIED = 0x02;
        public const int SUBLANG_CHINESE_HONGKONG = 0x03;
        public const int SUBLANG_CHINESE_SINGAPORE = 0x04;
        public const int SUBLANG_CHINESE_MACAU = 0x05;
        public const int SUBLANG_SPANISH_TRADNL = 0x01;
        public const int SUBLANG_SPANISH_MEXICAN = 0x02;
        public const int SUBLANG_SPANISH_SPANISH = 0x03;

        /// <summary>
        /// Culture names returned by GetSimplifiedLangId; Spanish with the traditional sublanguage
        /// maps to es-419, not to a Spain culture.
        /// </summary>
        public const string LANGUAGE_ENGLISH = "en-US";
        public const string LANGUAGE_ENGLISH_BRITAIN = "en-GB";
        private const string LANGUAGE_FRENCH = "fr-FR";
        private const string LANGUAGE_FRENCH_CANADIAN = "fr-CA";
        private const string LANGUAGE_GERMAN = "de-DE";       
        private const string LANGUAGE_ITALIAN = "it-IT";
        private const string LANGUAGE_JAPANESE = "ja-JP";
        private const string LANGUAGE_KOREAN = "ko-KR";        
        private const string LANGUAGE_RUSSIAN = "ru-RU";
        private const string LANGUAGE_SPANISH = "es-419";
        private const string LANGUAGE_SPANISH_MEXICAN = "es-MX";
        private const string LANGUAGE_SPANISH_SPANISH = "es-ES";
        private const string LANGUAGE_BRAZILIAN_PORTUGUESE = "pt-BR";
        private const string LANGUAGE_IBERIAN_PORTUGUESE = "pt-PT";
        private const string LANGUAGE_SIMPLIFIED_CHINESE = "zh-CN";
        private const string LANGUAGE_TRADITIONAL_CHINESE = "zh-TW";
        public const string LANGUAGE_DANISH = "da-DK";
        public const string LANGUAGE_FINNISH = "fi-FI";
        public const string LANGUAGE_DUTCH = "nl-NL";
        public const string LANGUAGE_NORWEGIAN = "nb-NO";
        public const string LANGUAGE_SWEDISH = "sv-SE";
        public const string LANGUAGE_POLISH = "pl-PL";
        public const string LANGUAGE_CZECH = "cs-CZ";
        public const string LANGUAGE_THAI = "th-TH";

        /// <summary>
        /// Keeps the low 16 bits of the LCID, then the low 10 of those; for 0x0809 this gives 0x09,
        /// English.
        /// </summary>
        public static int PrimaryLanguageId(int languageId)
        {
            return ((ushort)languageId & 0x3FF);
        }

        /// <summary>
        /// Shifts the low 16 bits right by 10, leaving the top 6 bits;
        /// for 0x0809 this gives 2, the British English sublanguage.
        /// </summary>
        public static int SubLanguageId(int languageId)
        {
            return ((ushort)languageId >> 10);
        }

        /// <summary>
        /// Starts from en-US, so an unlisted primary language keeps en-US, and so does a listed one
        /// with an unlisted sublanguage, such as English with sublanguage 3.
        /// </summary>
        public static string GetSimplifiedLangId()
        {
            string strLangId = LANGUAGE_ENGLISH;
            int langId = CultureInfo.CurrentUICulture.LCID;
            int priLangId = PrimaryLanguageId(langId);
            int subLangId = SubLanguageId(langId);

            // Example: LCID 0x080A splits into primary 0x0A and sublanguage 2, which selects
            // es-MX.
            switch (priLangId)
            {
                // Only the US and British sublanguages are matched; any other English sublanguage
                // keeps the en-US default.
                case LANG_ENGLISH:
                    if (SUBLANG_ENGLISH == subLangId)
                        strLangId = LANGUAGE_ENGLISH;
                    else if (SUBLANG_ENGLISH_BRITAN == subLangId)
                        strLangId = LANGUAGE_ENGLISH_BRITAIN;
                    break;
                // Greek has no texts of its own and uses the English ones.
                case LANG_GREEK:
                    strLangId = LANGUAGE_ENGLISH;
                    break;
                case LANG_GERMAN:
                    strLangId = LANGUAGE_GERMAN;
                    break;
                case LANG_SPANISH:
                    // Sublanguage 1 gives es-419, 2 gives es-MX and 3 gives es-ES.
                    if (SUBLANG_SPANISH_TRADNL == subLangId)
                        strLangId = LANGUAGE_SPANISH;
                    else if (SUBLANG_SPANISH_MEXICAN == subLangId)
                        strLangId = LANGUAGE_SPANISH_MEXICAN;
                    else if (SUBLANG_SPANISH_SPANISH == subLangId)
                        strLangId = LANGUAGE_SPANISH_SPANISH;
                    break;
                case LANG_FRENCH:
                    if (SUBLANG_FRENCH == subLangId)
                        strLangId = LANGUAGE_FRENCH;
                    else if (SUBLANG_FRENCH_CANADIAN == subLangId)
                        strLangId = LANGUAGE_FRENCH_CANADIAN;
                    break;
                case LANG_ITALIAN:
                    strLangId = LANGUAGE_ITALIAN;
                    break;
                case LANG_JAPANESE:
                    strLangId = LANGUAGE_JAPANESE;
                    break;
                case LANG_KOREAN:
                    strLangId = LANGUAGE_KOREAN;
                    break;
                // Sublanguage 1 gives pt-BR and 2 gives pt-PT; other Portuguese sublanguages keep
                // en-US.
                case LANG_PORTUGUESE:
                    if (SUBLANG_PORTUGUESE_BRAZILIAN == subLangId)
                        strLangId = LANGUAGE_BRAZILIAN_PORTUGUESE;
                    else if (SUBLANG_PORTUGUESE == subLangId)
                        strLangId = LANGUAGE_IBERIAN_PORTUGUESE;
                    break;
                case LANG_CHINESE:
                    // Hong Kong and Macau use Traditional Chinese and Singapore uses Simplified
                    // Chinese; any other Chinese sublanguage keeps en-US.
                    if (SUBLANG_CHINESE_TRADITIONAL == subLangId
                        || SUBLANG_CHINESE_HONGKONG == subLangId 
                        || SUBLANG_CHINESE_MACAU == subLangId)
                        strLangId = LANGUAGE_TRADITIONAL_CHINESE;
                    else if (SUBLANG_CHINESE_SIMPLIFIED == subLangId
                        || SUBLANG_CHINESE_SINGAPORE == subLangId )
                        strLangId = LANGUAGE_SIMPLIFIED_CHINESE;
                    break;
                case LANG_RUSSIAN:
                    strLangId = LANGUAGE_RUSSIAN;
                    break;
                case LANG_DANISH:
                    strLangId = LANGUAGE_DANISH;
                    break;
                case LANG_FINNISH:
                    strLangId = LANGUAGE_FINNISH;
                    break;
                case LANG_DUTCH:
                    strLangId = LANGUAGE_DUTCH;
                    break;
                case LANG_NORWEGIAN:
                    strLangId = LANGUAGE_NORWEGIAN;
                    break;
                case LANG_SWEDISH:
                    strLangId = LANGUAGE_SWEDISH;
                    break;
                case LANG_POLISH:
                    strLangId = LANGUAGE_POLISH;
                    break;
                case LANG_CZECH:
                    strLangId = LANGUAGE_CZECH;
                    break;
                case LANG_THAI:
                    strLangId = LANGUAGE_THAI;
                    break;
            }

            return strLangId;

        }

        /// <summary>
        /// Reads Application.Current, so it needs a running WPF application whose resources are
        /// loaded.
        /// </summary>
        public static string GetLanguage(string id)
        {
            var str = Application.Current.Resources[id];
            // Concatenating with an empty string turns a missing (null) resource into an empty
            // string, so missing and empty entries both return the key itself, for example
            // IDS_Connected.
            return !string.IsNullOrEmpty("" + str) ? str.ToString() : id;
        }
    }
}
