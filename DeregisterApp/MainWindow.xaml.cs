/*
 * Main window that creates and owns a MainApp, passes its two buttons to it, and offers the
 * progress-bar methods MainApp calls from its worker event handlers.
 */
using System.Windows;
using System.Windows.Input;

namespace DeregisterApp
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Members
        private MainApp app;
        #endregion


        #region Constructor
        /// <summary>
        /// MainApp is initialised here, on the UI thread, so its worker raises progress and
        /// completion events on this thread.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            app = new MainApp();
            app.Initialise(this);
        }
        #endregion


        #region Event Handlers
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        public void DragWindow(object sender, MouseButtonEventArgs args)
        {
            DragMove();
        }

        /// <summary>
        /// The bar is shown before the run starts; MainApp hides it again when the run ends, and
        /// clicks during a run are ignored by deregister.
        /// </summary>
        private void loadButton_Click(object sender, RoutedEventArgs e)
        {
            progressBar.Visibility = Visibility.Visible;
            app.deregister();
        }

        /// <summary>
        /// Shuts down the whole application with the last run's exit code instead of only closing
        /// this window.
        /// </summary>
        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            app.CloseApp();
        }
        #endregion

        #region Internal Functions
        internal void hideProgressBar()
        {
            progressBar.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Sets the bar to the cumulative step count MainApp reports.
        /// </summary>
        internal void setProgress(int pProgress)
        {
            progressBar.Value = pProgress;
        }
        #endregion
    }
}
