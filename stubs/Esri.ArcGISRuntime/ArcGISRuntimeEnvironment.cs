// Stand-in for Esri ArcGIS Runtime 10.2 (runtime environment and licensing): it keeps the client ID
// and install path it is given, but licenses nothing: the level stays Developer and every licence
// handed to it is refused.
using System;

namespace Esri.ArcGISRuntime
{
    public enum LicenseLevel
    {
        Developer,
        Lite,
        Basic,
        Standard
    }

    public class LicenseException : Exception
    {
        public LicenseException(string message) : base(message)
        {
        }
    }

    /// <summary>A licence as a portal hands it out. The stand-in's carry no key.</summary>
    public sealed class LicenseInfo
    {
        private readonly string _json;

        private LicenseInfo(string json)
        {
            _json = json;
        }

        public static LicenseInfo FromJson(string json)
        {
            return new LicenseInfo(json);
        }

        public string ToJson()
        {
            return _json;
        }
    }

    public sealed class RuntimeLicense
    {
        internal RuntimeLicense()
        {
        }

        public LicenseLevel Level { get; } = LicenseLevel.Developer;

        public void SetLicense(LicenseInfo licenseInfo)
        {
            throw new LicenseException("The ArcGIS Runtime stand-in cannot verify licences; the level stays " + Level + ".");
        }
    }

    public static class ArcGISRuntimeEnvironment
    {
        public static string ClientId { get; set; }

        public static string InstallPath { get; set; }

        public static RuntimeLicense License { get; } = new RuntimeLicense();

        /// <summary>Nothing to start: the stand-in has no native runtime.</summary>
        public static void Initialize()
        {
        }
    }
}
