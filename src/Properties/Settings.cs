/*
 * User-scoped settings, read through one synchronized instance. Each property reads or writes the
 * entry named after it and falls back to its default value attribute until a user value is saved.
 * The database connection, the receiving-centre address template and the proxy options live here.
 */
using System.Configuration;

namespace ERespondent.Properties
{
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that access from several threads is serialized.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>Connection string of the program's database (SQLite stand-in for SQL Server).</summary>
        [UserScopedSetting]
        [DefaultSettingValue("Data Source=|DataDirectory|ERespondent.db;Schema=DAL/Schema.sql")]
        public string ConnectionDB
        {
            // The indexer key must match the property name; the cast fails if the stored entry is
            // not a string.
            get { return (string)this["ConnectionDB"]; }
            set { this["ConnectionDB"] = value; }
        }

        /// <summary>Address of the receiving centre; {0} is the region (FindRegionServer).</summary>
        [UserScopedSetting]
        [DefaultSettingValue("http://127.0.0.1:8733/Region{0}/ServiceReceive")]
        public string ReceivingCenterAddress
        {
            get { return (string)this["ReceivingCenterAddress"]; }
            set { this["ReceivingCenterAddress"] = value; }
        }

        /// <summary>
        /// Empty by default; nothing here checks the host.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ProxyHost
        {
            get { return (string)this["ProxyHost"]; }
            set { this["ProxyHost"] = value; }
        }

        /// <summary>
        /// Empty by default and kept as text, so the code that uses the port must parse it.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ProxyPort
        {
            get { return (string)this["ProxyPort"]; }
            set { this["ProxyPort"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ProxyUser
        {
            get { return (string)this["ProxyUser"]; }
            set { this["ProxyUser"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ProxyPass
        {
            get { return (string)this["ProxyPass"]; }
            set { this["ProxyPass"] = value; }
        }

        /// <summary>0 no proxy, 1 the system's proxy, 2 ProxyHost and ProxyPort.</summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int ProxyMode
        {
            // The settings provider converts the default "0" to int; a stored value that is not an
            // int makes the cast throw.
            get { return (int)this["ProxyMode"]; }
            set { this["ProxyMode"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ProxyAutorization
        {
            // The default "False" is converted to bool by the settings provider.
            get { return (bool)this["ProxyAutorization"]; }
            set { this["ProxyAutorization"] = value; }
        }
    }
}
