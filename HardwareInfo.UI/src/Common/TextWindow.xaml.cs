/*
 * Simple window with a line of text and one button that runs an optional action and then closes.
 * Sp20TipWindow is the same window with the default button text, tagged with ISp20TipWindow so
 * WindowUtil can close all SP20 tips together.
 */
using System;
using System.Windows;
using Cvte.Windows.Localization;
using HardwareInfo.Api.Interface;

namespace HardwareInfo.UI.Common
{
    /// <summary>
    /// 一段文字加一个按钮的窗口，点击按钮执行 okAction 后关闭
    /// </summary>
    public partial class TextWindow
    {
        private readonly Action _okAction;

        public TextWindow(string text, string buttonText = null, Action okAction = null)
        {
            InitializeComponent();
            ContentText.Text = text;
            // Only null falls back to the localized "Lang.OK" text; an empty string is kept as is.
            OkButton.Content = buttonText ?? Lang.Get("Lang.OK");
            _okAction = okAction;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // The action runs before Close, so if it throws the window stays open.
            _okAction?.Invoke();
            Close();
        }
    }

    /// <summary>
    /// SP20 的提示窗口
    /// </summary>
    public class Sp20TipWindow : TextWindow, ISp20TipWindow
    {
        public Sp20TipWindow(string text) : base(text)
        {
        }
    }
}
