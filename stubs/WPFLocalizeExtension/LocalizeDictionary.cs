// Stand-in for WPFLocalizeExtension (not served): the dictionary that resolves "Assembly:Dictionary:Key"
// from the named assembly's resources in the current culture, falling back to the neutral resources.
// It touches no WPF type, so the app's Localization can run under the tests.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace WPFLocalizeExtension.Engine
{
    public class LocalizeDictionary
    {
        private readonly Dictionary<string, ResourceManager> managers = new Dictionary<string, ResourceManager>();

        public static LocalizeDictionary Instance { get; } = new LocalizeDictionary();

        public CultureInfo Culture { get; set; } = CultureInfo.CurrentUICulture;

        public bool IncludeInvariantCulture { get; set; } = true;

        public event EventHandler<MissingKeyEventArgs> MissingKeyEvent;

        /// <summary>
        /// The text of key in the dictionary of the assembly, or null (after MissingKeyEvent) when there is none.
        /// </summary>
        public string GetLocalizedString(string assemblyName, string dictionaryName, string key)
        {
            string text = null;
            var manager = GetResourceManager(assemblyName, dictionaryName);
            if (manager != null)
            {
                try
                {
                    text = manager.GetString(key, Culture);
                }
                catch (MissingManifestResourceException)
                {
                }
            }
            if (text == null)
            {
                MissingKeyEvent?.Invoke(this, new MissingKeyEventArgs(key));
            }
            return text;
        }

        private ResourceManager GetResourceManager(string assemblyName, string dictionaryName)
        {
            string id = assemblyName + ":" + dictionaryName;
            lock (managers)
            {
                if (!managers.TryGetValue(id, out ResourceManager manager))
                {
                    Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == assemblyName);
                    try
                    {
                        assembly = assembly ?? Assembly.Load(new AssemblyName(assemblyName));
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                    string resource = assembly.GetManifestResourceNames()
                        .FirstOrDefault(n => n == dictionaryName + ".resources" || n.EndsWith("." + dictionaryName + ".resources"));
                    if (resource != null)
                    {
                        manager = new ResourceManager(resource.Substring(0, resource.Length - ".resources".Length), assembly);
                    }
                    managers[id] = manager;
                }
                return manager;
            }
        }
    }

    public class MissingKeyEventArgs : EventArgs
    {
        public MissingKeyEventArgs(string key)
        {
            Key = key;
        }

        public string Key { get; }
    }
}
