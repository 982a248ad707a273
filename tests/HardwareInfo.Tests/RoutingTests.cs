/*
 * Checks which sibling app receives each pen gesture or app request. Each test registers apps
 * whose script appends its arguments to a file, triggers a business call, then waits for that file
 * and checks the prefix of its text. The chosen app depends on which processes run and on the
 * window table the sandbox writes. Steps inside a test therefore run in order, and each step
 * changes that state before the next call.
 */
using System;
using System.IO;
using HardwareInfo.Business;
using HardwareInfo.Business.Common;
using Xunit;

namespace HardwareInfo.Tests
{
    public class RoutingTests
    {
        /// <summary>
        /// App keys under the AppManager registry key; RecordingApp maps each one to a process name
        /// and a recording script.
        /// </summary>
        private const string ScreenMirrorKey = "com.cvte.sollevo.screenmirror";
        private const string WhiteboardKey = "com.cvte.sollevo.writing.whiteboard";
        private const string MarkKey = "com.cvte.sollevo.writing.mark";

        /// <summary>
        /// The round gesture goes to ScreenMirror while its process runs. After that it goes to the
        /// whiteboard while a window tagged with userData 1000001 is listed, and otherwise to mark
        /// with "-pen" in place of "-smartpen".
        /// </summary>
        [Fact]
        public void RoundUpGoesToScreenMirrorWhileItRunsElseToTheTopWhiteboardOrMark()
        {
            using (var sandbox = new Sandbox())
            {
                var screenMirror = sandbox.RecordingApp(ScreenMirrorKey, "ScreenMirror");
                var whiteboard = sandbox.RecordingApp(WhiteboardKey, "WhiteBoard");
                var mark = sandbox.RecordingApp(MarkKey, "Mark");
                var screenMirrorProcess = sandbox.StartProcess("ScreenMirror");
                Sp05Pen.RoundUp();
                Assert.StartsWith("-smartpen r -path ", Sandbox.WaitForText(screenMirror));

                // Waiting for the exit keeps the next RoundUp from still finding the ScreenMirror
                // process by name.
                screenMirrorProcess.Kill();
                screenMirrorProcess.WaitForExit();
                var whiteboardProcess = sandbox.StartProcess("WhiteBoard").Id;
                // userData 1000001 is the value that WindowUtil.FindWindow looks up in UtilsTests,
                // so this row counts as the whiteboard's window.
                sandbox.Windows(Sandbox.Window(1, whiteboardProcess, userData: 1000001));
                Sp05Pen.RoundUp();
                Assert.StartsWith("-smartpen r -path ", Sandbox.WaitForText(whiteboard));

                // Windows rewrites the whole table, so the whiteboard row is gone and only the
                // Editor window is listed, even though the whiteboard process still runs.
                sandbox.Windows(Sandbox.Window(2, sandbox.StartProcess("Editor").Id));
                Sp05Pen.RoundUp();
                Assert.StartsWith("-pen r -path ", Sandbox.WaitForText(mark));
            }
        }

        /// <summary>
        /// With the whiteboard window listed, the square gesture sends "-smartpen s" and leaves the
        /// process alive. Once the same pid's window loses its userData tag, the gesture ends the
        /// process, and the test expects this within 5 s.
        /// </summary>
        [Fact]
        public void SquareUpKillsAStaleWhiteboardOnlyWhenNoWhiteboardWindowIsShown()
        {
            using (var sandbox = new Sandbox())
            {
                var whiteboard = sandbox.RecordingApp(WhiteboardKey, "WhiteBoard");
                var shown = sandbox.StartProcess("WhiteBoard");
                sandbox.Windows(Sandbox.Window(1, shown.Id, userData: 1000001));
                Sp05Pen.SquareUp();
                Assert.StartsWith("-smartpen s -path ", Sandbox.WaitForText(whiteboard));
                Assert.False(shown.HasExited);

                sandbox.Windows(Sandbox.Window(1, shown.Id));
                Sp05Pen.SquareUp();
                Assert.True(shown.WaitForExit(5000));
            }
        }

        [Fact]
        public void WritingboardAndScreenshotAppsStartWithTheirArguments()
        {
            using (var sandbox = new Sandbox())
            {
                // This call runs before the crop app is registered, so the single line expected in
                // the crop record must come from the later call.
                LightAppProcessor.OpenScreenShotApp();
                var writingBoard = sandbox.RecordingApp("com.cvte.sollevo.writing", "WritingBoard");
                var crop = sandbox.RecordingApp("com.cvte.sollevo.appwidget.crop", "Crop");
                WritingboardProcessor.SendMsgToWritingBoard();
                LightAppProcessor.OpenScreenShotApp();
                Assert.StartsWith("-checkstate -path ", Sandbox.WaitForText(writingBoard));
                Assert.Equal("open lightapp-capture-screen\n", Sandbox.WaitForText(crop));
            }
        }

        /// <summary>
        /// The expected text shows how the arguments combine: with true, the last argument follows
        /// the command and "--pairkey k1" is added; with false, only the command and "-path" are
        /// sent.
        /// </summary>
        [Fact]
        public void AppsGetTheirMessagesAndAPairKeyWhenAnAnswerIsAwaited()
        {
            using (var sandbox = new Sandbox())
            {
                var mark = sandbox.RecordingApp(MarkKey, "Mark");
                var screenMirror = sandbox.RecordingApp(ScreenMirrorKey, "ScreenMirror");
                ProcessHelper.PStartWithParams(MarkKey, "export", "k1", true, "save");
                Assert.StartsWith("export save --pairkey k1 -path ", Sandbox.WaitForText(mark));
                // The record is deleted between calls so that WaitForText waits for the next
                // call's line and does not return the earlier one.
                File.Delete(mark);
                ProcessHelper.PStartWithParams(MarkKey, "exitmark", string.Empty, false);
                Assert.StartsWith("exitmark -path ", Sandbox.WaitForText(mark));
                File.Delete(mark);
                MarkProcessor.SendPenMsgToMark("ms");
                Assert.StartsWith("-pen ms -path ", Sandbox.WaitForText(mark));
                ScreenMirrorProcessor.SendStateMessageToScreenMirror();
                Assert.StartsWith("-checkstate -path ", Sandbox.WaitForText(screenMirror));
            }
        }

        /// <summary>
        /// Passes by not throwing: a null name, an unknown process name, a missing exe path and an
        /// unregistered app key are each expected to be handled inside the call.
        /// </summary>
        [Fact]
        public void MissingOrBrokenAppsAreLoggedNotThrown()
        {
            using (var sandbox = new Sandbox())
            {
                CommonSetup.TryToOpenProcess(null, "-x");
                CommonSetup.TryToOpenProcess("NoSuchApp", "-x");
                CommonSetup.TryToOpenProcessByExePath(sandbox.PathOf("missing"), "-x");
                ProcessHelper.PStartWithParams("com.cvte.sollevo.none", "startmark", string.Empty, false);
            }
        }

        [Fact]
        public void PageKeysArePressedAndReleased()
        {
            using (var sandbox = new Sandbox())
            {
                ShortCuts.PressPageDown();
                ShortCuts.PressPageUp();
                // Each key is logged twice, pressed with flag 0 and then released with flag 2, and
                // PageDown's code comes before PageUp's.
                Assert.Equal(new[] { "keybd_event 34 0 0", "keybd_event 34 0 2", "keybd_event 33 0 0", "keybd_event 33 0 2" },
                    sandbox.User32Log().TrimEnd().Split('\n'));
            }
        }
    }
}
