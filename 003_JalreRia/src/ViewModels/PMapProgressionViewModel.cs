/*
 * Records the main window as timestamped PNG snapshots in a recorder folder and lists them for
 * viewing. A static DispatcherTimer ticks once a second. While the main window is active, each
 * tick lowers a countdown in milliseconds. At zero, TakeScreenshot captures the area below the
 * ribbon, stamps the time, saves the PNG and an optional XML config, and restarts the countdown.
 * Every countdown change reaches a progress bar view through Prism region navigation with a
 * MapProgress parameter. RefreshAsync rebuilds the list from PNG files whose names carry a
 * timestamp and restores the earlier selection; selecting an item loads its full image.
 */
using Fluent;
using NLog;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using JalreRia.Data;
using JalreRia.Helpers;
using JalreRia.Properties;
using DrawingBrush = System.Drawing.Brush;
using Font = System.Drawing.Font;
using Image = System.Drawing.Image;
using ImageSource = System.Windows.Media.ImageSource;
using MenuItem = System.Windows.Controls.MenuItem;
using RibbonWindow = Fluent.RibbonWindow;

namespace JalreRia.ViewModels
{
    public class PMapProgressionViewModel : BindableBase
    {
        /// <summary>
        /// Format of the 14-character timestamp that TakeScreenshot writes into snapshot file names
        /// and RefreshAsync parses back. Both sides must use the same pattern, or saved files no
        /// longer appear in the list.
        /// </summary>
        private const string DATE_PATTERN = "yyyyMMddHHmmss";
        private RibbonWindow _mainWindow;
        private Ribbon _mainWindowRibbon;
        private StatusBar _mainWindowStatusBar;
        private IRegionManager _regionManager;
        private static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        private string _mapProgessionRecorderPath;
        /// <summary>
        /// Static, so one timer is shared by every instance. StopScreenshotTimer sets it to null,
        /// and the next StartScreenshotTimer builds a fresh timer and subscribes ProgressionTick
        /// again.
        /// </summary>
        private static System.Windows.Threading.DispatcherTimer _progressionTimer = null;
        /// <summary>
        /// Guards the check-and-set of _isTakingScreenshot so that two overlapping capture requests
        /// cannot both go ahead.
        /// </summary>
        private static object _syncRoot = new object();
        private Visibility _pMapProgessionVisibility = Visibility.Hidden;
        private IEnumerable _pListViewItemsSource;
        private int _pListViewSelectedIndex;
        private string _pTimestampContent;
        private ImageSource _pXLImageSource;
        private PMainViewModel _mainViewModel;

        public Visibility PMapProgessionVisibility
        {
            get { return _pMapProgessionVisibility; }
            set
            {
                SetProperty(ref _pMapProgessionVisibility, value);
            }
        }

        public string MapProgressionRecorderPath
        {
            get { return _mapProgessionRecorderPath; }
            set
            {
                SetProperty(ref _mapProgessionRecorderPath, value);
            }
        }

        /// <summary>
        /// Cleared by the first InitialRefreshAsync call, so later calls skip the refresh.
        /// </summary>
        private bool _doInitialRefresh = true;
        /// <summary>
        /// Index of the last list row whose image loaded; -1 means none yet. RefreshAsync uses it
        /// to reselect the same row after rebuilding the list.
        /// </summary>
        private int _lastSelectedIndex = -1;
        /// <summary>
        /// Countdown values in milliseconds, -1 until InitProgressBar runs. The value drops by 1000
        /// per active tick and is reset to the maximum after each snapshot. The pause value holds
        /// what PauseScreenshotTimer saved.
        /// </summary>
        private double _progessionTimerMaximum = -1;
        private double _progessionTimerValue = -1;
        private double _progessionTimerValueAtPause = -1;
        private string _currentImagePath = "";

        public string CurrentImagePath
        {
            get
            {
                return _currentImagePath;
            }
            set
            {
                SetProperty(ref _currentImagePath, value);
            }
        }

