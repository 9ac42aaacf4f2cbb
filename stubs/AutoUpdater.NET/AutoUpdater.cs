// Stand-in for Autoupdater.NET (not served): reads the appcast (<item><version/><url/></item>), compares its version
// with the running program's and, when it is newer, asks whether to download it (remind-later and skip buttons as set)
// and opens the download url.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;

namespace AutoUpdaterDotNET
{
    public static class AutoUpdater
    {
        private static Version skippedVersion;

        public static CultureInfo CurrentCulture { get; set; }

        public static bool ShowRemindLaterButton { get; set; } = true;

        public static bool ShowSkipButton { get; set; } = true;

        /// <summary>
        /// Checks the appcast in the background; a missing or unreadable appcast is ignored.
        /// </summary>
        public static void Start(string appCast)
        {
            Task.Run(async () =>
            {
                try
                {
                    using (var client = new HttpClient() { Timeout = TimeSpan.FromSeconds(10) })
                    {
                        var item = XDocument.Parse(await client.GetStringAsync(appCast)).Element("item");
                        var version = new Version(item.Element("version").Value);
                        var url = item.Element("url").Value;
                        var installed = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version;
                        if (version > installed && version != skippedVersion)
                        {
                            Ask(version, installed, url);
                        }
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        private static void Ask(Version version, Version installed, string url)
        {
            string text = string.Format(CurrentCulture ?? CultureInfo.CurrentUICulture,
                "Version {0} is available; you are using version {1}. Download it now?", version, installed);
            var buttons = ShowSkipButton ? MessageBoxButtons.YesNoCancel : ShowRemindLaterButton ? MessageBoxButtons.YesNo : MessageBoxButtons.OKCancel;
            var answer = MessageBox.Show(text, "Update available", buttons, MessageBoxIcon.Information);
            if (answer == DialogResult.Yes || answer == DialogResult.OK)
            {
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            else if (ShowSkipButton && answer == DialogResult.Cancel)
            {
                skippedVersion = version;
            }
        }
    }
}
