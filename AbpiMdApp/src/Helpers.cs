/*
 * Static helpers that report the machine's public IPv4 address, as seen by a public web service,
 * and the application's version as major.minor.build.
 */
using System;
using System.Reflection;
using System.Windows.Controls;
using AbpiMdApp;
using System.Windows;
using OxyPlot;
using System.Net;

namespace AbpiMdApp
{
    public static class Helpers
    {
        public static string GetWebIPAddress()
        {
            try
            {
                using (var client = new WebClient())
                {
                    return client.DownloadString("https://ipv4.icanhazip.com/");
                }
            }
            catch
            {
                // Any failure, such as having no network, yields the text "Unknown" instead of an
                // exception.
                return "Unknown";
            }
        }

        public static string GetCurrentVersionString()
        {
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            return string.Format("{0}.{1}.{2}", version.Major, version.Minor, version.Build);
        }

    }
}
