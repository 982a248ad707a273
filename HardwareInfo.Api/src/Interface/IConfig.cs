namespace HardwareInfo.Api.Interface
{
    /// <summary>
    ///     Provide an access to manage application configuration.
    /// </summary>
    public interface IConfig
    {
        /// <summary>
        ///     Writes the specified section.
        /// </summary>
        /// <param name="section">section/parent node.</param>
        /// <param name="key">key/child node.</param>
        /// <param name="value">value of item.</param>
        void Write(string section, string key, string value);

        /// <summary>
        ///     Gets the specified value via section and key.
        /// </summary>
        /// <param name="section">section/parent node.</param>
        /// <param name="key">key/child node.</param>
        string Read(string section, string key);
    }
}
