namespace HardwareInfo.Utils
{
    /// <summary>
    /// 注册表根键类型
    /// </summary>
    public enum RegType
    {
        /// <summary>
        /// HKLM is 0, so it is also the default RegType value.
        /// </summary>
        HKLM = 0,
        HKCU = 1
    }
}
