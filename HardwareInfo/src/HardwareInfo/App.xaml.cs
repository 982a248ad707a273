/*
 * WPF entry point. OnStartup registers services, merges the language strings, initializes modules
 * and starts devices, then wires the voice recognizer's events to UIProvider windows and starts
 * it. Last, it signals readiness through AppLife. Services must be registered before LoadLanguage
 * and the Service lookups run. OnSessionEnding lets AppLife listeners veto the session end, and
 * OnExit raises the exit event before stopping the recognizer and the devices.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Markup;
using HardwareInfo.Api;

namespace HardwareInfo
{
    /// <summary>
    /// 程序入口：注册服务、加载资源、启动模块和设备，并把语音识别的事件接到界面
    /// </summary>
    public partial class App
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Bootstrapper.RegisterServices();
            LoadLanguage();
            Bootstrapper.InitializeModules();
            Bootstrapper.StartDevices();

            var voiceRecognizer = Service.VoiceRecognizer;
            voiceRecognizer.OnSpeakButtonPressed += (s, args) => Service.UIProvider.ShowRecognizeWindow();
            voiceRecognizer.OnVoiceServerLost += (s, args) => Service.UIProvider.ShowVoiceServerLostWindow();
            voiceRecognizer.Start();

            // Ready handlers run before IsReady becomes true, so they still read false.
            Service.AppLife.RaiseReady(this, EventArgs.Empty);
            Service.AppLife.IsReady = true;
        }

        protected override void OnSessionEnding(SessionEndingCancelEventArgs e)
        {
            var closing = new CancelEventArgs();
            Service.AppLife.RaiseClosing(this, closing);
            // A listener that sets Cancel cancels the session end.
            e.Cancel = closing.Cancel;
            base.OnSessionEnding(e);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            Service.AppLife.RaiseExit(this, e);
            Service.VoiceRecognizer.Stop();
            Bootstrapper.StopDevices();
            base.OnExit(e);
        }

        /// <summary>
        /// 加载当前界面语言的字符串资源，没有该语言时用中文
        /// </summary>
        private void LoadLanguage()
        {
            var folder = Service.Path.LanguageFolder;
            // A UI culture of en-US looks for en-US.xaml, else zh-CN.xaml. If that file is missing
            // too, File.OpenRead throws and startup fails.
            var file = Path.Combine(folder, CultureInfo.CurrentUICulture.Name + ".xaml");
            if (!File.Exists(file))
            {
                file = Path.Combine(folder, "zh-CN.xaml");
            }

            using (var stream = File.OpenRead(file))
            {
                // Merged into the application resources so the windows can look up the language
                // strings by key.
                Resources.MergedDictionaries.Add((ResourceDictionary)XamlReader.Load(stream));
            }
        }
    }
}
