/*
 * Gives each test a private temp folder and tracks every environment variable, started process,
 * registry value and created registry key it sets. Dispose undoes these in order: it kills
 * processes, deletes values, deletes created keys newest first, clears variables and removes the
 * folder. Window rows and the user32 log reach the code under test through files named in STUB_
 * environment variables. Until, WaitForText and Next let tests poll for effects made by child
 * processes. The assembly attribute turns off parallel runs, because sandboxes change process-wide
 * environment variables and the shared registry.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HardwareInfo.Tests
{
    /// <summary>
    /// A test's temporary world: a folder, stand-in settings, processes, registry entries and
    /// sibling apps, all undone on Dispose.
    /// </summary>
    internal sealed class Sandbox : IDisposable
    {
        /// <summary>
        /// Default style for Window rows; tests OR extra bits onto it or pass 0 to clear it.
        /// </summary>
        public const int Visible = 0x10000000;
        private const string AppManager = @"SOFTWARE\SOLLEVO\AppManager";
        /// <summary>
        /// Every write and cleanup goes through this 32-bit view of HKLM, so each value is deleted
        /// in the same view it was written to.
        /// </summary>
        private static readonly RegistryKey Hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
        private readonly List<Process> _processes = new List<Process>();
        private readonly List<string> _settings = new List<string>();
        private readonly List<string> _createdKeys = new List<string>();
        /// <summary>
        /// Pairs of key path and value name, deleted one by one on Dispose.
        /// </summary>
        private readonly List<Tuple<string, string>> _values = new List<Tuple<string, string>>();

        public Sandbox()
        {
            // The "N" GUID format makes a separate folder for every sandbox.
            Folder = Path.Combine(Path.GetTempPath(), "hardwareinfo-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            // Points the user32 log at this folder, so User32Log sees only calls made during this
            // test.
            Set("STUB_USER32_LOG", PathOf("user32.log"));
        }

        public string Folder { get; }

        public string PathOf(string name) => Path.Combine(Folder, name);

        public string Write(string name, string text)
        {
            File.WriteAllText(PathOf(name), text);
            return PathOf(name);
        }

        /// <summary>
        /// Dispose sets each recorded variable back to null; it does not restore a value that was
        /// set before the sandbox.
        /// </summary>
        public void Set(string setting, string value)
        {
            _settings.Add(setting);
            Environment.SetEnvironmentVariable(setting, value);
        }

        /// <summary>A running process of that name: a copy of sleep.</summary>
        public Process StartProcess(string name)
        {
            var binary = PathOf(name);
            // A copy of sleep under the given name makes the process list show that name.
            // File.Copy throws if the same name is started twice in one sandbox.
            File.Copy("/bin/sleep", binary);
            var process = Process.Start(new ProcessStartInfo(binary, "600") { UseShellExecute = false });
            _processes.Add(process);
            // Polls until the process list shows the new pid, so lookups by name made right after
            // the call find it.
            Until(() => Process.GetProcessesByName(name).Any(p => p.Id == process.Id));
            return process;
        }

        /// <summary>Writes the user32 stand-in's window table, top of the z-order first.</summary>
        public void Windows(params string[] rows)
        {
            // The file is overwritten on each call, so the table holds only the rows of the latest
            // call.
            Set("STUB_USER32_WINDOWS", Write("windows.tsv", string.Join("\n", rows) + "\n"));
        }

        /// <summary>
        /// Columns go out as handle, pid, class, title, style, exStyle, classStyle, rect, cloaked,
        /// userData. Class comes before title here, although title is the third parameter.
        /// </summary>
        public static string Window(long handle, int pid, string title = "", string windowClass = "AppWindow", int style = Visible,
            int exStyle = 0, int classStyle = 0, string rect = "0,0,800,600", int cloaked = 0, int userData = 0) =>
            string.Join("\t", handle, pid, windowClass, title, style, exStyle, classStyle, rect, cloaked, userData);

        public string User32Log() => File.Exists(PathOf("user32.log")) ? File.ReadAllText(PathOf("user32.log")) : string.Empty;

        public void SetRegistry(string keyPath, string name, string value)
        {
            // Finds the shortest prefix of the path that does not exist yet. For example, with
            // only A existing, A\B\C records A\B, so deleting that one tree removes everything
            // this call created.
            var parts = keyPath.Split('\\');
            var created = Enumerable.Range(1, parts.Length).Select(i => string.Join("\\", parts.Take(i)))
                .FirstOrDefault(prefix => Hklm.OpenSubKey(prefix) == null);
            // When the whole path already exists, no key is recorded; only the value is deleted
            // later.
            if (created != null) _createdKeys.Add(created);
            using (var key = Hklm.CreateSubKey(keyPath)) key.SetValue(name, value);
            _values.Add(Tuple.Create(keyPath, name));
        }

        /// <summary>
        /// Registers a sibling app under its AppManager key whose program records its arguments;
        /// returns the file they are recorded in.
        /// </summary>
        public string RecordingApp(string appKey, string processName)
        {
            var record = PathOf(processName + ".args");
            // The script appends all of its arguments as one line to the record, so repeated
            // launches add lines.
            var script = Write(processName + ".sh", $"#!/bin/sh\necho \"$@\" >> '{record}'\n");
            Process.Start("chmod", $"+x '{script}'").WaitForExit();
            // Two entries link an app to its script: the app key maps to the process name, and
            // that name's ActualExePath points at the script.
            SetRegistry(AppManager, appKey, processName);
            SetRegistry(@"SOFTWARE\SOLLEVO\" + processName, "ActualExePath", script);
            return record;
        }

        /// <summary>The text of a file once it has some, or empty after the timeout.</summary>
        public static string WaitForText(string file, int milliseconds = 5000)
        {
            // Waits for a non-empty file; after the timeout it returns whatever text exists,
            // possibly empty.
            Until(() => File.Exists(file) && new FileInfo(file).Length > 0, milliseconds);
            return File.Exists(file) ? File.ReadAllText(file) : string.Empty;
        }

        /// <summary>The next item, failing the test when none comes in time.</summary>
        public static T Next<T>(BlockingCollection<T> items, int milliseconds = 5000)
        {
            Assert.True(items.TryTake(out var item, milliseconds), "nothing came in time");
            return item;
        }

        /// <summary>
        /// Checks every 20 ms and returns false on timeout instead of throwing, so callers assert
        /// on the result when it matters.
        /// </summary>
        public static bool Until(Func<bool> condition, int milliseconds = 5000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > milliseconds) return false;
                Thread.Sleep(20);
            }

            return true;
        }

        public void Dispose()
        {
            foreach (var process in _processes.Where(p => !p.HasExited))
            {
                process.Kill();
                process.WaitForExit();
            }

            foreach (var value in _values)
            {
                // key? covers a key that is already gone, and passing false to DeleteValue ignores
                // a value that is already gone.
                using (var key = Hklm.OpenSubKey(value.Item1, true)) key?.DeleteValue(value.Item2, false);
            }

            // Keys are deleted newest first; passing false skips trees that an earlier deletion
            // already removed.
            foreach (var key in Enumerable.Reverse(_createdKeys)) Hklm.DeleteSubKeyTree(key, false);
            foreach (var setting in _settings) Environment.SetEnvironmentVariable(setting, null);
            // Runs last, after the processes built from copies in this folder have been killed.
            Directory.Delete(Folder, true);
        }
    }
}
