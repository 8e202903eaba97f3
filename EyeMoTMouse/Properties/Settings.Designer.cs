namespace EyeMoTMouse_Net5_20210130.Properties
{
    // ユーザー設定 (Settings デザイナーが生成する形)
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public int sensitivity_value
        {
            get { return ((int)(this["sensitivity_value"])); }
            set { this["sensitivity_value"] = value; }
        }
    }
}
