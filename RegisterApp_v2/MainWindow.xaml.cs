/*
 * Wires the registration window to a MainApp built from the startup arguments. The constructor
 * copies positional arguments into the MainApp, the load button shows the progress bar and starts
 * registration, and the MainApp reports back through the internal methods that fill the name
 * fields, set progress and hide the bar. Closing is handed to the MainApp when one exists.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Runtime.CompilerServices;

namespace RegisterApp_v2
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Stays null when App.mArgs is null, which both button handlers check for.
        /// </summary>
        MainApp app;
        public MainWindow()
        {
            InitializeComponent();
            String[] args = App.mArgs;
            if (args != null)
            {
                app = new MainApp();
                // Initialise receives this window before any property is set, so the MainApp can
                // call back into it.
                app.Initialise(this);
                app.PlatformId       = args[0];
                app.PlatformVersion  = args[1];
                app.SoftwareId       = args[2];
                app.SoftwareVersion  = args[3];
                // "NA" marks the bundle and alternate ids as absent unless later arguments replace
                // them.
                app.BundleId         = "NA";
                app.AltPlatformId    = "NA";
                app.AltSoftwareId    = "NA";
                // After the first four, arguments come in pairs: indexes 4 and 5 for the bundle, 6
                // and 7 for the alternate ids.
                if (args.Length>4)
                {
                    app.BundleId = args[4];
                    app.BundleVersion = args[5];
                }
                if (args.Length>6)
                {
                    app.AltPlatformId = args[6];
                    app.AltSoftwareId = args[7];
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Moves the window while the mouse button is held on the element this handler is attached
        /// to.
        /// </summary>
        public void DragWindow(object sender, System.Windows.Input.MouseButtonEventArgs args)
        {
           DragMove();
        }

        private void loadButton_Click(object sender, RoutedEventArgs e)
        {
            // Without arguments there is no MainApp and nothing to register.
            if (app == null)
            {
                return;
            }
            // Shown before register runs; hideProgressBar hides it again.
            progressBar.Visibility = System.Windows.Visibility.Visible;
            app.register();
            return;
        }

        internal void displayRegDetails()
        {
            nameTextBox.Text = app.RegName;
            companyTextBox.Text = app.RegCompany;
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            // Without arguments there is no MainApp; 1 is its exit code for a close before any run.
            if (app == null)
            {
                Application.Current.Shutdown(1);
                return;
            }
            app.CloseApp();
        }

        internal void hideProgressBar()
        {
            progressBar.Visibility = System.Windows.Visibility.Hidden;
        }

        internal void setProgress(int pProgress)
        {
            progressBar.Value = pProgress;
        }

    }
}
