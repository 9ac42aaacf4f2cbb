using System.Text;
using System.Windows;
using log4net;
using log4net.Config;

namespace AbpiMdApp
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public static ILog Log { get; } = LogManager.GetLogger(typeof(App));

        protected override void OnStartup(StartupEventArgs e)
        {
            // GDT files are read and written in Windows-1252.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            XmlConfigurator.Configure(LogManager.GetRepository(typeof(App).Assembly));
            Log.Info("Application started.");

            base.OnStartup(e);
        }
    }
}