        public IEnumerable PListViewItemsSource
        {
            get { return _pListViewItemsSource; }
            set
            {
                SetProperty(ref _pListViewItemsSource, value);
            }
        }

        public int PListViewSelectedIndex
        {
            get { return _pListViewSelectedIndex; }
            set
            {
                SetProperty(ref _pListViewSelectedIndex, value);
            }
        }

        public string PTimestampContent
        {
            get { return _pTimestampContent; }
            set
            {
                SetProperty(ref _pTimestampContent, value);
            }
        }

        public ImageSource PXLImageSource
        {
            get { return _pXLImageSource; }
            set
            {
                SetProperty(ref _pXLImageSource, value);
            }
        }

        public DelegateCommand<string> PButtonCommand { get; private set; }
        public DelegateCommand<string> PNewPathEnteredCommand { get; private set; }
        public DelegateCommand<object> PListViewSelectedItemChangedCommand { get; private set; }

        /// <summary>
        /// Write-only link used by TakeScreenshot to build the XML config. While it is unset,
        /// snapshots are saved without an XML file.
        /// </summary>
        public PMainViewModel MainViewModel
        {
            set { _mainViewModel = value; }
        }

        public PMapProgressionViewModel(IRegionManager regionManager)
        {
            _regionManager = regionManager;

            try
            {
                // The casts throw if the main window is not a RibbonWindow or the named elements
                // have another type. The failure is only logged, and the fields stay null.
                _mainWindow = (RibbonWindow)Application.Current.MainWindow;
                _mainWindowRibbon = (Ribbon)Application.Current.MainWindow.FindName("MainWindowRibbon");
                _mainWindowStatusBar = (StatusBar)Application.Current.MainWindow.FindName("MainStatusBar");
            }
            catch (Exception _e)
            {
                _logger.Error(_e, $"cannot determine ribbon and status bar components");
            }

            PListViewItemsSource = null;
            // Startup placeholder for the large view; SetXLViewStartupImage loads the same
            // resource again on every refresh.
            PXLImageSource = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/F_44847752_S.jpg"));
            PButtonCommand = new DelegateCommand<string>(ButtonAction);
            PNewPathEnteredCommand = new DelegateCommand<string>(PathTextBoxAction);
            PListViewSelectedItemChangedCommand = new DelegateCommand<object>(ListViewAction);

            // The recorder folder comes from the user settings and falls back to the application
            // default when empty. The field is set directly, so no change notification is raised
            // here.
            _mapProgessionRecorderPath = Settings.Default.UserConfig.MapProgressionFileLocation;
            if (String.IsNullOrEmpty(_mapProgessionRecorderPath))
            {
                _mapProgessionRecorderPath = AppLocations.Instance.DefaultMapProgessionPath;
            }
        }

        /// <summary>
        /// Dispatches on the command parameter. Strings other than "refresh" and "close" are
        /// ignored.
        /// </summary>
        private async void ButtonAction(string action)
        {
            switch (action)
            {
                case "refresh":
                    await RefreshAsync();
                    break;

                case "close":
                    PMapProgessionVisibility = Visibility.Hidden;
                    break;
            }
        }

        /// <summary>
        /// The entered text is not used. The refresh reads _mapProgessionRecorderPath, which the
        /// bound MapProgressionRecorderPath setter updates.
        /// </summary>
        private async void PathTextBoxAction(string action)
        {
            await RefreshAsync();
        }

