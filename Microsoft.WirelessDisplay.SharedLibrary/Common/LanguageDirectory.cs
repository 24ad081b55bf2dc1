/*
 * Turns a language code into that language's own name for display, and returns null for codes it
 * does not list.
 */
using System;

namespace Microsoft.WirelessDisplay.SharedLibrary.Common
{
    public class LanguageDirectory
    {
        public static string GetLanguageDescription(
            string languageCode)
        {
            // The code is lowercased and trimmed first, so " ZH-TW " matches zh-tw and returns
            // 中文(繁體). A null code throws at ToLower.
            switch (languageCode.ToLower().Trim())
            {
                case "en-us":
                    return "English";
                case "zh-tw":
                    return "中文(繁體)";
                case "zh-cn":
                    return "中文(简体)";
                case "fr-ca":
                    return "Français (Canada)";
                case "de-de":
                    return "Deutsch";
                case "fr-fr":
                    return "Français (France)";
                case "it-it":
                    return "Italiano";
                case "da-dk":
                    return "Dansk";
                case "sv-se":
                    return "Svenska";
                case "nb-no":
                    return "Norsk bokmål";
                case "fi-fi":
                    return "Suomi";
                case "es-es":
                    return "Español (España)";
                case "nl-nl":
                    return "Nederlands";
                case "pt-pt":
                    return "Português (Portugal)";
                case "ko-kr":
                    return "한국어";
                case "ja-jp":
                    return "日本語";
                // 419 is the numeric region code for Latin America in language tags, so this entry
                // covers that region rather than one country.
                case "es-419":
                    return "Español (América Latina)";
                case "th-th":
                    return "ไทย";
                case "ru-ru":
                    return "Русский";
                case "pt-br":
                    return "Português (Brasil)";
                // Returns the plain language name even though the code carries a region.
                case "ar-ae":
                    return "العربية";
                case "pl-pl":
                    return "Polski";
                case "cs-cz":
                    return "Čeština";
                case "en-gb":
                    return "English (United Kingdom)";
                case "es-mx":
                    return "Español (México)";
                // Any code not listed above returns null, including an empty one or a region-less
                // one such as "en".
                default:
                    return null;
            }
        }
    }
}
