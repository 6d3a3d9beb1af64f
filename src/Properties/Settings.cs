/*
 * Keeps the remote host login per user: the main form fills its boxes from these values at startup
 * and writes them back before each remote install. Every value is a string that defaults to empty,
 * so Port stays text and the caller parses it. Password holds only the encrypted Base64 form,
 * which the form decrypts when it loads.
 */
using System.Configuration;

namespace WinMakeDeb.Properties
{
    /// <summary>
    /// 使用者設定: 遠端主機的登入
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the one shared instance so access from several threads is serialized;
        /// changed values last beyond the session only after Save() is called.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// 主機
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string Host
        {
            get { return (string)this["Host"]; }
            set { this["Host"] = value; }
        }

        /// <summary>
        /// 連接埠
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string Port
        {
            get { return (string)this["Port"]; }
            set { this["Port"] = value; }
        }

        /// <summary>
        /// 帳號
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string User
        {
            get { return (string)this["User"]; }
            set { this["User"] = value; }
        }

        /// <summary>
        /// 密碼，AesCrypto 加密後的 Base64
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string Password
        {
            get { return (string)this["Password"]; }
            set { this["Password"] = value; }
        }
    }
}
