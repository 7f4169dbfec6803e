using System.Configuration;
using System.IO.Ports;

namespace SoundPatternRecognizer.Properties
{
    internal sealed partial class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("9600")]
        public int BaudRate
        {
            get { return (int)this["BaudRate"]; }
            set { this["BaudRate"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("8")]
        public int DataBits
        {
            get { return (int)this["DataBits"]; }
            set { this["DataBits"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("Text")]
        public DataMode DataMode
        {
            get { return (DataMode)this["DataMode"]; }
            set { this["DataMode"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("None")]
        public Parity Parity
        {
            get { return (Parity)this["Parity"]; }
            set { this["Parity"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("One")]
        public StopBits StopBits
        {
            get { return (StopBits)this["StopBits"]; }
            set { this["StopBits"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("/dev/ttyUSB0")]
        public string PortName
        {
            get { return (string)this["PortName"]; }
            set { this["PortName"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ClearOnOpen
        {
            get { return (bool)this["ClearOnOpen"]; }
            set { this["ClearOnOpen"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ClearWithDTR
        {
            get { return (bool)this["ClearWithDTR"]; }
            set { this["ClearWithDTR"] = value; }
        }
    }
}
