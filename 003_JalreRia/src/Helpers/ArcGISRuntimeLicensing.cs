/*
 * Licenses the ArcGIS Runtime at startup from the user's stored named-user credentials. Initialize
 * is the entry point: when both name and password are set, it decrypts and registers the client
 * ID. It then either fetches a fresh license from ArcGIS Online, when auto-renew is on and the
 * portal answers, or restores the license JSON saved by an earlier fetch. UpdateEsriLicense signs
 * in, reads the portal's license, applies it and writes its JSON and a 30-day display date back
 * into the user settings, which the restore path reads on later starts. CheckLicenseLevel runs at
 * the end and shows a hint dialog for levels other than Basic.
 */
using Esri.ArcGISRuntime;
using Esri.ArcGISRuntime.Portal;
using Esri.ArcGISRuntime.Security;
using NLog;
using System;
using System.Net;
using System.Threading.Tasks;
using JalreRia.Properties;

namespace JalreRia.Helpers
{
    internal class ArcGISRuntimeLicensing
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Format string for every hint dialog CheckLicenseLevel shows; its {0} receives the
        /// level-specific sentence, and the rest tells the user how to enter credentials and enable
        /// automatic renewal.
        /// </summary>
        private const string _licenseHint =
            "{0}\n\nBitte tragen Sie Ihre Esri Named User Anmeldedaten (Name, Kennwort) unter Einstellungen>Anpassen ein und aktivieren Sie den Schalter 'Lizenzschlüssel automatisch erzeugen/erneuern'. Dadurch wird beim nächsten Start der Lagekartenanwendung ein neuer Lizenzschlüssel erzeugt, falls eine Internetverbindung vorhanden ist.\n\nEin Esri ArcGIS Runtime Named User Lizenzschlüssel ist jeweils für 30 Tage gültig. In dieser Zeit können Sie die Lagekartenanwendung auch offline auf dem entsprechenden Lizenzlevel verwenden. Danach muss ein neuer Lizenzschlüssel erzeugt werden.\n\nBest Practice\n\nStationärer Arbeitsplatz mit dauerhafter Internetverbindung:\n1. Anmeldedaten eingeben\n2. Schalter aktiviert lassen\n\nMobiler Arbeitsplatz:\n1. Anmeldedaten eingeben\n2. Schalter aktivieren und einen Lizenzschlüssel beim nächsten Start erzeugen lassen\n3. Innerhalb der nächsten 30 Tage den Arbeitsplatz mit dem Internet verbinden um einen neuen Lizenzschlüssel zu erzeugen. Der Schalter kann aktiviert bleiben oder auch zwischenzeitlich deaktiviert werden, damit die Anwendung nicht vergeblich versucht auf die nicht vorhandene Internetverbindung zuzugreifen. Der Verbindungsversuch sollte jedoch keinen Fehler verursachen.";

        /// <summary>
        /// ArcGIS Online sharing REST endpoint, used as the token URL, as the portal URI and as the
        /// target of the reachability probe.
        /// </summary>
        private string _serverUrl = "https://www.arcgis.com/sharing/rest";

