/*
 * Checks a web server for newer firmware and GUI releases and downloads them. Each request first
 * fetches an XML file named from "update_abpi20_", the constructor's prefix, and "firmware.xml" or
 * "gui.xml", under a base URL taken from settings. That file's item element holds a version and
 * one or more url elements. Version checks compare the caller's version with that version, and
 * downloads follow the listed urls. Failures never propagate: versions fall back to 0.0.0, checks
 * to false, and downloads to null after logging.
 */
namespace AbpiMdApp.Connectivity.Updates
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Http;
    using System.Threading.Tasks;
    using System.Xml.Linq;

    public class UpdateManager
    {
        /// <summary>
        /// Inserted between the fixed file stem and the file kind, so it selects which set of XML
        /// files is read.
        /// </summary>
        string _urlPrefix;
        string BaseUpdatesUrl = Properties.Settings.Default.firmware_update_server;
        public UpdateManager(string urlPrefix)
        {
            _urlPrefix = urlPrefix;

            // check test fw
            Boolean.TryParse((System.Configuration.ConfigurationManager.GetSection("applicationSettings/AbpiMdApp.Properties.Settings") as System.Configuration.ClientSettingsSection)?.Settings.Get("TestFw")?.Value?.ValueXml?.InnerText, out bool testFw);
            if (testFw)
            {
                // Test builds live under the same server URL with "Test" appended directly, with
                // no separator.
                BaseUpdatesUrl = Properties.Settings.Default.firmware_update_server + "Test";
            }
        }

        async Task<Version> GetLatestFirmwareVersion()
        {
            Version fallbackValue = new Version("0.0.0");
            try
            {
                using (var client = new HttpClient() { BaseAddress = new Uri(BaseUpdatesUrl) })
                {
                    var content = await client.GetStringAsync(BaseUpdatesUrl + "/update_abpi20_" + _urlPrefix + "firmware.xml");
                    // Element returns null when the item or version element is missing, so the
                    // resulting NullReferenceException lands in the catch, like network and parse
                    // errors.
                    var version = XDocument.Parse(content).Element("item").Element("version").Value;

                    return new Version(version);
                }
            }
            catch (Exception)
            {
                // something went wrong fallback to 0
                return fallbackValue;
            }
        }

        public async Task<Version> GetLatestGuiVersion()
        {
            Version fallbackValue = new Version("0.0.0");
            try
            {
                using (var client = new HttpClient() { BaseAddress = new Uri(BaseUpdatesUrl) })
                {
                    var content = await client.GetStringAsync(BaseUpdatesUrl + "/update_abpi20_" + _urlPrefix + "gui.xml");
                    var version = XDocument.Parse(content).Element("item").Element("version").Value;

                    return new Version(version);
                }
            }
            catch (Exception)
            {
                // something went wrong fallback to 0
                return fallbackValue;
            }
        }

        public async Task<Boolean> IsFirmwareUpdateAvailable(Version currentVersion)
        {
            try
            {
                Version latestVersion = await GetLatestFirmwareVersion();
                // Version compares its parts numerically in order, so 1.10.0 counts as newer than
                // 1.9.0 even though it sorts lower as text.
                return currentVersion < latestVersion;
            }
            catch
            {
                return false;
            }

        }

        public async Task<Boolean> IsGuiUpdateAvailable(Version currentVersion)
        {
            try
            {
                Version latestVersion = await GetLatestGuiVersion();
                if (currentVersion < latestVersion)
                    return true;
            }
            catch
            {
                return false;
            }

            return false;
        }
        public async Task<Byte[]> DownloadGuiUpdateFile()
        {
            try
            {
                using (var client = new HttpClient() { BaseAddress = new Uri(BaseUpdatesUrl) })
                {
                    var content = await client.GetStringAsync(BaseUpdatesUrl + "/update_abpi20_" + _urlPrefix + "gui.xml");
                    // Element takes only the first url. A relative url is resolved against the
                    // client's base address.
                    var updateUrl = XDocument.Parse(content).Element("item").Element("url").Value;

                    return await client.GetByteArrayAsync(updateUrl);
                }
            }
            catch (Exception ex)
            {
                App.Log.Error("Error downloading gui update file.", ex);
                return null;
            }
        }

        public async Task<List<Byte[]>> DownloadFirmwareUpdateFiles()
        {
            try
            {
                using (var client = new HttpClient() { BaseAddress = new Uri(BaseUpdatesUrl) })
                {
                    var content = await client.GetStringAsync(BaseUpdatesUrl + "/update_abpi20_" + _urlPrefix + "firmware.xml");
                    // The firmware XML can list several urls, which are downloaded one after
                    // another in document order. A single failed download discards all the files
                    // and returns null.
                    var updateUrls = XDocument.Parse(content).Element("item").Elements("url").Select(x => x.Value).ToList();
                    var fwFiles = new List<byte[]>();

                    foreach (string url in updateUrls)
                    {
                        var file = await client.GetByteArrayAsync(url);
                        fwFiles.Add(file);
                    }

                    return fwFiles;
                }
            }
            catch (Exception ex)
            {
                App.Log.Error("Error downloading firmware update files.", ex);
                return null;
            }
        }
    }
}
