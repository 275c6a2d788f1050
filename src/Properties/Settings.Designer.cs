using System.CodeDom.Compiler;
using System.Configuration;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Get.Plugins.STC.Qitaf.Properties
{
    [CompilerGenerated]
    [GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.8.0.0")]
    internal sealed partial class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)SettingsBase.Synchronized(new Settings());

        public static Settings Default => defaultInstance;

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("https://api-staging.eqitaf.com.sa")]
        public string ApiURL
        {
            get
            {
                return (string)this["ApiURL"];
            }
            set
            {
                this["ApiURL"] = value;
            }
        }
        
        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("<API_TOKEN>")]
        public string Token
        {
            get
            {
                return (string)this["Token"];
            }
            set
            {
                this["Token"] = value;
            }
        }
        
        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("<API_USERNAME>")]
        public string UserName
        {
            get
            {
                return (string)this["UserName"];
            }
            set
            {
                this["UserName"] = value;
            }
        }
        
        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("<API_PASSWORD>")]
        public string Password
        {
            get
            {
                return (string)this["Password"];
            }
            set
            {
                this["Password"] = value;
            }
        }
        
        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("11111")]
        public string BranchId
        {
            get
            {
                return (string)this["BranchId"];
            }
            set
            {
                this["BranchId"] = value;
            }
        }
        
        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("11111")]
        public string TerminalId
        {
            get
            {
                return (string)this["TerminalId"];
            }
            set
            {
                this["TerminalId"] = value;
            }
        }
        
        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("12344321")]
        public string PluginUserPin
        {
            get
            {
                return (string)this["PluginUserPin"];
            }
            set
            {
                this["PluginUserPin"] = value;
            }
        }
    }
}