        /// <summary>
        /// Returns true only when a new license was fetched in this call. Restoring the saved JSON,
        /// or having no credentials, yields false even when a license is now set. With either
        /// credential empty, neither the client ID nor any license is applied, but the level is
        /// still checked and logged.
        /// </summary>
        public async Task<bool> Initialize()
        {
            bool isLicensed = false;
            // check if an Esri ArcGIS Runtime named user license can be created
            if (!string.IsNullOrEmpty(Settings.Default.UserConfig.EsriLicenseUser) &&
                !string.IsNullOrEmpty(Settings.Default.UserConfig.EsriLicensePassword))
            {
                // initialize Esri ArcGIS Runtime with our ClientId
                InitializeClientID();

                // check if the license can be renewed for a named user
                if (Settings.Default.UserConfig.EsriLicenseAutoRenew &&
                    IsArcGISOnlineAvailable())
                {
                    // Auto-renew takes precedence: when it is on and the portal is reachable, the
                    // saved JSON is not read, so an unsuccessful fetch here does not fall back to
                    // the stored license.
                    isLicensed = await UpdateEsriLicense();
                }
                // check if an EsriLicenseString already exists
                else if (!string.IsNullOrEmpty(Settings.Default.UserConfig.EsriLicenseString))
                {
                    try
                    {
                        // Offline path that rebuilds the license from the JSON UpdateEsriLicense
                        // stored earlier; a LicenseException from parsing or applying it is shown
                        // in a dialog instead of propagating.
                        var newLicenseInfo =
                            LicenseInfo.FromJson(Settings.Default.UserConfig.EsriLicenseString);
                        ArcGISRuntimeEnvironment.License.SetLicense(newLicenseInfo);
                    }
                    catch (LicenseException exception)
                    {
                        ErrorMessage.Instance.Show(
                            "Esri ArcGIS Runtime konnte mit der verwendeten Lizenz nicht initialisiert werden.",
                            "ArcGISRuntimeLicensing.Initialize",
                            exception
                        );
                    }
                }
            }

            CheckLicenseLevel();

            _logger.Info($"License level: {ArcGISRuntimeEnvironment.License.Level.ToString()}");

            return isLicensed;
        }

        /// <summary>
        /// Reads the stored client ID, decrypts it with the default Cipher and hands it to the
        /// runtime before initializing the runtime. Any exception is shown in an error dialog
        /// unless ignoreException is true; Initialize uses the default, so errors are shown.
        /// </summary>
        private void InitializeClientID(bool ignoreException = false)
        {
            //http://mediafiles.esri.com/pdfs/library/brochures/pdfs/geo-enabled-web-and-mobile-apps-runtime.pdf
            //Create New application or register a simple one at
            //https://developers.arcgis.com/applications#/overview
            try
            {
                string clientId = AppDefaults.Instance.GetArcGISRuntimeEnvironmentClientId();

                Cipher cipher = new Cipher();

                // Cipher.Decrypt catches its own failures and returns null, so a stored value that
                // is not valid Base64 or does not decrypt does not throw from this call.
                ArcGISRuntimeEnvironment.ClientId = cipher.Decrypt(clientId);

                ArcGISRuntimeEnvironment.Initialize();
            }
            catch (Exception ex)
            {
                if (!ignoreException)
                {
                    ErrorMessage.Instance.Show(
                        "Esri ArcGIS Runtime konnte mit der verwendeten Client ID nicht initialisiert werden",
                        "ArcGISRuntimeLicensing.InitializeClientID",
                        ex
                    );
                }
            }
        }