        /// <summary>
        /// Runs on list selection changes. Anything that is not a MapProgressionImage, such as null
        /// while the list is being replaced, is ignored.
        /// </summary>
        private void ListViewAction(object item)
        {
            if (item is MapProgressionImage mpi)
            {
                // Clears the large view before loading. If loading fails, the view stays empty,
                // and the timestamp, path and remembered index keep their old values.
                PXLImageSource = null;
                BitmapImage img = LoadUncachedImage(mpi.ImageFileName);

                if (img != null)
                {
                    PXLImageSource = img;
                    PTimestampContent = mpi.ImageID;
                    _lastSelectedIndex = PListViewSelectedIndex;
                    CurrentImagePath = mpi.ImageFileName;
                    AppLocations.Instance.CurrentMapProgressionImagePath = mpi.ImageFileName;
                }
            }
        }

        /// <summary>
        /// Sends the running state with the full range 0..max and resets both the countdown and its
        /// maximum, so the bar starts full. Example: a 5-minute interval arrives here as max =
        /// 300000.
        /// </summary>
        private void InitProgressBar(double max)
        {
            _progessionTimerMaximum = max;
            _progessionTimerValue = max;
            MapProgress mapProgress = new MapProgress { MapProgressState = MapProgress.MapProgressStateEnum.running, Minimum = 0.0, Maximum = max, Value = max };
            NavigationParameters navigationParameters = new NavigationParameters();
            navigationParameters.Add("MapProgress", mapProgress);
            _regionManager.RequestNavigate("PMapProgressionProgressBarContentRegion", "PMapProgressionProgressBarView", navigationParameters);
        }

        /// <summary>
        /// A pause saves the current countdown. A resume restores it when the saved value is above
        /// zero, so a manual snapshot taken during the pause, which resets the value to the
        /// maximum, does not change where the countdown continues.
        /// </summary>
        private void SetProgressBarPausing(bool isPausing)
        {
            if (isPausing)
            {
                _progessionTimerValueAtPause = _progessionTimerValue;
            }
            else if (_progessionTimerValueAtPause > 0)
            {
                _progessionTimerValue = _progessionTimerValueAtPause;
            }

            // Update messages send -1 for Minimum and Maximum; only InitProgressBar sends a real
            // range.
            MapProgress mapProgress = new MapProgress { MapProgressState = isPausing ? MapProgress.MapProgressStateEnum.pausing : MapProgress.MapProgressStateEnum.running, Minimum = -1, Maximum = -1, Value = _progessionTimerValue };
            NavigationParameters navigationParameters = new NavigationParameters();
            navigationParameters.Add("MapProgress", mapProgress);
            _regionManager.RequestNavigate("PMapProgressionProgressBarContentRegion", "PMapProgressionProgressBarView", navigationParameters);
        }

        private void SetProgressBarStopped()
        {
            MapProgress mapProgress = new MapProgress { MapProgressState = MapProgress.MapProgressStateEnum.stopped, Minimum = -1, Maximum = -1, Value = _progessionTimerValue };
            NavigationParameters navigationParameters = new NavigationParameters();
            navigationParameters.Add("MapProgress", mapProgress);
            _regionManager.RequestNavigate("PMapProgressionProgressBarContentRegion", "PMapProgressionProgressBarView", navigationParameters);
        }

        /// <summary>
        /// Stores the value as the current countdown as well as displaying it, so TakeScreenshot
        /// passing the maximum here restarts the countdown.
        /// </summary>
        private void SetProgressBarValue(double value)
        {
            _progessionTimerValue = value;
            MapProgress mapProgress = new MapProgress { MapProgressState = MapProgress.MapProgressStateEnum.value, Minimum = -1, Maximum = -1, Value = value };
            NavigationParameters navigationParameters = new NavigationParameters();
            navigationParameters.Add("MapProgress", mapProgress);
            _regionManager.RequestNavigate("PMapProgressionProgressBarContentRegion", "PMapProgressionProgressBarView", navigationParameters);
        }

        /// <summary>
        /// Refreshes only on the first call per instance, while RefreshAsync itself can run at any
        /// time.
        /// </summary>
        public async Task InitialRefreshAsync()
        {
            if (_doInitialRefresh)
            {
                _doInitialRefresh = false;
                await RefreshAsync();
            }
        }

