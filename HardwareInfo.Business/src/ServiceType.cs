namespace HardwareInfo.Business
{
    /// <summary>
    /// The kinds of service a request or a notification addresses.
    /// </summary>
    public enum ServiceType
    {
        /// <summary>
        /// 智能笔接收器（HID 设备）服务
        /// </summary>
        Hid = 0
    }
}
