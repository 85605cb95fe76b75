/*
 * Main ModernUI window that brackets the app's lifetime. When loaded, it logs startup and loads
 * configuration through AppContext. When closed, it saves the user-scoped settings, then
 * AppContext's configuration, and then logs the close.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using log4net;
using FirstFloor.ModernUI.Windows.Controls;

namespace Galrilix.DataService
{
    public partial class MainWindow : ModernWindow
    {
        private static ILog log = LogManager.GetLogger(typeof(MainWindow));
        public MainWindow()
        {
           InitializeComponent();
        }

        /// <summary>
        /// Window Loaded event handler
        /// </summary>
        private void OnWindLoaded(object sender, RoutedEventArgs e)
        {   
            log.Info("started");
            AppContext.LoadConfig();  
        }

        /// <summary>
        /// Window Closed event handler
        /// </summary>
        private void OnWindClosed(object sender, EventArgs e)
        {
            // Writes the user-scoped values in Settings.Default (main window width, height, left
            // and top) to the user's settings store.
            Galrilix.DataService.Properties.Settings.Default.Save();
            AppContext.SaveConfig();
            log.Info("closed");
        }        
    }
}
