/*
 * Application class; its startup handler is empty, so startup adds no extra code of its own.
 */
using System.Windows;

namespace DeregisterApp
{
    public partial class App : System.Windows.Application
    {

		private void Application_Startup(object sender, StartupEventArgs e)
        {
        }
    }
}
