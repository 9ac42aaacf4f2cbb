/*
 * Holds shared WPF brushes for interface status colours (error red, warning yellow, OK green,
 * error black and transparent), each created once as a static readonly field.
 */
using System.Windows.Media;

namespace AbpiMdApp
{
    public static class Constants
    {
        public static class Colors
        {
            public static readonly SolidColorBrush InterfaceErrorRed = new SolidColorBrush(Color.FromRgb(234, 34, 39));
            public static readonly SolidColorBrush InterfaceWarningYellow = new SolidColorBrush(Color.FromRgb(255, 201, 97));
            public static readonly SolidColorBrush InterfaceOkGreen = new SolidColorBrush(Color.FromRgb(140, 198, 62));
            public static readonly SolidColorBrush InterfaceErrorBlack = new SolidColorBrush(Color.FromRgb(0, 0, 0));
            /// <summary>
            /// Reuses the framework's shared transparent brush instead of building a new one.
            /// </summary>
            public static readonly SolidColorBrush Transparent = Brushes.Transparent;
        }
    }
}
