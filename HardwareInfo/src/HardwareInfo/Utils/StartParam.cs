namespace HardwareInfo.Utils
{
    /// <summary>
    /// 启动参数
    /// </summary>
    public static class StartParam
    {
        /// <summary>
        /// 启动即批注
        /// </summary>
        public const string MarkName = "-mark";

        /// <summary>
        /// 启动即白板
        /// </summary>
        public const string WhiteboardName = "-whiteboard";

        /// <summary>
        /// 启动即打开系统设置
        /// </summary>
        public const string SettingsName = "-settings";

        /// <summary>
        /// 启动投屏镜像
        /// </summary>
        public const string ScreenMirrorName = "-screenmirror";
    }
}
