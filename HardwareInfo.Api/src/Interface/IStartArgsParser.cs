namespace HardwareInfo.Api.Interface
{
    /// <summary>
    /// provide start argument parser.
    /// </summary>
    public interface IStartArgsParser
    {
        /// <summary>
        /// determine if the argument exists.
        /// </summary>
        /// <param name="argumentName">name of argument.</param>
        /// <returns></returns>
        bool Has(string argumentName);

        /// <summary>
        /// Gets the argument via its name.
        /// </summary>
        /// <param name="argumentName">name of argument will parse.</param>
        /// <returns></returns>
        StartArgs Get(string argumentName);
    }
}
