/*
 * Checks start-up registration and the configuration classes. It covers the registered path, log,
 * config and start-argument services, AppPath's removal of earlier temp folders, Unicode INI
 * storage in Config, and the XianShiPen switch read through the registered IConfig.
 * XDG_CONFIG_HOME is pointed at the sandbox folder so that application data lands inside it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Cvte;
using Cvte.Composition;
using HardwareInfo.Api;
using HardwareInfo.Business;
using HardwareInfo.Business.AppConfig;
using HardwareInfo.Business.Implement;
using HardwareInfo.Business.Implement.Voice;
using HardwareInfo.UI;
using Xunit;

namespace HardwareInfo.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartRegistersAWorkingInstanceOfEachService()
        {
            // The logger in place beforehand is restored in finally, since registration may
            // replace Log.Current.
            var log = Cvte.IO.Log.Current;
            using (var sandbox = new Sandbox())
            try
            {
                sandbox.Set("XDG_CONFIG_HOME", sandbox.Folder);
                Bootstrapper.RegisterServices();

                Assert.StartsWith(sandbox.Folder, Service.Path.ApplicationDataFolder);
                Assert.True(Directory.Exists(Service.Path.LogFolder) && Directory.Exists(Service.Path.TempFolder));
                Cvte.IO.Log.Info("registered");
                // Single expects exactly one log file in the folder, holding the line just logged.
                Assert.Contains("registered", File.ReadAllText(Directory.GetFiles(Service.Path.LogFolder).Single()));

                Service.Config.Write("Pen", "Name", "笔");
                Assert.Equal("笔", Service.Config.Read("Pen", "Name"));

                // The program path, the first command-line argument, also counts as a start
                // argument.
                Assert.True(Service.StartArgs.Has(Environment.GetCommandLineArgs()[0]));
                Assert.IsType<Sp05ReceiverMonitor>(Service.Sp05Monitor);
                Assert.IsType<VoiceRecognizer>(Service.VoiceRecognizer);
                Assert.IsType<UIProvider>(Service.UIProvider);
                // Reading the service twice gives the same instance.
                Assert.Same(Service.Sp05Monitor, Service.Sp05Monitor);
                Assert.NotNull(Container.Current.Get<EventAggregator>());
            }
            finally
            {
                Cvte.IO.Log.Current = log;
            }
        }

        [Fact]
        public void AppPathClearsTheTempFoldersOfEarlierRuns()
        {
            using (var sandbox = new Sandbox())
            {
                sandbox.Set("XDG_CONFIG_HOME", sandbox.Folder);
                var appPath = new AppPath("hardwareinfotests");
                var temp = Directory.GetParent(appPath.TempFolder).FullName;
                // AppPath compares lower-cased paths, as on Windows' case-insensitive file system.
                Process.Start("ln", $"-s Temp '{temp.ToLowerInvariant()}'").WaitForExit();
                // Leftovers from an earlier run: a nested folder holding a file, and a loose file.
                Directory.CreateDirectory(Path.Combine(temp, "earlier", "nested"));
                File.WriteAllText(Path.Combine(temp, "earlier", "nested", "file"), "x");
                File.WriteAllText(Path.Combine(temp, "loose"), "x");

                appPath.ClearTempFolder();

                // The constructor's own cleanup may still be running beside this one.
                Sandbox.Until(() => Directory.GetFileSystemEntries(temp).Length == 1);
                // Only the current run's own TempFolder is expected to remain.
                Assert.Equal(new[] { appPath.TempFolder }, Directory.GetFileSystemEntries(temp));
            }
        }

        [Fact]
        public void ConfigKeepsUnicodeIniValues()
        {
            using (var sandbox = new Sandbox())
            {
                // An empty path is rejected with ArgumentNullException.
                Assert.Throws<ArgumentNullException>(() => new Config(string.Empty));
                var file = sandbox.PathOf("AppConfig.ini");
                var config = new Config(file);
                // Reading from a file that does not exist yet gives an empty string.
                Assert.Equal(string.Empty, config.Read("Pen", "Name"));

                config.Write("Pen", "Name", "笔");
                config.Write("Pen", "Long", new string('a', 3000));
                // The file begins with FF FE, the UTF-16 little-endian byte order mark.
                Assert.Equal(new byte[] { 0xFF, 0xFE }, File.ReadAllBytes(file).Take(2));
                // Section and key names match without regard to case.
                Assert.Equal("笔", config.Read("pen", "name"));
                // 3000 characters are written but 2047 come back, so reads are cut to that length.
                Assert.Equal(2047, config.Read("Pen", "Long").Length);
                Assert.Contains("Name=笔", File.ReadAllText(file, Encoding.Unicode));
            }
        }

        [Fact]
        public void XianShiPenIsEnabledOnlyByTheConfiguration()
        {
            using (var sandbox = new Sandbox())
            {
                var config = new Config(sandbox.PathOf("AppConfig.ini"));
                // ConfigManager reads the IConfig registered here, so the switch is off until
                // "True" is written under XianShiPen.
                Container.Current.Register<Api.Interface.IConfig>(config);
                Assert.False(ConfigManager.IsXianShiPenEnabled);
                config.Write("XianShiPen", "IsEnabled", "True");
                Assert.True(ConfigManager.IsXianShiPenEnabled);
            }
        }
    }
}
