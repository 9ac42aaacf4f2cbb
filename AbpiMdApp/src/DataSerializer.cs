using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AbpiMdApp.GDT;
using AbpiMdApp.Settings;
using ProtoBuf;

namespace AbpiMdApp
{
    /// <summary>
    /// Keeps objects in protobuf-net files (".garridor"). Settings objects have one file per type and named values
    /// (a string id such as "language") one file per name, both in the settings folder. Objects with a Guid id have one
    /// file per id: measurements in the measurements folder, other objects (reports) in its "Data" folder, each in the
    /// folder of its owner when one is given. Without an owner, an existing file of that id is used wherever it lies.
    /// </summary>
    public static class DataSerializer
    {
        public const string Extension = ".garridor";

        public static string SettingsFolder { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GarridorMedical", "RalviNex");

        public static T LoadFileOrDefault<T>(string fileName = null)
        {
            return Load<T>(Path.Combine(SettingsFolder, (fileName ?? typeof(T).Name) + Extension));
        }

        /// <summary>
        /// Loads a file below the program's folder (or below the measurements folder), in its owner's folder when given.
        /// </summary>
        public static T LoadRelativeFileOrDefault<T>(string relativePath, string ownerId = null, bool fromProgramFolder = false)
        {
            string folder = fromProgramFolder ? AppContext.BaseDirectory : GlobalAppSettings.MeasurementsFolderPath;
            if (!string.IsNullOrEmpty(ownerId))
            {
                folder = Path.Combine(folder, ownerId);
            }
            return Load<T>(Path.Combine(folder, relativePath.Replace('\\', Path.DirectorySeparatorChar)));
        }

        /// <summary>
        /// The objects stored in the folder (its owner's folder when given), newest first, at most count of them (all for 0).
        /// </summary>
        public static IEnumerable<T> LoadFiles<T>(string path = null, string ownerId = null, int count = 0)
        {
            var folder = new DirectoryInfo(string.IsNullOrEmpty(ownerId) ? path ?? DataFolder<T>() : Path.Combine(path ?? DataFolder<T>(), ownerId));
            if (!folder.Exists)
            {
                return new List<T>();
            }
            var files = folder.GetFiles("*" + Extension).OrderByDescending(f => f.LastWriteTimeUtc);
            return (count > 0 ? files.Take(count) : files).Select(f => Load<T>(f.FullName)).Where(o => o != null).ToList();
        }

        public static void SaveObject<T>(T obj, object id = null, string ownerId = null, string path = null)
        {
            var file = new FileInfo(FilePath<T>(id, ownerId, path));
            file.Directory.Create();
            using (var stream = file.Create())
            {
                Serializer.Serialize(stream, obj);
            }
        }

        public static void RemoveObject<T>(T obj, object id, string ownerId, string path)
        {
            string file = FilePath<T>(id, ownerId, path);
            if (File.Exists(file))
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// No older settings format exists: there is nothing to convert.
        /// </summary>
        public static MainWindow.OnlineSettingsModel ConvertOnlineSettings()
        {
            return null;
        }

        public static InstitutionData ConvertInstitution()
        {
            return null;
        }

        public static GDTSettingsViewModel ConvertGDTSettings()
        {
            return null;
        }

        private static string DataFolder<T>()
        {
            return typeof(MeasurementData).IsAssignableFrom(typeof(T))
                ? GlobalAppSettings.MeasurementsFolderPath
                : Path.Combine(GlobalAppSettings.MeasurementsFolderPath, "Data");
        }

        private static string FilePath<T>(object id, string ownerId, string path)
        {
            if (id == null || id is string)
            {
                return Path.Combine(path ?? SettingsFolder, ((string)id ?? typeof(T).Name) + Extension);
            }
            string folder = path ?? DataFolder<T>();
            string fileName = id + Extension;
            if (!string.IsNullOrEmpty(ownerId))
            {
                return Path.Combine(folder, ownerId, fileName);
            }
            return (Directory.Exists(folder) ? Directory.EnumerateFiles(folder, fileName, SearchOption.AllDirectories).FirstOrDefault() : null)
                ?? Path.Combine(folder, fileName);
        }

        private static T Load<T>(string file)
        {
            try
            {
                if (!File.Exists(file))
                {
                    return default;
                }
                using (var stream = File.OpenRead(file))
                {
                    return Serializer.Deserialize<T>(stream);
                }
            }
            catch (Exception)
            {
                return default;
            }
        }
    }
}
