namespace HardwareInfo.Api.Interface
{
    /// <summary>
    ///     Provide an interface for HardwareInfo about project configuration path.
    /// </summary>
    public interface IAppPath
    {
        /// <summary>
        ///     The representation of app configuration file location.
        /// </summary>
        /// <code>
        ///   Be careful!
        ///     I didn't set "CopyToOutputDirectory" to "Copy if newer".
        ///   But it will auto generate "HardwareInfo.exe.config" every time we build the project.
        /// </code>
        string AppConfig { get; }

        /// <summary>
        ///     The representation of log folder.
        /// </summary>
        string LogFolder { get; }

        /// <summary>
        ///     The representation of temp folder.
        /// </summary>
        string TempFolder { get; }

        /// <summary>
        ///     The representation of language folder.
        /// </summary>
        string LanguageFolder { get; }

        /// <summary>
        ///     The representation of Myou cache folder.
        /// </summary>
        string MyouCacheFolder { get; }

        /// <summary>
        ///     The representation of custom config.
        /// <para>
        ///     Just mean the custom config in application data path.
        /// </para>
        /// </summary>
        string CustomConfig { get; }

        /// <summary>
        ///     The representation of local config.
        /// </summary>
        string LocalConfig { get; }

        /// <summary>
        ///     The representation of product family folder.
        /// </summary>
        string ProductFamilyFolder { get; }

        /// <summary>
        ///     The representation of application data folder.
        /// </summary>
        string ApplicationDataFolder { get; }

        /// <summary>
        ///     The representation of application startup path
        /// </summary>
        string ApplicationStartupPath { get; }

        /// <summary>
        ///     Clears the temp folder.
        /// </summary>
        void ClearTempFolder();
    }
}
