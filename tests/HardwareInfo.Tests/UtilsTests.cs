/*
 * Exercises the utility helpers: registry access, ignore lists built from registry value names,
 * start-argument parsing, picking the top usable window from the sandbox's window table, window
 * operations whose user32 calls land in the sandbox log, INI storage, JSON and MD5. WindowUtil and
 * the PickUpTopWin utility, aliased as PickUpTopWindow, are run against the same table. Their
 * results differ in small ways, and these tests pin them down.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Common.Config;
using HardwareInfo.Api.Interface;
using HardwareInfo.Utils;
using Microsoft.Win32;
using Xunit;
using PickUpTopWindow = HardwareInfo.Utils.PickUpTopWin.WindowUtil;
using ForegroundWindow = HardwareInfo.Utils.PickUpTopWin.ForegroundWindow;

namespace HardwareInfo.Tests
{
    public class UtilsTests
    {
        /// <summary>
        /// Values the sandbox sets under this key are removed on Dispose; the "Name" value written
        /// through RegistryHelper is deleted by the test itself.
        /// </summary>
        private const string TestKey = @"SOFTWARE\SOLLEVO\HardwareInfoTests";

        [Fact]
        public void RegistryHelperWritesReadsListsAndDeletes()
        {
            using (var sandbox = new Sandbox())
            {
                // Creates TestKey with a child "sub", so GetHklmSubKeyNames has exactly one name
                // to list.
                sandbox.SetRegistry(TestKey + @"\sub", "unused", "x");
                Assert.True(RegistryHelper.Write("Name", "Value", TestKey));
                Assert.Equal("Value", RegistryHelper.HklmRead("Name", TestKey));
                Assert.True(RegistryHelper.CheckKeyIsExist("Name", TestKey));
                Assert.Contains("Name", RegistryHelper.GetAllRegistryList(TestKey));
                Assert.Equal(new[] { "sub" }, RegistryHelper.GetHklmSubKeyNames(TestKey));
                Assert.True(RegistryHelper.DeleteKey("Name", TestKey));
                Assert.False(RegistryHelper.CheckKeyIsExist("Name", TestKey));

                const string userKey = @"SOFTWARE\HardwareInfoTests";
                // HKCU entries are not tracked by the sandbox, so this test creates and deletes
                // its own key.
                using (var key = Registry.CurrentUser.CreateSubKey(userKey)) key.SetValue("User", "Me");
                Assert.Equal("Me", RegistryHelper.HkcuRead("User", userKey));
                Assert.Equal(new string[0], RegistryHelper.GetHkcuSubKeyNames(userKey));
                Registry.CurrentUser.DeleteSubKeyTree(userKey);
            }
        }

        [Fact]
        public void RegistryHelperAnswersMissingEntries()
        {
            // Runs outside any sandbox against a key that does not exist. A read then gives an
            // empty string, the lists give null and the existence check gives false.
            Assert.Equal(string.Empty, RegistryHelper.HklmRead("Name", TestKey + @"\Missing"));
            Assert.Null(RegistryHelper.GetAllRegistryList(TestKey + @"\Missing"));
            Assert.Null(RegistryHelper.GetHklmSubKeyNames(TestKey + @"\Missing"));
            Assert.False(RegistryHelper.CheckKeyIsExist("Name", TestKey + @"\Missing"));
            using (var sandbox = new Sandbox())
            {
                sandbox.SetRegistry(TestKey, "Other", "x");
                // When the key exists but the value does not, the read gives null, unlike the
                // empty string for a missing key.
                Assert.Null(RegistryHelper.HklmRead("Name", TestKey));
                Assert.False(RegistryHelper.DeleteKey("Name", TestKey));
            }
        }

        [Fact]
        public void IgnoreListsAddRegistryNamesOnce()
        {
            using (var sandbox = new Sandbox())
            {
                sandbox.SetRegistry(TestKey, "B", "");
                sandbox.SetRegistry(TestKey, "C", "");
                // Both types have a private static IgnoredWindows, called here through reflection.
                // It appends the key's value names to the given names without repeating "B", and
                // leaves the list unchanged when the key is missing.
                foreach (var type in new[] { typeof(WindowUtil), typeof(PickUpTopWindow) })
                {
                    var ignoredWindows = type.GetMethod("IgnoredWindows", BindingFlags.NonPublic | BindingFlags.Static);
                    Assert.Equal(new[] { "A", "B", "C" }, ignoredWindows.Invoke(null, new object[] { TestKey, new[] { "A", "B" } }));
                    Assert.Equal(new[] { "A" }, ignoredWindows.Invoke(null, new object[] { TestKey + @"\Missing", new[] { "A" } }));
                }
            }
        }

        [Fact]
        public void StartArgsParserReadsTheCommandLineAndGivenArguments()
        {
            var commandLine = Environment.GetCommandLineArgs();
            var parser = new StartArgsParser(new[] { "-mark", "ms_open" });
            // Has and Get look at the real command line; HasInner and GetInner look only at the
            // array passed to the constructor.
            Assert.True(parser.Has(commandLine[0]));
            Assert.False(parser.Has("-mark"));
            Assert.Equal(commandLine.Length > 1 ? commandLine[1] : string.Empty, (string)parser.Get(commandLine[0]).Take());

            Assert.True(parser.HasInner("-mark"));
            // Matching of argument names is case-sensitive.
            Assert.False(parser.HasInner("-MARK"));
            Assert.Equal("ms_open", (string)parser.GetInner("-mark").Take());
            // "ms_open" is last, so nothing follows it and Take gives null.
            Assert.Null(parser.GetInner("ms_open").Take());
            // Take(5) yields one item, because only one value follows "-mark".
            Assert.Single(parser.GetInner("-mark").Take(5));
            // Casting a missing argument to string gives an empty string.
            Assert.Equal(string.Empty, (string)parser.GetInner("-missing"));
        }

        [Fact]
        public void TopWindowSkipsEveryKindOfUnusableWindow()
        {
            using (var sandbox = new Sandbox())
            {
                var editor = sandbox.StartProcess("Editor").Id;
                var ignored = sandbox.StartProcess("TeamViewer").Id;
                // Rows are listed top first. Rows 100 to 110 each differ from a usable window in
                // one field: a style bit, zero style, zero width, a fully negative rect, an
                // exStyle bit, a class name, cloaking, a class-style bit, a title, the second
                // started process, or this test's own pid.
                sandbox.Windows(
                    Sandbox.Window(100, editor, style: Sandbox.Visible | 0x20000000),
                    Sandbox.Window(101, editor, style: 0),
                    Sandbox.Window(102, editor, rect: "10,10,10,300"),
                    Sandbox.Window(103, editor, rect: "-800,-600,-10,-10"),
                    Sandbox.Window(104, editor, exStyle: 0x20),
                    Sandbox.Window(105, editor, windowClass: "Shell_TrayWnd"),
                    Sandbox.Window(106, editor, windowClass: "ApplicationFrameWindow", cloaked: 1),
                    Sandbox.Window(107, editor, classStyle: 0x10000),
                    Sandbox.Window(108, editor, "KeyboardGuard"),
                    Sandbox.Window(109, ignored),
                    Sandbox.Window(110, Process.GetCurrentProcess().Id),
                    Sandbox.Window(111, editor, "SOLLEVO.WritingBoard"),
                    Sandbox.Window(112, editor, windowClass: "ApplicationFrameWindow", rect: "-800,0,10,600"));

                // WindowUtil also passes over 111, whose title differs, and returns 112;
                // PickUpTopWindow returns 111.
                Assert.Equal((IntPtr)112, WindowUtil.GetTopWindow());
                Assert.Equal((IntPtr)111, PickUpTopWindow.GetTopWindow());
                // The search starts below the given handle: starting from 100 it finds 111, and
                // starting from 111 it finds 112.
                Assert.Equal((IntPtr)111, PickUpTopWindow.GetLowerTopWindowByPtr((IntPtr)100));
                Assert.Equal((IntPtr)112, PickUpTopWindow.GetLowerTopWindowByPtr((IntPtr)111));
                // The current process name comes from the owner of the picked window, the Editor
                // copy.
                Assert.Equal("Editor", ForegroundWindow.CurrentProcessName);
            }
        }

        [Fact]
        public void ForegroundWindowCountsARightEdgeAtZeroAsOffScreen()
        {
            using (var sandbox = new Sandbox())
            {
                // The right edge is exactly 0: WindowUtil still counts the window as usable, while
                // ForegroundWindow does not.
                sandbox.Windows(Sandbox.Window(200, 1, rect: "-800,0,0,600"));
                Assert.True(WindowUtil.IsAvailableSize((IntPtr)200));
                Assert.False(ForegroundWindow.IsAvailableSize((IntPtr)200));
            }
        }

        [Fact]
        public void WindowOperationsReachTheDesktop()
        {
            using (var sandbox = new Sandbox())
            {
                var stale = sandbox.StartProcess("Stale");
                sandbox.Windows(Sandbox.Window(300, 1), Sandbox.Window(301, 1, userData: 1000001));

                Assert.Equal((IntPtr)301, WindowUtil.FindWindow(1000001));
                Assert.Equal((IntPtr)301, PickUpTopWindow.FindWindow(1000001));
                // A userData value that no row carries gives IntPtr.Zero.
                Assert.Equal(IntPtr.Zero, WindowUtil.FindWindow(7));
                // Each close posts the same message. The last number is 1 for WindowUtil with true
                // and 0 for the PickUpTopWindow call, and closing IntPtr.Zero logs nothing, so the
                // log opens with exactly these four lines.
                WindowUtil.CloseWindow((IntPtr)300, true);
                PickUpTopWindow.CloseWindow((IntPtr)301);
                WindowUtil.CloseWindow(IntPtr.Zero);
                WindowUtil.BringWindowToTop((IntPtr)300);
                PickUpTopWindow.BringWindowToTop((IntPtr)301);
                WindowUtil.BroadcastMessage("HardwareInfoTest");
                WindowUtil.BroadcastMessage("HardwareInfoTest");

                var log = sandbox.User32Log().TrimEnd().Split('\n');
                Assert.Equal(new[]
                {
                    "PostMessage 300 274 61536 1",
                    "PostMessage 301 274 61536 0",
                    "SetWindowPos 300 0 0 0 0 0 43",
                    "SetWindowPos 301 0 0 0 0 0 43"
                }, log.Take(4));
                // Both broadcasts log the same line, so the message number for a given name is the
                // same on each call.
                Assert.StartsWith("PostMessage 65535 49", log[4]);
                Assert.Equal(log[4], log[5]);

                // Passing the name with ".exe" still ends the process started as "Stale".
                PickUpTopWindow.KillProcessByName("Stale.exe");
                Assert.True(stale.WaitForExit(5000));
            }
        }

        [Fact]
        public void PrivateProfileAndConfigBaseKeepIniSettings()
        {
            using (var sandbox = new Sandbox())
            {
                var file = sandbox.PathOf("settings.ini");
                PrivateProfile.Write("Main", "Name", "Pen", file);
                // Section and key match without regard to case, and a missing key reads as an
                // empty string.
                Assert.Equal("Pen", PrivateProfile.Read("main", "name", file));
                Assert.Equal(string.Empty, PrivateProfile.Read("Main", "Missing", file));

                // IniConfig writes to the "Main" section unless another section is given.
                var config = new IniConfig(file);
                config.SetSettingValue("Count", 3);
                config.SetSettingValue("Enabled", true);
                config.SetSettingValue("Text", "abc", "Other");
                Assert.Equal(3, config.GetSettingValue("Count", 0));
                Assert.True(config.GetSettingValue("Enabled", false));
                Assert.Equal("abc", config.GetSettingValue("Text", "x", "Other"));
                // "abc" cannot be read as an int, so the default 9 is returned.
                Assert.Equal(9, config.GetSettingValue("Text", 9, "Other"));
                Assert.Equal("x", config.GetSettingValue("Missing", "x"));
                Assert.Contains("[Main]", File.ReadAllText(file));
            }
        }

        [Fact]
        public void SerializerAndMd5()
        {
            // null gives an empty string, and a string comes back unchanged rather than quoted.
            Assert.Equal(string.Empty, Serializer.ToJson(null));
            Assert.Equal("text", "text".ToJson());
            var json = new SmartPenReceiverLike { Id = "a", Count = 2 }.ToJson();
            // Properties are written in declaration order, with the number unquoted.
            Assert.Equal("{\"Id\":\"a\",\"Count\":2}", json);
            Assert.Equal(2, json.ToObject<SmartPenReceiverLike>().Count);
            // The uppercase hex MD5 digest of "abc".
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", StaticExtensions.CreateMD5("abc"));
            Assert.NotEqual(StaticExtensions.CreateMD5("你好"), StaticExtensions.CreateMD5("再见"));
        }

        private class SmartPenReceiverLike
        {
            public string Id { get; set; }

            public int Count { get; set; }
        }

        /// <summary>
        /// Fixes the default section to "Main" for the INI checks.
        /// </summary>
        private class IniConfig : ConfigBase
        {
            public IniConfig(string file) : base(file, "Main")
            {
            }
        }
    }
}
