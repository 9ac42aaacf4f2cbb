// Stand-in for WPFLocalizeExtension (not served): the lookup of one "Assembly:Dictionary:Key" key.
namespace WPFLocalizeExtension.Extensions
{
    using WPFLocalizeExtension.Engine;

    public class LocExtension
    {
        public LocExtension(string key)
        {
            Key = key;
        }

        public string Key { get; set; }

        /// <summary>
        /// Resolves the key in LocalizeDictionary.Instance.Culture; false, with a null value, when it is missing.
        /// </summary>
        public bool ResolveLocalizedValue(out string resolvedValue)
        {
            resolvedValue = null;
            string[] parts = Key?.Split(new[] { ':' }, 3);
            if (parts == null || parts.Length != 3)
            {
                return false;
            }
            resolvedValue = LocalizeDictionary.Instance.GetLocalizedString(parts[0], parts[1], parts[2]);
            return resolvedValue != null;
        }
    }
}