        public async Task RefreshAsync()
        {
            // An empty or missing folder returns before the busy dialog opens and leaves the
            // current list as it is.
            if (string.IsNullOrEmpty(_mapProgessionRecorderPath) || !Directory.Exists(_mapProgessionRecorderPath))
            {
                return;
            }

            BusyDialog.Instance.Open("Lageverlauf laden ...", true);

            SetXLViewStartupImage();

            List<MapProgressionImage> mpiList = new List<MapProgressionImage>();

            try
            {
                // Lists the files directly in the folder. len counts all of them, while i advances
                // only for PNG files, so the progress message can end below len.
                string[] fileArr = Directory.GetFiles(_mapProgessionRecorderPath);

                if (fileArr != null)
                {
                    int len = fileArr.Length;
                    int i = 1;

                    foreach (string fileName in fileArr)
                    {
                        if (!string.IsNullOrEmpty(fileName) && fileName.ToLower().EndsWith(".png"))
                        {
                            BusyDialog.Instance.ChangeMessage($"Lageverlauf laden {i}/{len} ...");

                            string fileID = null;
                            // Splitting on '_' and '.' puts the timestamp second to last: a name
                            // like Lageverlauf_yyyyMMddHHmmss.png yields [..., "yyyyMMddHHmmss",
                            // "png"], and folder parts come before it. A part that is not 14
                            // characters long is skipped silently. A 14-character part that fails
                            // to parse shows an error and is also skipped.
                            string[] fileArr2 = fileName.Split(new char[] { '_', '.' });

                            if (fileArr2 != null && fileArr2.Length > 1 && fileArr2[fileArr2.Length - 2].Length == 14)
                            {
                                try
                                {
                                    // Converted to the display form dd.MM.yyyy HH:mm:ss. This
                                    // becomes the item's ImageID, which ListViewAction shows as
                                    // the timestamp.
                                    fileID = DateTime.ParseExact(fileArr2[fileArr2.Length - 2], DATE_PATTERN, CultureInfo.InvariantCulture).ToString("dd.MM.yyyy HH:mm:ss");
                                }
                                catch (Exception _e)
                                {
                                    fileID = null;
                                    ErrorMessage.Instance.Show("Eine Bilddatei hat keinen (korrekten) Zeitstempel", "RefreshAsync", _e, fileName);
                                }
                            }

                            if (fileID != null)
                            {
                                // A thumbnail that fails to load is left out of the list; the
                                // loader has already shown the error.
                                BitmapImage img = LoadCachedImageThumbnail(fileName);

                                if (img != null)
                                {
                                    // Pause for 10 ms to allow the user interface to repaint.
                                    await Task.Delay(10);

                                    MapProgressionImage mpi = new MapProgressionImage(fileName, fileID, img);
                                    mpiList.Add(mpi);
                                }
                            }

                            i++;
                            fileID = null;
                        }
                    }

                    // Wegen einem Problem mit C# Binding muss das Listview geleert werden, damit die laufende Nummer (Ordinalzahl) wieder bei 1 beginnt.
                    // Nach dem Leeren wird ein "UpdateSourceTrigger was null" ausgegeben, das ignoriert werden kann.
                    // Der Fehler ist in C# dokumentiert.
                    // Ich weiß nicht, ob und wie das künftig in Prism behebbar ist.
                    // Prism ObservableCollection: https://www.c-sharpcorner.com/blogs/prism-observablecollection-stops-item-when-search-item-by-its-index-did-in-wpf1
                    // Prism Ordinalzahl: https://stackoverflow.com/questions/7649345/listviewitem-numbering
                    PListViewItemsSource = null;

                    // The index is saved before the source swap and restored after it, so a
                    // selection-changed command fired while the source is replaced cannot
                    // overwrite it.
                    int newIndex = _lastSelectedIndex;

                    PListViewItemsSource = mpiList.ToArray();
                    _lastSelectedIndex = newIndex;

                    if (mpiList.Count > 0)
                    {
                        // Reselects the remembered row if it still exists, otherwise the first
                        // row. Example: row 7 remembered but only 5 images found selects row 0. An
                        // empty folder leaves the selected index unchanged.
                        if (_lastSelectedIndex >= 0 && _lastSelectedIndex < mpiList.Count)
                        {
                            PListViewSelectedIndex = _lastSelectedIndex;
                        }
                        else
                        {
                            PListViewSelectedIndex = 0;
                        }
                    }
                }
            }
            catch (Exception _e)
            {
                // Any failure while enumerating shows one error. The busy dialog is closed below
                // in either case.
                ErrorMessage.Instance.Show("Der Lageverlauf konnte nicht geladen werden", "MapProgessrionRecorder.Refresh", _e);
            }

            BusyDialog.Instance.Close();
        }

