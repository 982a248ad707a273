/*
 * Holds the string names used as setting keys and section names in the configuration file;
 * constants starting with Section name sections, the rest name keys. Changing a value changes
 * which entry is read or written, so entries in existing files would no longer match.
 */
namespace Common.Config
{
    public class ConfigKey
    {
        public const string Shell = "Shell";

        public const string DeviceSN = "DeviceSN";

        public const string DeviceName = "DeviceName";

        public const string OSVersion = "OSVersion";

        public const string IsStandbyEnabled = "IsStandbyEnabled";

        public const string StandbyInterval = "StandbyInterval";

        public const string IsScreensaverEnabled = "IsScreensaverEnabled";

        public const string ScreensaverInterval = "ScreensaverInterval";

        public const string Theme = "Theme";

        public const string Wallpaper = "Wallpaper";

        public const string IsInBetaMode = "IsInBetaMode";

        public const string IsAlreadyInitSystemSettings = "IsAlreadyInitSystemSettings";

        public const string OtaVersion = "OtaVersion";

        public const string SectionMail = "mail";

        public const string MailSettingsIsEnabled = "IsMailSettingsEnabled";

        public const string SafeConnectionIsEnabled = "IsSafeConnectionEnabled";

        /// <summary>
        /// Stored under the exact text CheckIndentity; the value must keep this spelling to match
        /// entries already written.
        /// </summary>
        public const string CheckIndentity = "CheckIndentity";

        /// <summary>
        /// Several mail constants differ from their stored text: MailFrom is From, MailAccount is
        /// User and MailUserPwd is Password.
        /// </summary>
        public const string MailFrom = "From";

        public const string MailAccount = "User";

        public const string MailUserPwd = "Password";

        public const string MailSmtpServer = "SMTPServer";

        public const string MailSmtpPort = "SMTPPort";

        public const string MailSuffixLimit = "SuffixLimit";

        public const string SectionShare = "share";

        public const string ShareServer = "Server";

        //隐私设置
        public const string SectionPrivacySettings = "privacy";
        public const string CameraAuthorized = "CameraAuthorized";
        public const string RecorderAuthorized = "RecorderAuthorized";
        public const string WelcomeCameraAuthorized = "WelcomeCameraAuthorized";
        public const string WelcomeRecorderAuthorized = "WelcomeRecorderAuthorized";
        public const string VoiceAssistantAuthorized = "VoiceAssistantAuthorized";
        public const string VoiceWakeupAuthorized = "VoiceWakeupAuthorized";
    }
}
