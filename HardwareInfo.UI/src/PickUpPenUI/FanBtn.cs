using System;
using System.Windows.Media;

namespace HardwareInfo.UI.PickUpPenUI
{
    /// <summary>
    /// One sector of the fan menu. IconX and IconY share PathData's coordinates, with the centre at
    /// (BigCircularRadius, BigCircularRadius). Mirrored copies share ClickAction.
    /// </summary>
    public class FanBtn
    {
        /// <summary>
        /// 扇形应用的AppKey
        /// </summary>
        public string AppKey { get; set; }
        /// <summary>
        /// 扇型按钮的点击事件
        /// </summary>
        public Action<int> ClickAction { get; set; }
        /// <summary>
        /// 扇形的按钮背景Geometry的pathData
        /// </summary>
        public string PathData { get; set; }
        /// <summary>
        /// 扇形按钮上描述文字
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// 扇形按钮上的图片
        /// </summary>
        public DrawingImage IconImg { get; set; }
        /// <summary>
        /// 扇形按钮上的实际X位置
        /// </summary>
        public double IconX { get; set; }
        /// <summary>
        /// 扇形按钮上的实际Y位置
        /// </summary>
        public double IconY { get; set; }
    }
}
