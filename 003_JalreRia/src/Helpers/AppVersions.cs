/*
 * Lazily created singleton that builds the application's version strings from the executing
 * assembly's file version. On the first request it also builds a text listing the description and
 * version of a fixed set of library DLLs in the base directory. The version strings are computed
 * once in the private constructor, and on any failure both fall back to the short name.
 * ThirdPartyLibraryInfo caches its text in a field, so the file probing and logging run only on
 * the first call. It takes its base directory from AppLocations.Instance.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Diagnostics;
using NLog;

namespace JalreRia.Helpers
{
    /// <summary>
    /// provides application version informarion for libraries in use
    /// </summary>
    public sealed class AppVersions
    {
        private static object _syncRoot = new object();
        /// <summary>
        /// volatile makes sure other threads see the instance only after it is fully constructed,
        /// which the double-checked lock below relies on.
        /// </summary>
        private static volatile AppVersions _instance;
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        private string _thirdPartyLibraryInfo;
        private string _tcamVersionShort = "BriroNix.Command 4 ArcGIS-Lagekarte";
        /// <summary>
        /// The constructor always overwrites both "-" placeholders, either in the try block or in
        /// the catch block, so they are never seen through Instance.
        /// </summary>
        private string _tcamVersion = "-";
        private string _tcamVersionLong = "-";

        /// <summary>
        /// singelton
        /// </summary>
        public static AppVersions Instance
        {
            get
            {
                // The check outside the lock avoids locking once the instance exists. The second
                // check inside the lock stops two threads that both passed the first check from
                // each creating an instance.
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new AppVersions();
                        }
                    }
                }
                return _instance;
            }
        }

        public string TCAMVersionShort { get { return _tcamVersionShort; } }
        public string TCAMVersion { get { return _tcamVersion; } }
        public string TCAMVersionLong { get { return _tcamVersionLong; } }

        private AppVersions()
        {
            try
            {
                FileVersionInfo versionInfo = 
                    FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);

                string releaseVersionInfo = " ";
                switch (versionInfo.FilePrivatePart)
                {
                    case 0:
                        releaseVersionInfo = "Preview-Version";
                        break;
                    case 1:
                        releaseVersionInfo = "Release-Candidate";
                        break;
                    default:
                        releaseVersionInfo = "Release";
                        break;
                }

                _tcamVersion = String.Format("{0}, {1} {2}.{3}.{4}.{5}",
                    _tcamVersionShort, releaseVersionInfo,
                    versionInfo.FileMajorPart, versionInfo.FileMinorPart, versionInfo.FileBuildPart, versionInfo.FilePrivatePart);
                // Both the long and the normal form get the same text here.
                _tcamVersionLong = _tcamVersion;
            }
            catch (Exception)
            {
                _tcamVersion = _tcamVersionShort;
                _tcamVersionLong = _tcamVersionShort; 
            }
        }

        public string ThirdPartyLibraryInfo()
        {
            // A null field means the text has not been built yet. After the first build every call
            // returns the cached string.
            if (_thirdPartyLibraryInfo == null)
            {
                _thirdPartyLibraryInfo = "Mapping API provided by Esri ArcGIS Runtime SDK for .NET\nLibrary versions:";

                var fileNames = new List<string>
                    {
                        "ControlzEx.dll", "DryIoc.dll", "EO.Base.dll", "EO.Wpf.dll",
                        "Esri.ArcGISRuntime.dll", "Esri.ArcGISRuntime.Toolkit.dll", 
                        "Fluent.dll", "Microsoft.Xaml.Behaviors.dll", "Newtonsoft.Json.dll", 
                        "NLog.dll", "Prism.dll", "Prism.DryIoc.Wpf.dll", "Prism.Wpf.dll",
                        "Xceed.Wpf.Toolkit.dll"
                    };

                foreach (var fn in fileNames)
                {
                    // Each DLL is resolved against the directory of the executing assembly, not
                    // the current working directory.
                    var lib = AppLocations.Instance.CreateFullBasePath(fn);
                    try
                    {
                        // A failure here is caught for each file separately. A missing DLL only
                        // logs a warning and is left out of the list, so if one file is absent the
                        // text has 13 library lines instead of 14.
                        FileVersionInfo ver = FileVersionInfo.GetVersionInfo(lib);
                        // Each entry adds a new line with FileDescription, a space and
                        // FileVersion. A null value becomes an empty string in the concatenation.
                        _thirdPartyLibraryInfo = _thirdPartyLibraryInfo + Environment.NewLine + ver.FileDescription + " " + ver.FileVersion;
                    }
                    catch (Exception ex)
                    {
                        _logger.Warn(ex, "cannot get file version info of file " + lib);
                    }
                }

                // The full text is logged once, when it is first built.
                _logger.Debug("3rd party info: " + _thirdPartyLibraryInfo);

            }
            return _thirdPartyLibraryInfo;
        }
    }
}
