/*
 * A pop-up that shows the patient of a pending GDT test request, read from the main window, and
 * lets the user start the test, discard the request or hide the pop-up. Every call into the main
 * window is marshalled through the application dispatcher. Start hands over to the main window's
 * start handler and then closes the hosting window. Clear deletes the input file named in the GDT
 * settings, clears the pending request and closes the window.
 */
using System;
using System.IO;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Drawing.Imaging;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Media.Effects;
using PdfSharp.Pdf.Annotations;
using System.Windows.Interop;

namespace AbpiMdApp
{
    /// <summary>
    /// Interaction logic for GDTPopUp.xaml
    /// </summary>
    public partial class GDTPopUp : UserControl
    {
        private AbpiMdApp.GDT.NewTestRequestObjectViewModel InputRequest { get; set; }
        public GDTPopUp()
        {
            InitializeComponent();

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                InputRequest = ((MainWindow)Application.Current.MainWindow).InputRequest;
                InitializeComponent();
            }));


            // The surname comes first, then the first name, separated by a space; a missing date
            // of birth shows as empty text.
            name.Text = InputRequest.PatientName + " " + InputRequest.PatientFirstName;
            birthdate.Text = InputRequest.PatientDateOfBirth == null ? "": InputRequest.PatientDateOfBirth.Value.ToString();
            sex.Text = InputRequest.PatientSex;
            label.Text = InputRequest.PatientNumberOrLabel;

        }

        public void Start_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ((MainWindow)Application.Current.MainWindow).GDTStartButton_Click(sender, e);
            }));
            // Dispatcher.Invoke runs synchronously, so the main window's start handler has
            // finished before the window closes.
            Window.GetWindow(this).Close();
        }

        public void Clear_Click(object sender, RoutedEventArgs e)
        {
            // If deleting the file throws an IO or access error, the request is cleared anyway and
            // a localized message is shown. Any other exception is swallowed, and the window
            // closes in every case.
            try
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    var file = new FileInfo(((MainWindow)Application.Current.MainWindow).GDTSettings.InputFilePath);
                    if (file.Exists)
                    {
                        // A missing file is not treated as an error; only an existing file is
                        // deleted.
                        file.Delete();
                    }
                    ((MainWindow)Application.Current.MainWindow).InputRequest = null;
                }));
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                // After an IO or access failure the pending order is still cleared, and the user
                // is told about the file problem.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ((MainWindow)Application.Current.MainWindow).InputRequest = null;
                }));
                MessageBox.Show(Localization.Get("GDTInputFileError"));
            }
            catch
            {
            }
            Window.GetWindow(this).Close();

        }

        /// <summary>
        /// Hiding rather than closing keeps the window object alive.
        /// </summary>
        private void Minimize_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Window.GetWindow(this).Hide();
        }
    }
}
