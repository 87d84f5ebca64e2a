using System;
using System.Windows;

namespace RegisterApp_v2
{
    public partial class App : System.Windows.Application
    {
        #region Members
        // The command-line arguments, read by MainWindow; null when none are given.
        internal static String[] mArgs;
        #endregion

        /// <summary>
        /// Wired to Startup in App.xaml; it runs before StartupUri opens MainWindow.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            if (e.Args.Length > 0)
            {
                mArgs = e.Args;
            }
        }
    }
}
