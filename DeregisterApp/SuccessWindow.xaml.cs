/*
 * Success dialog that MainApp creates, fills through setMessage and shows after a run succeeds.
 * Its close button closes only this window and leaves the application running.
 */
using System.Windows;
using System.Windows.Input;

namespace DeregisterApp
{
    /// <summary>
    /// Interaction logic for SuccessWindow.xaml
    /// </summary>
    public partial class SuccessWindow : Window
    {
        #region Constructor
        public SuccessWindow()
        {
            InitializeComponent();
        }
        #endregion

        #region Internal Functions
        /// <summary>
        /// Replaces the whole text shown in messageTextBox.
        /// </summary>
        internal void setMessage(string pMessage)
        {
            messageTextBox.Text = pMessage;
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// DragMove needs the left mouse button held down, so this handler fits a mouse-down event.
        /// </summary>
        public void DragWindow(object sender, MouseButtonEventArgs args)
        {
            DragMove();
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion
    }
}
