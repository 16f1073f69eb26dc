using NLog;
using NLog.Config;
using NLog.Targets;
using Prism.Ioc;
using Prism.Regions;
using Prism.Unity;
using System.Windows;
using JalreRia.Communication;
using JalreRia.Data;
using JalreRia.Helpers;
using JalreRia.Properties;
using JalreRia.Views;

namespace JalreRia
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Settings and logging come first. The shell gets the region manager before PMainView is
        /// navigated into its region; PMainView's constructor runs BriroNix.Command's licence
        /// check, which ends the process when it fails.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            UserConfig userConfig = Settings.Default.UserConfig;
            ConfigureLogging(userConfig);

            UnityContainerExtension container = new UnityContainerExtension();
            ContainerLocator.SetContainerExtension(() => container);
            RegionManager regionManager = new RegionManager();
            container.RegisterInstance(typeof(IRegionManager), regionManager);
            container.RegisterForNavigation<PMainView>("PMainView");

            Shell shell = new Shell();
            RegionManager.SetRegionManager(shell, regionManager);
            MainWindow = shell;
            regionManager.RequestNavigate("PMainViewContentRegion", "PMainView");
            shell.Show();
        }

        /// <summary>
        /// Tells BriroNix.Command that the map is closed.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            TecBOSTCPConnector.BrironixConnector?.SendCloseMap();
            base.OnExit(e);
        }

        /// <summary>
        /// Logs into the file and from the level that the user configuration names; without a
        /// file name into AppLocations' default log file.
        /// </summary>
        private static void ConfigureLogging(UserConfig userConfig)
        {
            string logFilePath = string.IsNullOrEmpty(userConfig.LogFilePath) ? AppLocations.Instance.DefaultLogFilePath : userConfig.LogFilePath;
            FileTarget fileTarget = new FileTarget("logfile")
            {
                FileName = logFilePath,
                Layout = "${longdate} ${level:uppercase=true} ${logger} ${message} ${exception:format=tostring}"
            };
            LoggingConfiguration config = new LoggingConfiguration();
            config.AddRule(GetLogLevel(userConfig.LogFileLevel), LogLevel.Fatal, fileTarget);
            LogManager.Configuration = config;
        }

        /// <summary>
        /// The levels of LogLevelsItemsSource: "grob" logs errors, "mittel" from information on,
        /// "fein" (the default) from debug messages on.
        /// </summary>
        private static LogLevel GetLogLevel(string logFileLevel)
        {
            switch (logFileLevel)
            {
                case "grob":
                    return LogLevel.Error;
                case "mittel":
                    return LogLevel.Info;
                default:
                    return LogLevel.Debug;
            }
        }
    }
}