        /// <summary>
        /// OnLoad reads the whole file during EndInit, so the file is not held open afterwards.
        /// Decoding at a height of 100 pixels keeps thumbnails small, and Freeze makes the bitmap
        /// read-only and usable across threads. Returns null after showing an error.
        /// </summary>
        public static BitmapImage LoadCachedImageThumbnail(string fileName)
        {
            // For the sake of simplicity, we construct the image
            // every time when we need it. In practice, you may also
            // use static/global variables to store the image so
            // it only needs to be constructed once.

            BitmapImage result = null;

            try
            {
                result = new BitmapImage();
                result.BeginInit();
                result.CacheOption = BitmapCacheOption.OnLoad;
                result.UriSource = new Uri(fileName);
                result.DecodePixelHeight = 100;
                result.EndInit();
                result.Freeze();
            }
            catch (Exception _e)
            {
                result = null;
                ErrorMessage.Instance.Show("Eine Bilddatei (Thumbnail) konnte nicht geladen werden", "LoadImage", _e, fileName);
            }

            return result;
        }

        /// <summary>
        /// Loads with OnLoad like the thumbnail loader, but at full resolution and without Freeze.
        /// Returns null after reporting a failure.
        /// </summary>
        public static BitmapImage LoadUncachedImage(string fileName)
        {
            // For the sake of simplicity, we construct the image
            // every time when we need it. In practice, you may also
            // use static/global variables to store the image so
            // it only needs to be constructed once.

            BitmapImage result = null;

            try
            {
                result = new BitmapImage();
                result.BeginInit();
                result.CacheOption = BitmapCacheOption.OnLoad;
                result.UriSource = new Uri(fileName);
                result.EndInit();
            }
            catch (Exception _e)
            {
                result = null;
                ErrorMessage.Instance.Show("Eine Bilddatei konnte nicht geladen werden", "LoadImage", _e, fileName);
            }

            return result;
        }

        /// <summary>
        /// Downloads the image over HTTP and returns null for a non-success status. Request
        /// exceptions are not caught and reach the caller. OnLoad decodes the stream during
        /// EndInit, so the bitmap keeps its pixels after the MemoryStream is disposed.
        /// </summary>
        public async Task<BitmapImage> LoadImageAsync(Uri uri)
        {
            BitmapImage bitmap = null;
            HttpClient httpClient = new HttpClient();

            using (HttpResponseMessage response = await httpClient.GetAsync(uri))
            {
                if (response.IsSuccessStatusCode)
                {
                    using (MemoryStream stream = new MemoryStream())
                    {
                        await response.Content.CopyToAsync(stream);
                        // Rewinds after the copy; otherwise decoding would start at the end of the
                        // stream.
                        stream.Seek(0, SeekOrigin.Begin);

                        bitmap = new BitmapImage();
                        bitmap.BeginInit();
                        bitmap.CacheOption = BitmapCacheOption.OnLoad;
                        bitmap.StreamSource = stream;
                        bitmap.EndInit();
                        bitmap.Freeze();
                    }
                }
            }
            return bitmap;
        }