        /// <summary>
        /// Checks its own inputs again so it can run apart from Initialize; an empty name or
        /// password shows an error and returns false without any network call.
        /// </summary>
        private async Task<bool> UpdateEsriLicense()
        {
            if (string.IsNullOrEmpty(Settings.Default.UserConfig.EsriLicenseUser) ||
                string.IsNullOrEmpty(Settings.Default.UserConfig.EsriLicensePassword))
            {
                ErrorMessage.Instance.Show(
                    "Name und Kennwort dürfen nicht leer sein.",
                    "ArcGISRuntimeLicensing.UpdateEsriLicense",
                    null
                );

                return false;
            }

            // The overlay is closed in the finally block below, so it is dismissed whether sign-in
            // and portal creation succeed or fail.
            BusyDialog.Instance.Open("Esri ArcGIS Runtime Lizenz wird erneuert", false);

            ArcGISPortal esriPortal = null;

            // The password comes from GetEsriLicensePassword(), while the emptiness checks look at
            // the EsriLicensePassword property.
            try
            {
                // esri ArcGIS for Server authentication
                TokenCredential tokenCredential =
                    await IdentityManager.Current.GenerateCredentialAsync(
                        _serverUrl,
                        Settings.Default.UserConfig.EsriLicenseUser,
                        Settings.Default.UserConfig.GetEsriLicensePassword(),
                        null);

                // Registering the token with the identity manager lets the portal request that
                // follows be made as this user.
                IdentityManager.Current.AddCredential(tokenCredential);

                // get portal
                esriPortal =
                    await ArcGISPortal.CreateAsync(
                        new Uri(_serverUrl)
                );
            }
            catch (Exception exception)
            {
                ErrorMessage.Instance.Show(
                    "Die Anmeldung am Esri Portal Server ist fehlgeschlagen",
                    "ArcGISRuntimeLicensing.UpdateEsriLicense",
                    exception
                );
            }
            finally
            {
                BusyDialog.Instance.Close();
            }

            // esri portal is null
            if (esriPortal == null)
            {
                // return
                return false;
            }

            // update license
            try
            {
                // get license info
                LicenseInfo esriPortalLicenseInfo = esriPortal.ArcGISPortalInfo.LicenseInfo;

                // set license
                ArcGISRuntimeEnvironment.License.SetLicense(esriPortalLicenseInfo);

                // convert to JSON
                string esriLicenseJsonString = esriPortalLicenseInfo.ToJson();

                // save JSON in settings
                Settings.Default.UserConfig.EsriLicenseString = esriLicenseJsonString;
                // Stored next to the JSON as a display string: the current local date plus 30
                // days, in the current culture's short date format. Nothing in this class reads it
                // back.
                Settings.Default.UserConfig.EsriLicenseValidUtilInfo =
                    DateTime.Now.AddDays(30).ToShortDateString();
            }
            catch (Exception exception)
            {
                // Any failure reading, applying or serializing the portal's license ends here with
                // false. The stored JSON is replaced only after SetLicense and ToJson have both
                // succeeded.
                ErrorMessage.Instance.Show(
                    "Der Lizenzschlüssel ist ungültig.",
                    "ArcGISRuntimeLicensing.UpdateEsriLicense",
                    exception
                );

                return false;
            }


            CheckLicenseLevel();

            return true;
        }

        /// <summary>
        /// Shows a hint for the level the runtime ended up with. Basic passes without a message,
        /// Developer and Lite each get their own sentence, and every other level gets the default
        /// sentence; all of them are wrapped in _licenseHint.
        /// </summary>
        private void CheckLicenseLevel()
        {
            switch (ArcGISRuntimeEnvironment.License.Level)
            {
                case LicenseLevel.Developer:
                    ErrorMessage.Instance.Info(
                        string.Format(_licenseHint, "Esri ArcGIS Runtime konnte nur auf dem Level 'Developer' lizenziert werden. Erforderlich für die Verwendung der Lagekartenanwendung ist der Level 'Standard'."),
                        "ArcGISRuntimeLicensing.CheckLicenseLevel"
                    );

                    break;

                case LicenseLevel.Lite:
                    ErrorMessage.Instance.Info(
                        string.Format(_licenseHint, "Esri ArcGIS Runtime konnte nur auf dem Level 'Basic' lizenziert werden. Erforderlich für die Verwendung der Lagekartenanwendung ist der Level 'Standard'."),
                        "ArcGISRuntimeLicensing.CheckLicenseLevel"
                    );

                    break;

                case LicenseLevel.Basic:
                    break;

                default:
                    ErrorMessage.Instance.Info(
                        string.Format(_licenseHint, "Esri ArcGIS Runtime konnte NICHT auf dem Level 'Standard' lizenziert werden."),
                        "ArcGISRuntimeLicensing.CheckLicenseLevel"
                    );

                    break;
            }
        }

        /// <summary>
        /// Probes reachability with a blocking HTTP GET on the sharing endpoint; opening the
        /// response is enough, and the stream is disposed unread. Any exception, whether from name
        /// resolution, a timeout or an HTTP error status, yields false, and the calling thread
        /// waits for the whole request.
        /// </summary>
        public bool IsArcGISOnlineAvailable()
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    using (client.OpenRead(_serverUrl))
                    {
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
