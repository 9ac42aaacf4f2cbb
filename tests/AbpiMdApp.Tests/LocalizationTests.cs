/*
 * Sets the culture on the shared LocalizeDictionary singleton and checks that Localization and
 * Localization.Reports look up keys for it. The singleton is global, so the fallback test restores
 * en-GB in a finally block to keep the culture seen by other tests unchanged.
 */
using System.Globalization;
using WPFLocalizeExtension.Engine;
using Xunit;

namespace AbpiMdApp.Tests
{
    public class LocalizationTests
    {
        [Fact]
        public void KeysResolveToTheirTextAndUnknownKeysToThemselves()
        {
            LocalizeDictionary.Instance.Culture = CultureInfo.GetCultureInfo("en-GB");

            Assert.Equal("Data not synchronized.", Localization.Get("NotSynchronized"));
            Assert.Equal("Blood Pressure", Localization.Reports.Get("BloodPressure"));
            // An unknown key comes back unchanged rather than as null or empty, for both the main
            // lookup and the reports lookup.
            Assert.Equal("NoSuchKey", Localization.Get("NoSuchKey"));
            Assert.Equal("NoSuchKey", Localization.Reports.Get("NoSuchKey"));
        }

        [Fact]
        public void CultureWithoutItsOwnResourcesFallsBackToEnglish()
        {
            // de-DE is expected to give the English text, so the fallback to English resources is
            // what gets checked.
            LocalizeDictionary.Instance.Culture = CultureInfo.GetCultureInfo("de-DE");
            try
            {
                Assert.Equal("Data not synchronized.", Localization.Get("NotSynchronized"));
            }
            finally
            {
                LocalizeDictionary.Instance.Culture = CultureInfo.GetCultureInfo("en-GB");
            }
        }
    }
}