        public void StartScreenshotTimer()
        {
            // The interval setting is in minutes and is clamped to 1..3600. Example: 5 gives 5 ×
            // 60000 = 300000 ms as the countdown maximum.
            int minutes = Settings.Default.UserConfig.MapProgressionIntervall;

            if (minutes < 1) { minutes = 1; }
            if (minutes > 60 * 60) { minutes = 60 * 60; }

            int millies = minutes * 60000; // 60000 = 1 min

            InitProgressBar(millies);

            // Reuses the shared timer if one exists, so starting twice does not add a second Tick
            // handler.
            if (_progressionTimer == null)
            {
                _progressionTimer = new System.Windows.Threading.DispatcherTimer();
                _progressionTimer.Tick += ProgressionTick;
            }

            // Ticks every second; the countdown, not this interval, decides when a snapshot is
            // taken.
            _progressionTimer.Interval = TimeSpan.FromMilliseconds(1000);
            _progressionTimer.Start();
        }

        private void ProgressionTick(object sender, EventArgs e)
        {
            // The countdown advances only while the main window is active, so time spent in other
            // windows does not count. Example: with a maximum of 300000, 300 active ticks reach
            // zero, a snapshot is taken, and the countdown starts over.
            if (Application.Current.MainWindow.IsActive)
            {
                _progessionTimerValue -= 1000;

                if (_progessionTimerValue <= 0)
                {
                    TakeScreenshot();
                    _progessionTimerValue = _progessionTimerMaximum;
                }

                SetProgressBarValue(_progessionTimerValue);
            }
        }

        public void PauseScreenshotTimer()
        {
            // Pause and resume do nothing when no timer exists.
            if (_progressionTimer != null)
            {
                SetProgressBarPausing(true);
                _progressionTimer.Stop();
            }
        }

        public void ResumeScreenshotTimer()
        {
            if (_progressionTimer != null)
            {
                SetProgressBarPausing(false);
                _progressionTimer.Start();
            }
        }

        public void StopScreenshotTimer()
        {
            if (_progressionTimer != null)
            {
                // Dropping the static reference makes the next StartScreenshotTimer create a new
                // timer. The old timer is stopped first.
                _progressionTimer.Stop();
                _progressionTimer = null;
                SetProgressBarStopped();
            }
        }

        public bool IsScreenshotTimerRunning()
        {
            // Returns false both when paused (timer disabled) and after a stop (timer null).
            return _progressionTimer != null && _progressionTimer.IsEnabled;
        }

        /// <summary>
        /// Entry point for a manual snapshot. It also restarts the countdown, because the capture
        /// ends with SetProgressBarValue at the maximum.
        /// </summary>
        public void TakeScreenshot()
        {
            TakeScreenshot(null, null);
        }

        private bool _isTakingScreenshot = false;

