using System.Configuration;
using JalreRia.Data;

namespace JalreRia.Properties
{
    /// <summary>
    /// The stored user settings: the whole user configuration, kept per user in user.config.
    /// Save and Reload come from ApplicationSettingsBase.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        private static Settings _defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return _defaultInstance; }
        }

        /// <summary>
        /// Until a configuration has been stored, a new UserConfig with its defaults stands here.
        /// </summary>
        [UserScopedSetting]
        [SettingsSerializeAs(SettingsSerializeAs.Xml)]
        public UserConfig UserConfig
        {
            get
            {
                if (this["UserConfig"] == null)
                {
                    this["UserConfig"] = new UserConfig();
                }
                return (UserConfig)this["UserConfig"];
            }
            set { this["UserConfig"] = value; }
        }
    }
}
