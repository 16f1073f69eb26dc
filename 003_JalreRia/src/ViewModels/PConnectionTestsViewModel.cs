/*
 * Runs a fixed sequence of HTTP reachability checks against ArcGIS online endpoints, plus one
 * optional user-entered server, and writes each result to a bound text box and the log.
 * ButtonAction dispatches the view's command to start, abort or close. RunTestsAsync awaits each
 * TestAsync in turn, and every test writes through AddMsg and advances the progress value by one.
 * The _abort flag is shared state: RunTestsAsync clears it, the abort command sets it, and
 * TestAsync and AddMsg both check it, so after an abort the remaining tests are skipped and no
 * further text is appended.
 */
using NLog;
using Prism.Commands;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Diagnostics;
using System.Net;
using System.Windows;
using System.Threading.Tasks;

namespace JalreRia.ViewModels
{
    internal class PConnectionTestsViewModel : BindableBase
    {
        private IContainerExtension _container;
        private IRegionManager _regionManager;
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Starts hidden, and nothing in this class sets it to visible.
        /// </summary>
        private Visibility _pConnectionTestsDockPanelVisibility = Visibility.Hidden;

        public Visibility PConnectionTestsDockPanelVisibility
        {
            get { return _pConnectionTestsDockPanelVisibility; }
            set { SetProperty(ref _pConnectionTestsDockPanelVisibility, value); }
        }

        private string _pResponseTextBoxText;
        public string PResponseTextBoxText
        {
            get { return _pResponseTextBoxText; }
            set { SetProperty(ref _pResponseTextBoxText, value); }
        }

        private double _pProgressBarValue;
        public double PProgressBarValue
        {
            get { return _pProgressBarValue; }
            set { SetProperty(ref _pProgressBarValue, value); }
        }

        private string _pAdditionalServerTextBoxText;
        public string PAdditionalServerTextBoxText
        {
            get { return _pAdditionalServerTextBoxText; }
            set { SetProperty(ref _pAdditionalServerTextBoxText, value); }
        }

        public DelegateCommand<string> PButtonCommand { get; private set; }

        public PConnectionTestsViewModel(IContainerExtension container, IRegionManager regionManager)
        {
            _container = container;
            _regionManager = regionManager;

            PButtonCommand = new DelegateCommand<string>(ButtonAction);

        }

  
        /// <summary>
        /// Any parameter other than start, abort or close does nothing.
        /// </summary>
        private async void ButtonAction(string action)
        {
            switch (action)
            {
                case "start":
                    await RunTestsAsync();
                    break;

                case "abort":
                    // The message is added before the flag is set because AddMsg discards text
                    // once _abort is true.
                    AddMsg("Tests abgebrochen.");
                    // Abort takes effect only at the next TestAsync call. A request already
                    // awaiting its response still finishes and its progress step still counts, but
                    // its output is suppressed.
                    _abort = true;
                    break;

                case "close":
                    PConnectionTestsDockPanelVisibility = Visibility.Hidden;
                    break;
            }
        }