        private void TakeScreenshot(object sender, EventArgs e)
        {
            // The snapshot area is computed from window geometry cached in the application
            // defaults, in pixels, not from the live window.
            int MainWindowLeft = AppDefaults.Instance.ActualMainWindowLeft;
            int MainWindowTop = AppDefaults.Instance.ActualMainWindowTop;
            int MainWindowWidth = AppDefaults.Instance.ActualMainWindowWidth;
            int MainWindowHeight = AppDefaults.Instance.ActualMainWindowHeight;
            int TitleBarHeight = AppDefaults.Instance.ActualTitleBarHeight;
            int MainRibbonHeight = AppDefaults.Instance.ActualMainRibbonHeight;
            int StatusBarHeight = AppDefaults.Instance.ActualStatusBarHeight;

            // Workaround:
            // Exception is thrown, if a modal dialog is open and "Lagebild aufzeichnen" is triggered by the user.
            // Deshalb werden die Werte in diesem Fall unmöglich.

            if (MainWindowLeft < 0 || MainWindowTop < 0 || MainWindowWidth < 0 || MainWindowHeight < 0 || TitleBarHeight < 0 || MainRibbonHeight < 0 || StatusBarHeight < 0)
            {
                return;
            }

            // Only the first caller sets the flag; a call arriving while a capture runs returns
            // without a snapshot. The flag is cleared on the missing-folder return and after the
            // try/catch, so every path past this point releases it.
            lock (_syncRoot)
            {
                if (_isTakingScreenshot == true)
                {
                    return;
                }
                else
                {
                    _isTakingScreenshot = true;
                }
            }

            if (!Directory.Exists(_mapProgessionRecorderPath))
            {
                _isTakingScreenshot = false;
                ErrorMessage.Instance.Show($"Der Pfad zum Lagerverlauf konnte nicht gefunden werden. Pfad: {_mapProgessionRecorderPath}", "RecordMapProgression");
                return;
            }

            DateTime timeStamp = DateTime.Now;
            // Produces names of the form Lageverlauf_<DATE_PATTERN>.png and .xml. RefreshAsync
            // recognises files by this 14-character timestamp part.
            string fileName = $"Lageverlauf_{timeStamp.ToString(DATE_PATTERN)}";
            string filePathPNG = Path.Combine(_mapProgessionRecorderPath, fileName + ".png");
            string filePathXML = Path.Combine(_mapProgessionRecorderPath, fileName + ".xml");

            try
            {
                int boarder = 32;
                // Covers the client area below the title bar and ribbon, without the status bar,
                // plus a 32-pixel band on top for the timestamp. Example: 1000 − 30 − 120 − 25 +
                // 32 = 857 pixels high. The width is the window width minus 6 for the side
                // borders.
                int height = MainWindowHeight - TitleBarHeight - MainRibbonHeight - StatusBarHeight + boarder;


                using (Bitmap memoryImage = new Bitmap(MainWindowWidth - 6, height))
                {
                    using (Graphics memoryGraphics = Graphics.FromImage(memoryImage))
                    {
                        // Hintergrund wird an den Stellen weiß gezeichnet die im Screenshot sonst schwarz sind,
                        // weil Desktopinhalt nicht sichtbar ist.
                        // Also Rand, Titelbarhöhe, Ribbonhöhe.
                        SolidBrush brush = new SolidBrush(Color.White);
                        Rectangle rec = new Rectangle(0, 0, memoryImage.Width, memoryImage.Height);
                        memoryGraphics.FillRectangle(brush, rec);

                        // Copies from 3 pixels inside the left window edge, just below the ribbon,
                        // into the bitmap at (3, 32), leaving the top band free for the text.
                        memoryGraphics.CopyFromScreen(MainWindowLeft + 3, MainWindowTop + TitleBarHeight + MainRibbonHeight, 3, boarder, memoryImage.Size);

                        // Zeitstempel an die obere Kante schreiben.
                        RectangleF rect = new RectangleF(10, 0, MainWindowWidth - 20, TitleBarHeight);
                        // The timestamp is centred in a strip as high as the title bar at the top
                        // of the image.
                        memoryGraphics.SmoothingMode = SmoothingMode.AntiAlias;
                        memoryGraphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        memoryGraphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                        Font drawFont = new Font("Arial", 10, System.Drawing.FontStyle.Bold, GraphicsUnit.Point);
                        StringFormat sf = new StringFormat();
                        sf.Alignment = StringAlignment.Center;
                        sf.LineAlignment = StringAlignment.Center;
                        memoryGraphics.DrawString(timeStamp.ToString("dd.MM.yyyy - HH:mm:ss"), drawFont, System.Drawing.Brushes.Black, rect, sf);

                        memoryGraphics.Flush();

                        memoryImage.Save(filePathPNG);
                    }
                }

                // Lagebildkopie erstellen, wenn dies so konfiguriert ist.
                if (Settings.Default.UserConfig.AlwaysExportLastMapProgessionImageToViewerPath)
                {
                    // Each new snapshot goes to the viewer path only when the user setting asks
                    // for it.
                    CopyScreenshotToViewer(filePathPNG);
                }

                // Konfigurationsdatei schreiben.
                if (_mainViewModel != null)
                {
                    // The XML holds the user config built from the current view and shares the
                    // PNG's base name.
                    DeSerializer ds = new DeSerializer();
                    UserConfig userConfig = _mainViewModel.CreateUserConfigFromCurrentView();
                    ds.SerializeObject(userConfig, filePathXML);
                }
            }
            catch (Exception _e)
            {
                ErrorMessage.Instance.Show("Lagebild konnte nicht erzeugt werden", "RecordMapProgression", _e);
            }

            _isTakingScreenshot = false;

            // Restarts the countdown and the bar at the maximum, also after a failed capture.
            SetProgressBarValue(_progessionTimerMaximum);
        }

