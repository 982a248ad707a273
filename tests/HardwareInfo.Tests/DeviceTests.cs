/*
 * End-to-end tests of the hardware service. Each test points STUB_HID_ROOT at a sandbox folder and
 * registers a recording UI provider. Devices come and go by creating and deleting folders under
 * hid, and their traffic is driven by lines written to the input files in those folders. The tests
 * then check what the receiver list, the request server, the notifications and the recorded UI
 * calls show. Components start inside try and stop in finally, so a failed assertion still stops
 * them before the sandbox is disposed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AppUtility;
using Cvte;
using Cvte.Composition;
using HardwareInfo.Api.Interface;
using HardwareInfo.Business;
using HardwareInfo.Business.Implement.Voice;
using HardwareInfo.Business.Manager;
using HardwareInfo.Business.Protocols;
using HardwareInfo.Business.Sp20;
using HardwareInfo.Utils;
using SOLLEVO.WCF.Framework;
using SOLLEVO.WCF.Network;
using Xunit;

namespace HardwareInfo.Tests
{
    public class DeviceTests
    {
        /// <summary>
        /// Folder names under hid. GetList is expected to report them as upper-case PidVid values
        /// without the #1 suffix, for example VID_1FF7&amp;PID_0F09 for Receiver.
        /// </summary>
        private const string Receiver = "vid_1ff7&pid_0f09#1";
        private const string Tray = "vid_1ff7&pid_0f43#1";

        [Fact]
        public async Task GetListAnswersEveryReceiverAndChangesAreNotified()
        {
            using (var sandbox = new Sandbox())
            {
                var ui = Register(sandbox);
                Directory.CreateDirectory(sandbox.PathOf("hid/" + Receiver));
                Directory.CreateDirectory(sandbox.PathOf("hid/" + Tray));
                // The devices list reaches the code under test only through the
                // STUB_WAVEIN_DEVICES variable set on the next line.
                var devices = sandbox.Write("devices", "KMSWand Mic 1\n");
                sandbox.Set("STUB_WAVEIN_DEVICES", devices);
                var monitor = new Sp05ReceiverMonitor();
                var tray = new Sp20Device();
                var recognizer = new VoiceRecognizer();
                var server = new RequestServer();
                var client = new ClientService("tests");
                var notifications = new BlockingCollection<string>();
                client.RegisterNotifier((name, message) => notifications.Add(message));
                try
                {
                    // The request server is started before the client, because client.Start throws
                    // when the named server is not running.
                    server.Start();
                    monitor.Start();
                    tray.Start();
                    recognizer.Start();
                    client.Start(RequestServer.ServerName);
                    // Three receivers are expected although only two hid folders exist. No folder
                    // is made for VID_0610&PID_1000, and the only other input prepared here is the
                    // devices list.
                    Assert.True(Sandbox.Until(() => Receivers().Length == 3));
                    Assert.Equal(new[] { "VID_0610&PID_1000", "VID_1FF7&PID_0F09", "VID_1FF7&PID_0F43" },
                        (await GetList(client)).Select(r => r.PidVid).OrderBy(p => p));

                    // Each TryTake waits up to 300 ms, so the loop ends only after 300 ms pass
                    // with no notification. This leaves the queue empty, and Next below then sees
                    // the notification caused by the deletion rather than a leftover one from
                    // start-up.
                    while (notifications.TryTake(out _, 300))
                    {
                        // the devices found at start were notified too
                    }

                    Directory.Delete(sandbox.PathOf("hid/" + Tray), true);
                    Assert.Equal("HidChanged", Sandbox.Next(notifications).ToObject<NotifyProtocol>().EventName);
                    Assert.DoesNotContain(await GetList(client), r => r.PidVid == "VID_1FF7&PID_0F43");

                    // A method name the server does not know must still get a response, with
                    // return code 404, not a timeout.
                    var unknown = (await client.RequestAsync(Request("NoSuchMethod"))).Content.ToObject<ResponseProtocol>();
                    Assert.Equal(404, unknown.ReturnCode);
                    // No UI call is expected, even though the tray device was unplugged above.
                    Assert.Empty(ui.Calls);
                }
                finally
                {
                    File.WriteAllText(devices, string.Empty);
                    recognizer.Stop();
                    client.Stop(true);
                    server.Stop();
                    tray.Stop();
                    monitor.Stop();
                }
            }
        }

        [Fact]
        public void Sp05MonitorPairsRoutesStrokesAndOffersANewReceiver()
        {
            using (var sandbox = new Sandbox())
            {
                var ui = Register(sandbox);
                // Each recording app is named by its package id. The command lines it is started
                // with are read back through WaitForText below.
                var mark = sandbox.RecordingApp("com.cvte.sollevo.writing.mark", "Mark");
                var whiteboard = sandbox.RecordingApp("com.cvte.sollevo.writing.whiteboard", "WhiteBoard");
                sandbox.Windows(Sandbox.Window(1, sandbox.StartProcess("Editor").Id));
                var receiver = sandbox.PathOf("hid/" + Receiver);
                Directory.CreateDirectory(receiver);
                var monitor = new Sp05ReceiverMonitor();
                // Counts Connected events: one is expected after Start, and a second after
                // ConnectSp.
                var connected = 0;
                var answers = new BlockingCollection<byte>();
                monitor.Connected += (s, e) => connected++;
                monitor.PairSuccess += (s, answer) => answers.Add(answer);
                try
                {
                    monitor.Start();
                    Assert.True(Sandbox.Until(() => Receivers().Contains(Receiver)));
                    Assert.Equal(1, connected);

                    monitor.SendSp();
                    Assert.True(monitor.IsPairing);
                    Assert.Equal("50\n", Sandbox.WaitForText(receiver + "/output"));
                    // Each 51 line carries one byte after it, and in pairing mode the test expects
                    // PairSuccess to raise that byte: 51 20 gives 0x20, and 51 05 gives 0x05.
                    File.AppendAllText(receiver + "/input", "51 20\n51 05\n");
                    Assert.Equal(new byte[] { 0x20, 0x05 }, new[] { Sandbox.Next(answers), Sandbox.Next(answers) });

                    monitor.IsPairing = false;
                    File.AppendAllText(receiver + "/input", "51 30\n01\n02\n");
                    Assert.StartsWith("-pen r -path ", Sandbox.WaitForText(mark));
                    Assert.StartsWith("-smartpen s -path ", Sandbox.WaitForText(whiteboard));
                    Assert.Empty(answers);

                    const string newReceiver = "vid_1ff7&pid_0f09#2";
                    Directory.CreateDirectory(sandbox.PathOf("hid/" + newReceiver));
                    // 8183 and 3849 are 0x1FF7 and 0x0F09 in decimal, as ShowNewPen formats them.
                    // These are the vid and pid in the new folder's name.
                    Assert.Equal("ShowNewPen 8183 3849 " + newReceiver, Sandbox.Next(ui.Calls));

                    // Connecting the offered receiver makes it the only one listed, and
                    // disconnecting empties the list.
                    monitor.ConnectSp(0x1FF7, 0x0F09, newReceiver);
                    Assert.Equal(new[] { newReceiver }, Receivers());
                    monitor.DisConnectSp();
                    Assert.Empty(Receivers());
                    Assert.Equal(2, connected);
                }
                finally
                {
                    monitor.Stop();
                }
            }
        }

        [Fact]
        public void Sp20TrayCodesOpenAndCloseThePickUpMenu()
        {
            using (var sandbox = new Sandbox())
            {
                var ui = Register(sandbox);
                var tray = sandbox.PathOf("hid/" + Tray);
                Directory.CreateDirectory(tray);
                var device = new Sp20Device();
                try
                {
                    device.Start();
                    Assert.True(Sandbox.Until(() => Receivers().Contains(Tray)));
                    // Four codes are written at once. The test expects, in order, the menu shown
                    // at positions 1 and 2 and then closed with WindowCloseWay.Place.
                    File.WriteAllText(tray + "/input", "00\n01\n07\n02\n");
                    Assert.Equal(new[] { "ShowPenPickedUpWindow 1", "ShowPenPickedUpWindow 2", "ClosePenPickedUpWindow Place" },
                        new[] { Sandbox.Next(ui.Calls), Sandbox.Next(ui.Calls), Sandbox.Next(ui.Calls) });
                }
                finally
                {
                    device.Stop();
                }

                // Checked after Stop, outside the try, so it shows that stopping the device
                // removes it from the list.
                Assert.Empty(Receivers());
            }
        }

        /// <summary>
        /// Container.Current is shared across tests. Each test therefore calls this first, before
        /// any device object is created, so that the current test's recording provider is the
        /// registered one.
        /// </summary>
        private static RecordingUIProvider Register(Sandbox sandbox)
        {
            sandbox.Set("STUB_HID_ROOT", sandbox.PathOf("hid"));
            var ui = new RecordingUIProvider();
            Container.Current.Register<IUIProvider>(ui);
            Container.Current.Register(new EventAggregator());
            return ui;
        }

        /// <summary>
        /// Reads the list straight from GlobalManager rather than through the request server and
        /// returns the Id of each receiver, for example vid_1ff7&amp;pid_0f09#1.
        /// </summary>
        private static string[] Receivers() =>
            GlobalManager.GetHidList().Item2.ToObject<List<SmartPenReceiver>>().Select(r => r.Id).ToArray();

        /// <summary>
        /// Every test request waits up to 5000 ms, after which ClientService.RequestAsync throws
        /// TimeoutException.
        /// </summary>
        private static RequestMessage Request(string method) =>
            new RequestMessage(new RequestMessageHeader(RequestServer.ServerName, 5000), new RequestProtocol { MethodName = method }.ToJson());

        /// <summary>
        /// Sends GetList through the request server and fails the test unless the response carries
        /// 200 and OK, then returns the receivers in its content.
        /// </summary>
        private static async Task<List<SmartPenReceiver>> GetList(ClientService client)
        {
            var response = (await client.RequestAsync(Request("GetList"))).Content.ToObject<ResponseProtocol>();
            Assert.Equal(200, response.ReturnCode);
            Assert.Equal("OK", response.Message);
            return response.Content.ToObject<List<SmartPenReceiver>>();
        }

        /// <summary>Stands where the program registers its UI provider, only to observe the calls.</summary>
        private class RecordingUIProvider : IUIProvider
        {
            /// <summary>
            /// A BlockingCollection, so calls can be added from any thread while the test takes
            /// them one at a time.
            /// </summary>
            public BlockingCollection<string> Calls { get; } = new BlockingCollection<string>();

            public void ShowNewPen(ushort vid, ushort pid, string deviceId) => Calls.Add($"ShowNewPen {vid} {pid} {deviceId}");

            public Task ShowPenPickedUpWindow(int position)
            {
                Calls.Add($"ShowPenPickedUpWindow {position}");
                return Task.CompletedTask;
            }

            public void ClosePenPickedUpWindow(WindowCloseWay windowCloseWay) => Calls.Add($"ClosePenPickedUpWindow {windowCloseWay}");

            public void ShowAlertDialog(string title, string content, string buttonContent, Action okAction) => Calls.Add(nameof(ShowAlertDialog));

            public void CloseAlertDialog() => Calls.Add(nameof(CloseAlertDialog));

            public void ShowRecognizeWindow() => Calls.Add(nameof(ShowRecognizeWindow));

            public void ShowVoiceServerLostWindow() => Calls.Add(nameof(ShowVoiceServerLostWindow));

            public void ShowHint(bool isShowRepairGrid) => Calls.Add(nameof(ShowHint));

            public void ShowConnected() => Calls.Add(nameof(ShowConnected));

            public void HideConnected() => Calls.Add(nameof(HideConnected));

            public void HideNewPen() => Calls.Add(nameof(HideNewPen));

            public void ShowTip(string text) => Calls.Add(nameof(ShowTip));

            public void ShowRepair() => Calls.Add(nameof(ShowRepair));

            /// <summary>
            /// Records the same text as ShowPenPickedUpWindow, so a shortcut menu at a position
            /// cannot be told apart from the pick-up menu in Calls.
            /// </summary>
            public Task ShowShortcutMenu(int position) => ShowPenPickedUpWindow(position);

            public void InitLaserPointWindow() => Calls.Add(nameof(InitLaserPointWindow));

            public void ShowLaserPoint() => Calls.Add(nameof(ShowLaserPoint));

            public void HideLaserPoint() => Calls.Add(nameof(HideLaserPoint));

            public void ShowSp20_PairingWindow() => Calls.Add(nameof(ShowSp20_PairingWindow));

            public void ShowSp20_InstructionWindow(bool isShowSuccessTip = false) => Calls.Add(nameof(ShowSp20_InstructionWindow));

            public void ShowSp20_LogoutWindow() => Calls.Add(nameof(ShowSp20_LogoutWindow));

            public void ShowSp20_PowerWindow() => Calls.Add(nameof(ShowSp20_PowerWindow));

            public void ShowSp20_PairTipWindow() => Calls.Add(nameof(ShowSp20_PairTipWindow));
        }
    }
}
