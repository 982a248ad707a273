/*
 * Builds the application's file and folder paths from the roaming application-data folder, a
 * product name and the startup directory, and clears old temp folders in the background. The
 * constructor fixes every path once. Most folder getters then create the directory on each read if
 * it is missing, so callers can use the returned path straight away. Each run gets its own
 * timestamped temp folder under a shared Temp parent, and ClearTempFolder removes every sibling
 * folder and loose file in that parent but spares the current one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cvte.IO;
using HardwareInfo.Api.Interface;

namespace HardwareInfo.Business.Implement
{
    public class AppPath : IAppPath
    {
        private string _logFolder;
        private string _tempFolder;
        private string _myouCacheFolder;
        private string _productFamilyFolder;
        private string _applicationDataFolder;
        private string _applicationStartupPath;

        public AppPath(string productName)
        {
            // This must be assigned first, because the other data paths are combined from its
            // getter, which also creates the folder.
            ApplicationDataFolder =
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), productName);
            ApplicationStartupPath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
            AppConfig = Path.Combine(ApplicationDataFolder, "AppConfig.ini");
            LogFolder = Path.Combine(ApplicationDataFolder, "Log");
            // The yy.MM.dd,HH-mm-ss,fffffff stamp names the folder after the start time to a
            // ten-millionth of a second, so separate runs get distinct folders that
            // ClearTempFolder can tell apart.
            TempFolder = Path.Combine(ApplicationDataFolder, "Temp", DateTime.Now.ToString("yy.MM.dd,HH-mm-ss,fffffff"));
            LanguageFolder = Path.Combine(ApplicationStartupPath, "Resource", "Language");
            MyouCacheFolder = Path.Combine(ApplicationDataFolder, "Myou");
            LocalConfig = Path.Combine(ApplicationDataFolder, "Config", "app.config");
            CustomConfig = Path.Combine(ApplicationStartupPath, "Config", "custom.config");
            // Cleanup runs on the thread pool so deleting old temp trees does not slow
            // construction; TempFolder is already assigned at this point, and the cleanup reads
            // it.
            Task.Run(() => { ClearTempFolder(); });
        }

        public string CustomConfig { get; }

        public string LocalConfig { get; }

        public string AppConfig { get; }

        public string TempFolder
        {
            get => EnsureDirectoryExist(_tempFolder);
            private set => _tempFolder = value;
        }

        public string LogFolder
        {
            get => EnsureDirectoryExist(_logFolder);
            private set => _logFolder = value;
        }

        public string LanguageFolder { get; }

        public string MyouCacheFolder
        {
            get => EnsureDirectoryExist(_myouCacheFolder);
            private set => _myouCacheFolder = value;
        }

        public string ProductFamilyFolder
        {
            get => EnsureDirectoryExist(_productFamilyFolder);
            private set => _productFamilyFolder = value;
        }

        public string ApplicationDataFolder
        {
            get => EnsureDirectoryExist(_applicationDataFolder);
            private set => _applicationDataFolder = value;
        }

        public string ApplicationStartupPath
        {
            get => EnsureDirectoryExist(_applicationStartupPath);
            private set => _applicationStartupPath = value;
        }

        /// <summary>
        /// 清除TempFolder目录下所有的临时目录
        /// </summary>
        public void ClearTempFolder()
        {
            try
            {
                // Reading TempFolder also creates the current folder, so GetParent below always
                // has a real Temp directory to return.
                var currentTempfolder = Path.GetFullPath(TempFolder).ToLower(CultureInfo.InvariantCulture);
                var parentDirectory = Directory.GetParent(currentTempfolder).FullName;
                // Both sides are full, invariant-lower-cased paths, so a difference in case or a
                // relative form does not make the current run's folder look like a stale one.
                foreach (var subdirectory in Directory.EnumerateDirectories(parentDirectory)
                    .Where(x => Path.GetFullPath(x).ToLower(CultureInfo.InvariantCulture) != currentTempfolder)
                    .ToArray())
                {
                    ClearDirectory(subdirectory);
                }

                // Clearing the read-only attribute first lets File.Delete remove such files; any
                // failure in this method is logged and ends the rest of the cleanup.
                foreach (var file in Directory.GetFiles(parentDirectory))
                {
                    File.SetAttributes(file, FileAttributes.Normal);
                    File.Delete(file);
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        /// <summary>
        /// The path is returned whether or not creation worked; only IOException is swallowed, so
        /// other errors such as access denied reach whoever read the property.
        /// </summary>
        private static string EnsureDirectoryExist(string directory)
        {
            if (Directory.Exists(directory))
            {
                return directory;
            }

            try
            {
                Directory.CreateDirectory(directory);
            }
            catch (IOException)
            {
                // ignored
            }

            return directory;
        }

        /// <summary>
        /// 清除一个目录下的所有文件和子目录（递归）
        /// </summary>
        private static void ClearDirectory(string directory)
        {
            // The tree is walked with an explicit stack instead of recursion, and files are
            // deleted first so the final recursive delete has little left to fail on; a file that
            // cannot be deleted is skipped.
            var stack = new Stack<string>();
            stack.Push(directory);
            while (stack.Any())
            {
                var dir = stack.Pop();
                foreach (var file in TryGetFiles(dir))
                {
                    try
                    {
                        File.SetAttributes(file, FileAttributes.Normal);
                        File.Delete(file);
                    }
                    catch
                    {
                        // ignored
                    }
                }

                foreach (var subdirectory in TryGetSubdirectories(dir))
                {
                    stack.Push(subdirectory);
                }
            }

            try
            {
                Directory.Delete(directory, true);
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Any error yields an empty array, so an unreadable directory is skipped instead of
        /// aborting the walk.
        /// </summary>
        private static IEnumerable<string> TryGetFiles(string directory)
        {
            try
            {
                return Directory.GetFiles(directory);
            }
            catch (Exception)
            {
                return new string[0];
            }
        }

        private static IEnumerable<string> TryGetSubdirectories(string directory)
        {
            try
            {
                return Directory.GetDirectories(directory);
            }
            catch (Exception)
            {
                return new string[0];
            }
        }
    }
}
