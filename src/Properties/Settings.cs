/*
 * Holds per-user settings through ApplicationSettingsBase, with one shared synchronized instance
 * available through Default. Each property reads and writes the base indexer under its own name,
 * and the infrastructure converts the stored text to the declared type. The values in the
 * DefaultSettingValue attributes apply until a value is set and saved. Changes become persistent
 * only after Save() is called.
 */
using System.Configuration;

namespace BrameRio.Properties
{
    /// <summary>
    /// Ustawienia użytkownika programu z wartościami domyślnymi, zapisywane przez Save()
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that access to it from several threads is serialized.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Kod aktywacyjny programu, pusty gdy program nie jest aktywowany
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string KodAktywacyjny
        {
            // The indexer key must match the property name, because ApplicationSettingsBase looks
            // the setting up by that name. Renaming one without the other makes access throw
            // SettingsPropertyNotFoundException. The same holds for every property below.
            get { return (string)this["KodAktywacyjny"]; }
            set { this["KodAktywacyjny"] = value; }
        }

        /// <summary>
        /// Zaszyfrowana data instalacji, "0" gdy jeszcze nie zapisana
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public string DataInst
        {
            get { return (string)this["DataInst"]; }
            set { this["DataInst"] = value; }
        }

        /// <summary>
        /// Zaszyfrowana data ostatniego uruchomienia, "0" gdy jeszcze nie zapisana
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public string DataRcnt
        {
            get { return (string)this["DataRcnt"]; }
            set { this["DataRcnt"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("COM1")]
        public string PortSzeregowy
        {
            get { return (string)this["PortSzeregowy"]; }
            set { this["PortSzeregowy"] = value; }
        }

        /// <summary>
        /// The default text "9600" is converted to int by the settings infrastructure, which is why
        /// the getter can cast directly.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("9600")]
        public int Baudrate
        {
            get { return (int)this["Baudrate"]; }
            set { this["Baudrate"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public int IDmodbus
        {
            get { return (int)this["IDmodbus"]; }
            set { this["IDmodbus"] = value; }
        }

        /// <summary>
        /// Czas odświeżania w milisekundach
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("1000")]
        public int Odswiezanie
        {
            // Nothing here checks the range, so zero or a negative value is stored as given.
            get { return (int)this["Odswiezanie"]; }
            set { this["Odswiezanie"] = value; }
        }

        /// <summary>
        /// Each of the four ModelS settings starts as an empty string until a value is saved.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ModelS1
        {
            get { return (string)this["ModelS1"]; }
            set { this["ModelS1"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ModelS2
        {
            get { return (string)this["ModelS2"]; }
            set { this["ModelS2"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ModelS3
        {
            get { return (string)this["ModelS3"]; }
            set { this["ModelS3"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ModelS4
        {
            get { return (string)this["ModelS4"]; }
            set { this["ModelS4"] = value; }
        }

        /// <summary>
        /// The default "False" is parsed to bool false; ArchPomiary below works the same way.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ArchAlarmy
        {
            get { return (bool)this["ArchAlarmy"]; }
            set { this["ArchAlarmy"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ArchPomiary
        {
            get { return (bool)this["ArchPomiary"]; }
            set { this["ArchPomiary"] = value; }
        }
    }
}
