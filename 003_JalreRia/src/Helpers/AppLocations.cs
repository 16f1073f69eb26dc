using System;
using System.Configuration;
using System.IO;
using NLog;

namespace JalreRia.Helpers
{
    /// <summary>
    /// provides file and path system locations
    /// </summary>
    public sealed class AppLocations
    {
        private static object _syncRoot = new object();
        private static volatile AppLocations _instance;
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        private string _basePath;
        private string _commonDocumentsPath;
        private string _pathToMAPDATA;
        private string _defaultUserConfigPath;
        private string _defaultLogFilePath;
        private string _defaultExportToViewerPath;
        private string _defaultMapProgessionPath;
        private string _defaultMapCommonPath;
        private string _userRoamingAndLocalFilePath;

        private string _fileChooserPath;//letzter Dateipfad der verwendet wurde
        private string _fileChooserFile;//Dateiname des letzte Datei, die verwendet wurde
        private string _fileChooserFQFile;//Kompletter Pfad und Dateiname der letzten Datei, die verwendet wurde
        private string _currentMapProgressionImagePath = "";//Lageverlauf 

        /// <summary>
        /// singelton
        /// </summary>
        public static AppLocations Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops a thread that waited on the lock from building a second
                // one. The volatile field keeps the unlocked read from seeing a half-built object.
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new AppLocations();
                        }
                    }
                }
                return _instance;
            }
        }

        public string BasePath { get { return _basePath; } }
        public string CommonDocumentsPath { get { return _commonDocumentsPath; } }
        public string PathToMAPDATA { get { return _pathToMAPDATA; } }
        public string DefaultUserConfigPath { get { return _defaultUserConfigPath; } set { _defaultUserConfigPath = value; } }
        public string DefaultLogFilePath { get { return _defaultLogFilePath; } }
        public string DefaultExportToViewerPath { get { return _defaultExportToViewerPath; } }
        public string DefaultMapProgessionPath { get { return _defaultMapProgessionPath; } }
        public string DefaultMapCommonPath { get { return _defaultMapCommonPath; } }
        public string UserRoamingAndLocalFilePath { get { return _userRoamingAndLocalFilePath; } }

        public string FileChooserPath { get { return _fileChooserPath; } set { _fileChooserPath = value; } }
        public string FileChooserFile { get { return _fileChooserFile; } set { _fileChooserFile = value; } }
        public string FileChooserFQFile { get { return _fileChooserFQFile; } set { _fileChooserFQFile = value; } }

        public string CurrentMapProgressionImagePath { get { return _currentMapProgressionImagePath; } set { _currentMapProgressionImagePath = value; } }

        public AppLocations()
        {
            try
            {
                #region search for MAPDATA-Directory

                // The path is read from the code base URI and then unescaped, so the executable's
                // folder comes out right even when it holds characters that URIs escape, such as a
                // space written as %20.
                var executableLocation = new UriBuilder(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
                string codeBasePath = Uri.UnescapeDataString(executableLocation.Path);
                string codeBaseDir = Path.GetDirectoryName(codeBasePath);

                //Base-Path
                _basePath = codeBaseDir;

                //path to MAPDATA path according the path of the executing code
                _pathToMAPDATA = Path.Combine(_basePath, "MAPDATA");
                #endregion

                //Common Documents path according to the version of Windows
                _commonDocumentsPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments), @"SOLLENEX\BriroNix.Command\TCAM");
                // The folder is created at start-up so that the log, export and map files below
                // can be written without further checks. CreateDirectory also creates any missing
                // parent folders.
                if (!Directory.Exists(_commonDocumentsPath))
                {
                    Directory.CreateDirectory(_commonDocumentsPath);
                }

                //initialize filepath for fileChooser with commonDocumentsPath
                FileChooserPath = _commonDocumentsPath;
                // These are empty strings rather than null until RenewFileChooserPath records a
                // real file.
                FileChooserFile = "";
                FileChooserFQFile = "";

                //log file path
                _defaultLogFilePath = Path.Combine(_commonDocumentsPath, "JalreRia.log");

                //path to save image exported to viewer
                _defaultExportToViewerPath = Path.Combine(_commonDocumentsPath, "ExportToViewer.png");

                //Path for Automatic Map progression
                _defaultMapProgessionPath = Path.Combine(_commonDocumentsPath, "Lageverlauf");
                // This folder holds the automatic progression images and must exist before the
                // first image is written.
                if (!Directory.Exists(_defaultMapProgessionPath))
                {
                    Directory.CreateDirectory(_defaultMapProgessionPath);
                }

                //Path for Map Save on Save Button
                _defaultMapCommonPath = Path.Combine(_commonDocumentsPath, "Karten");
                if (!Directory.Exists(_defaultMapCommonPath))
                {
                    Directory.CreateDirectory(_defaultMapCommonPath);
                }

                // This reads the path of the per-user settings file for this executable. The path
                // is returned whether or not that file exists yet.
                var configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
                _userRoamingAndLocalFilePath = configuration.FilePath;

            }
            catch (Exception e)
            {
                // Errors are only logged and the instance is still returned. Every path assigned
                // after the failing step keeps its initial value, which for most fields is null.
                _logger.Error("SystemLocations initialization error: {0}", e.Message);
            }
        }

        /// <summary>
        /// Remembers the folder, name and full path of a file the user picked. Nothing changes when
        /// the name is null or empty or the file does not exist; all three fields then keep their
        /// previous values.
        /// </summary>
        public void RenewFileChooserPath(string filename)
        {
            if (!string.IsNullOrEmpty(filename) && File.Exists(filename))
            {
                string path = Path.GetDirectoryName(filename);
                if (Directory.Exists(path))
                {
                    this.FileChooserPath = path;
                    this.FileChooserFile = Path.GetFileName(filename);
                    this.FileChooserFQFile = filename;
                }
            }
        }

        /// <summary>
        /// creates a local path to the tactical symbols sub-directory in the MAPDATA folder
        /// </summary>
        /// <returns></returns>
        public string GetPathToTacticalSymbols()
        {
            return Path.Combine(_pathToMAPDATA, "TacticalSymbols");
        }

        /// <summary>
        /// creates a relative Uri to the tactical symbols sub-directory in the MAPDATA folder
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public Uri GetRelativeUriToTacticalSymbols(string filename)
        {
            // The file name is appended without a separator, so it must start with a slash. For
            // example "/a.png" gives "/MAPDATA/TacticalSymbols/a.png".
            return new Uri("/MAPDATA/TacticalSymbols" + filename, UriKind.Relative);
        }

        /// <summary>
        /// creates a local path to the basemaps sub-directory in the MAPDATA folder
        /// </summary>
        /// <returns></returns>
        public string GetPathToBasemaps()
        {
            return Path.Combine(_pathToMAPDATA, "Basemaps");
        }

        /// <summary>
        /// creates the local path to the given basemap file in the basemaps-sub-directory
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public string GetPathToBasemaps(string filename)
        {
            // Path.Combine returns a rooted filename unchanged, so only names relative to the
            // basemaps folder land inside it.
            return Path.Combine(_pathToMAPDATA, "Basemaps", filename);
        }

        /// <summary>
        /// create the local path to the layers sub-directory in the MAPDATA folder
        /// </summary>
        /// <returns></returns>
        public string GetPathToLayers()
        {
            return Path.Combine(_pathToMAPDATA, "Layers");
        }

        /// <summary>
        /// creates the local path to the given layers file in the layers sub-directory
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public string GetPathToLayers(string filename)
        {
            return System.IO.Path.Combine(_pathToMAPDATA, "Layers", filename);
        }

        /// <summary>
        /// create the full local path for a given filename that is contained within the TCAM folder
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public string CreateFullBasePath(string filename)
        {
            // An absolute filename replaces _basePath completely in Path.Combine.
            return System.IO.Path.Combine(_basePath, filename);
        }

    }
}