        private void SetXLViewStartupImage()
        {
            BitmapImage xlImage = new BitmapImage();
            xlImage.BeginInit();
            xlImage.UriSource = new Uri("pack://application:,,,/Resources/Images/F_44847752_S.jpg");
            xlImage.EndInit();

            // Cleared first, as in ListViewAction, so the view drops the previous image before the
            // placeholder is set.
            PXLImageSource = null;
            PXLImageSource = xlImage;
        }

        /// <summary>
        /// Deletes the clicked snapshot only after a yes answer, then reloads the list even if the
        /// delete failed. Only the PNG is removed; a matching XML file stays.
        /// </summary>
        public async void MenuItemImageDelete_Click(object sender, RoutedEventArgs e)
        {
            string path = GetPathFromRoutedEventArgs(e);

            if (!string.IsNullOrEmpty(path) && InfoMessage.Instance.Question($"Folgendes Lagebild löschen?\n{path}", "Lagebild löschen") == MessageBoxResult.Yes)
            {
                try
                {
                    File.Delete(path);
                }
                catch (Exception _e)
                {
                    ErrorMessage.Instance.Show("Das Lagebild konnte nicht gelöscht werden", "MenuItemImageDelete_Click", _e);
                }

                await RefreshAsync();
            }
        }

        public void MenuItemImageCopyToViewer_Click(object sender, RoutedEventArgs e)
        {
            string path = GetPathFromRoutedEventArgs(e);
            CopyScreenshotToViewer(path);
        }

        private void CopyScreenshotToViewer(string srcPath)
        {
            // File.Copy treats ExportToViewerPath as the target file name and overwrites it, so
            // the viewer path always holds the latest copied snapshot. Nothing happens when either
            // path is empty.
            string destPath = Settings.Default.UserConfig.ExportToViewerPath;

            if (!string.IsNullOrEmpty(srcPath) && !string.IsNullOrEmpty(destPath))
            {
                try
                {
                    File.Copy(srcPath, destPath, true);
                }
                catch (Exception _e)
                {
                    ErrorMessage.Instance.Show("Das Lagebild konnte nicht in das Verzeichnis für den Lagakarten-Viewer kopiert werden", "MenuItemImageCopyToViewer_Click", _e);
                }
            }
        }

        /// <summary>
        /// Finds the file behind a context-menu click through the menu item's DataContext and the
        /// image's UriSource. Any missing link along the way yields null, which both click handlers
        /// treat as nothing to do.
        /// </summary>
        private string GetPathFromRoutedEventArgs(RoutedEventArgs e)
        {
            string result = null;

            if (e != null)
            {
                if (e.Source is MenuItem mi)
                {
                    if (mi.DataContext is MapProgressionImage mpi)
                    {
                        if (mpi.ImageData != null && mpi.ImageData.UriSource != null)
                        {
                            result = mpi.ImageData.UriSource.LocalPath;
                        }
                    }
                }
            }

            return result;
        }
    }
}
