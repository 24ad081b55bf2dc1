/*
 * Checks that LanguageHelper.GetSimplifiedLangId maps every UI culture onto an id in LanguageIds,
 * and that each such id has a Resources.xaml holding the keys the code reads. SimplifiedLangIdFor
 * swaps CurrentUICulture for one call and restores it, because the helper reads that culture
 * instead of taking it as a parameter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using WDADesktopService.Helpers;
using Xunit;

namespace WDADesktopService.Tests
{
    /// <summary>
    /// The UI culture picks the language dictionary the app merges at start; a missing dictionary
    /// stops the start, so every id the pick can give must have one.
    /// </summary>
    public class LanguageHelperTests
    {
        /// <summary>
        /// Must list every dictionary folder under Resource/Language. A language added to the
        /// mapping but not here fails the all-cultures test, and one added here gets its file
        /// checked.
        /// </summary>
        private static readonly string[] LanguageIds =
        {
            "en-US", "en-GB", "de-DE", "es-419", "es-MX", "es-ES", "fr-FR", "fr-CA", "it-IT", "ja-JP", "ko-KR", "pt-BR",
            "pt-PT", "zh-CN", "zh-TW", "ru-RU", "da-DK", "fi-FI", "nl-NL", "nb-NO", "sv-SE", "pl-PL", "cs-CZ", "th-TH",
        };

        /// <summary>
        /// Keys the code looks up through LanguageHelper.GetLanguage, e.g. IDS_ReadyToConnect for
        /// the ready notice; each must be non-empty in every language.
        /// </summary>
        private static readonly string[] CodeKeys =
        {
            "IDS_ShortApplicationName", "IDS_Connecting", "IDS_Connected", "IDS_ConnectError", "IDS_ReadyToConnect",
            "IDS_Restart_Content", "IDS_ConnectLater",
        };

        public static IEnumerable<object[]> AllLanguageIds => LanguageIds.Select(id => new object[] { id });

        /// <summary>
        /// Regional cases: zh-HK maps to zh-TW, zh-SG to zh-CN, and cultures without their own
        /// dictionary, such as el-GR, tr-TR or en-AU, fall back to en-US.
        /// </summary>
        [Theory]
        [InlineData("en-US", "en-US")]
        [InlineData("en-GB", "en-GB")]
        [InlineData("es-MX", "es-MX")]
        [InlineData("es-ES", "es-ES")]
        [InlineData("zh-HK", "zh-TW")]
        [InlineData("zh-SG", "zh-CN")]
        [InlineData("el-GR", "en-US")]
        [InlineData("tr-TR", "en-US")]
        [InlineData("en-AU", "en-US")]
        public void UiCultureSelectsLanguageId(string culture, string expected)
        {
            Assert.Equal(expected, SimplifiedLangIdFor(new CultureInfo(culture)));
        }

        [Fact]
        public void EveryCultureMapsToAnIdThatHasADictionary()
        {
            // AllCultures also yields neutral cultures and the invariant culture, so the mapping
            // must give a listed id for those too.
            foreach (var culture in CultureInfo.GetCultures(CultureTypes.AllCultures))
            {
                Assert.Contains(SimplifiedLangIdFor(culture), LanguageIds);
            }
        }

        [Theory]
        [MemberData(nameof(AllLanguageIds))]
        public void LanguageDictionaryHoldsTheKeysTheCodeReads(string id)
        {
            string path = Path.Combine(FindRepositoryRoot(), "WDADesktopService", "Resource", "Language", id, "Resources.xaml");
            Assert.True(File.Exists(path), path);

            XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
            // Each key is read from the x:Key attribute. A repeated key throws in ToDictionary, as
            // does an element with no key, so either also fails the test.
            var texts = XDocument.Load(path).Root.Elements()
                .ToDictionary(e => (string)e.Attribute(x + "Key"), e => e.Value);
            foreach (var key in CodeKeys)
            {
                Assert.True(texts.TryGetValue(key, out var text) && text.Length > 0, $"{id}: {key}");
            }
        }

        private static string SimplifiedLangIdFor(CultureInfo culture)
        {
            // The finally block restores the culture even when the helper throws, so later tests
            // keep the runner's culture.
            var saved = CultureInfo.CurrentUICulture;
            try
            {
                CultureInfo.CurrentUICulture = culture;
                return LanguageHelper.GetSimplifiedLangId();
            }
            finally
            {
                CultureInfo.CurrentUICulture = saved;
            }
        }

        private static string FindRepositoryRoot()
        {
            // Walks up from the output folder until a folder containing WDADesktopService is
            // found; reaching the drive root makes dir null and fails the assert.
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (dir != null && !Directory.Exists(Path.Combine(dir.FullName, "WDADesktopService")))
            {
                dir = dir.Parent;
            }

            Assert.NotNull(dir);
            return dir.FullName;
        }
    }
}
