/*
 * Resolves localized strings through WPFLocalizeExtension. Both lookups share one lock, so only
 * one resolution runs at a time.
 */
using WPFLocalizeExtension.Extensions;

namespace AbpiMdApp
{
    public static class Localization
    {
        public static object localizationLockObject = new();

        public static class Reports
        {
            public static string Get(string key)
            {
                lock (localizationLockObject)
                {
                    new LocExtension("RalviNex:Reports:" + key).ResolveLocalizedValue(out string translatedText);

                    return translatedText ?? key;
                }
            }
        }

        public static string Get(string key)
        {
            lock (localizationLockObject)
            {
                // Report keys are looked up in the Reports dictionary and all others in Strings.
                // If nothing resolves, the key itself is returned, so Get("X") yields "X".
                new LocExtension("RalviNex:Strings:" + key).ResolveLocalizedValue(out string translatedText);

                return translatedText ?? key;
            }
        }
    }
}