        private bool _abort = false;
        public async Task RunTestsAsync()
        {
            // Reset at the start so a run after an earlier abort is not skipped.
            this._abort = false;
            this.PResponseTextBoxText = "";

            AddMsg("Start der Verbindungstests.\nIm Idealfall wird jeweils der Statuscode '200 - OK' zurückgegeben.\n");
            // Each endpoint below adds one to the progress value: 3 + 4 + 6 + 2 = 15 fixed tests,
            // plus one step for the additional server, so a full run ends at 16.
            this.PProgressBarValue = 0;

            AddMsg("Lizenzserver\n");
            await TestAsync("https://www.arcgis.com");
            await TestAsync("https://www.arcgis.com/sharing");
            await TestAsync("https://www.arcgis.com/sharing/rest");

            AddMsg("\nMap Server - Straßen\n");
            await TestAsync("https://services.arcgisonline.com");
            await TestAsync("https://services.arcgisonline.com/arcgis/rest");
            await TestAsync("https://services.arcgisonline.com/arcgis/rest/services");
            await TestAsync("https://services.arcgisonline.com/arcgis/rest/services/World_Street_Map/MapServer");

            AddMsg("\nFeature Server - Städte\n");
            await TestAsync("https://sampleserver6.arcgisonline.com");
            await TestAsync("https://sampleserver6.arcgisonline.com/arcgis");
            await TestAsync("https://sampleserver6.arcgisonline.com/arcgis/rest");
            await TestAsync("https://sampleserver6.arcgisonline.com/arcgis/rest/services");
            await TestAsync("https://sampleserver6.arcgisonline.com/arcgis/rest/services/WorldTimeZones/MapServer");
            await TestAsync("https://sampleserver6.arcgisonline.com/arcgis/rest/services/WorldTimeZones/MapServer/0");

            AddMsg("\nGeocode Server\n");
            await TestAsync("https://geocode.arcgis.com");
            await TestAsync("https://geocode.arcgis.com/arcgis");

            AddMsg("\nZusätzlicher/Eigener Server\n");
            string uri = this.PAdditionalServerTextBoxText;
            if (!string.IsNullOrEmpty(uri))
            {
                if (!(uri.ToLower().StartsWith("https://") || uri.ToLower().StartsWith("http://")))
                    uri = $"https://{uri}";

                await TestAsync(uri);
            }
            else
            {
                // Counts the skipped optional test so a complete run reaches the same total either
                // way.
                this.PProgressBarValue = this.PProgressBarValue + 1;
            }

            // No newline is appended after the closing line.
            AddMsg("\nTests beendet.", false);
        }

        private async Task TestAsync(string url)
        {
            // Abbruch in einer Methode wenn dieses eintritt, von der diese Methode aus aufgerufen worden ist. Argeitet nur weiter wenn das Programm läuft. 
            if (this._abort)
                return;

            AddMsg(url);
            // Timing covers everything from request creation to response or failure, so failed
            // attempts also report a duration.
            var elapsedTime = Stopwatch.StartNew();

            HttpWebResponse response = null;
            string responseMessage = "unbekannt";
            try
            {
                // Statuses that WebRequest treats as errors arrive as a WebException; its Response
                // still carries the status code and headers, so they are reported the same way as
                // a success.
                WebResponse webResponse = await WebRequest.Create(url).GetResponseAsync();
                response = (HttpWebResponse)webResponse;
            }
            catch (WebException wex)
            {
                // Response is null for failures without any HTTP answer, such as name resolution
                // or connection errors; in that case only the exception message is shown.
                response = (HttpWebResponse)wex.Response;
                responseMessage = wex.Message;
            }
            catch (Exception ex)
            {
                // Other failures, such as a malformed address from the additional-server box,
                // leave response null and report the message.
                responseMessage = ex.Message;
            }

            var ms = elapsedTime.ElapsedMilliseconds;
            AddMsg($"Dauer: {ms}ms");
            if (response != null)
            {
                HttpStatusCode code = response.StatusCode;
                AddMsg($"Statuscode: {(int)code} - {code.ToString()}");
                AddHeaders(response.Headers);
            }
            else
            {
                AddMsg($"Der Statuscode konnte nicht ermittelt werden.\nGrund: {responseMessage}");
            }

            // Close runs in its own try, so a null response or a failure while closing never stops
            // the sequence.
            try { response.Close(); } catch { };

            this.PProgressBarValue = this.PProgressBarValue + 1;
        }

        private void AddMsg(string msg, bool addNewLine = true)
        {
            // Abbruch in einer Methode wenn dieses eintritt, von der diese Methode aus aufgerufen worden ist. Argeitet nur weiter wenn das Programm läuft. 
            if (this._abort)
                return;

            _logger.Info(msg);
            // Text is appended, not replaced; RunTestsAsync clears it at the start of each run.
            this.PResponseTextBoxText += $"{msg}";
            if (addNewLine)
                this.PResponseTextBoxText += $"{Environment.NewLine}";
        }

        private void AddHeaders(WebHeaderCollection whc)
        {
            if (whc == null)
                return;

            AddMsg("---");
            foreach (var key in whc.Keys)
            {
                string keyName = key.ToString();
                string keyValue = whc.Get(keyName);
                // Headers with an empty name or an empty value are left out of the listing.
                if (!string.IsNullOrEmpty(keyName) && !string.IsNullOrEmpty(keyValue))
                    AddMsg($"  {keyName}: {keyValue}");
            }
            AddMsg("---\n");
        }
    }
}
