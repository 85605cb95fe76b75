using System.Windows;


namespace DataSyncDesktop
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : System.Windows.Application
    {
        public App()
        {
            // log4net reads its settings from App.config before any window logs.
            log4net.Config.XmlConfigurator.Configure();
        }
    }
}
