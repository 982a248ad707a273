/*
 * Watches for SP05 receivers and keeps at most one of them open. A thread-pool timer runs Watch
 * every second. Watch drops the open device when it reports disconnected and forgets ids that have
 * vanished. For each id seen for the first time, it connects that receiver if none is open,
 * otherwise it asks the UI to offer the new pen. ConnectSp and DisConnectSp swap the open device
 * under _lock, add it to or remove it from GlobalManager, and publish "HidChanged" so
 * RequestServer notifies clients. Input reports are dispatched by their first byte to the Sp05Pen
 * stroke handlers or, while IsPairing is set, to PairSuccess with the result byte.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cvte.IO;
using HardwareInfo.Api;
using HardwareInfo.Api.Interface;
using HardwareInfo.Business.Manager;
using HID;

namespace HardwareInfo.Business
{
    /// <summary>
    /// SP05 接收器的标识与报文码：输入报文首字节为类型，配对应答的第二字节为结果
    /// </summary>
    public static class Sp05ReportCodes
    {
        /// <summary>
        /// VendorId and ProductId drive device enumeration, and PidVid is the tag text stored with
        /// GlobalManager for the same receiver.
        /// </summary>
        public const ushort VendorId = 0x1FF7;
        public const ushort ProductId = 0x0F09;
        public const string PidVid = "VID_1FF7&PID_0F09";

        /// <summary>圆划</summary>
        public const byte RoundStroke = 0x01;

        /// <summary>方划</summary>
        public const byte SquareStroke = 0x02;

        /// <summary>配对请求（输出报文）</summary>
        public const byte PairRequest = 0x50;

        /// <summary>配对应答（输入报文）</summary>
        public const byte PairAnswer = 0x51;
    }

    /// <summary>
    /// 监听 SP05 接收器的插拔：第一个接入的接收器直接连接，之后新接入的提示是否使用新笔
    /// </summary>
    public class Sp05ReceiverMonitor : ISp05Monitor
    {
        /// <summary>
        /// Guards only the _connectedDevice field. Device calls are made outside it on a local
        /// copy.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Ids found on the last scan, so only ids that newly appear trigger a connect or a prompt.
        /// The set is also the monitor object that stops Watch runs from overlapping.
        /// </summary>
        private readonly HashSet<string> _presentDevices = new HashSet<string>();
        private Timer _watchTimer;
        private HidDevice _connectedDevice;

        public bool IsPairing { get; set; }

        public bool IsFirstConnect { get; set; } = true;

        public event EventHandler<byte> PairSuccess;

        public event EventHandler Connected;

        public void Start()
        {
            // Due time 0 runs the first scan at once, then every 1000 ms. Ticks run on the thread
            // pool and can overlap, hence the TryEnter in Watch.
            _watchTimer = new Timer(_ => Watch(), null, 0, 1000);
        }

        public void Stop()
        {
            _watchTimer?.Dispose();
            DisConnectSp();
        }

        public void ConnectSp(ushort vid, ushort pid, string deviceId)
        {
            // The device is looked up again by id. If it is gone, only a warning is logged and the
            // current connection stays.
            var device = HidDevices.Enumerate(vid, pid).FirstOrDefault(d => d.DeviceId == deviceId);
            if (device == null)
            {
                Log.Warn($"SP05 接收器 {deviceId} 不存在，无法连接");
                return;
            }

            // The current device is closed before the new one is stored, so only one is ever open,
            // even when reconnecting the same id.
            DisConnectSp();
            lock (_lock)
            {
                _connectedDevice = device;
            }

            device.ReportReceived += Device_ReportReceived;
            device.Open();
            GlobalManager.AddSmartPenReceiverByTag(device.DeviceId, Sp05ReportCodes.PidVid);
            Log.Info($"连接 SP05 接收器 {device.DeviceId}");
            Cvte.Composition.Container.Current.Get<Cvte.EventAggregator>()?.Publish("HidChanged");
            Connected?.Invoke(this, EventArgs.Empty);
            // Turns false after the first successful connect and is not set back here.
            IsFirstConnect = false;
        }

        public void DisConnectSp()
        {
            HidDevice device;
            lock (_lock)
            {
                // Taking and clearing the field in one locked step means only one of two
                // concurrent callers sees the device and closes it.
                device = _connectedDevice;
                _connectedDevice = null;
            }

            if (device == null)
            {
                return;
            }

            device.ReportReceived -= Device_ReportReceived;
            device.Close();
            GlobalManager.RemoveSmartPenReceiverByTag(device.DeviceId);
            Log.Info($"断开 SP05 接收器 {device.DeviceId}");
            Cvte.Composition.Container.Current.Get<Cvte.EventAggregator>()?.Publish("HidChanged");
        }

        public void SendSp()
        {
            // IsPairing is set before the write and is not cleared here, even when nothing is
            // sent.
            IsPairing = true;
            HidDevice device;
            lock (_lock)
            {
                device = _connectedDevice;
            }

            // A failed write is logged with the same message as having no device.
            if (device == null || !device.Write(new HidReport(new[] { Sp05ReportCodes.PairRequest })))
            {
                Log.Warn("没有连接的 SP05 接收器，无法发送配对请求");
            }
        }

        /// <summary>
        /// 检查接收器的插拔
        /// </summary>
        private void Watch()
        {
            // A tick that finds a scan already running returns at once instead of waiting.
            if (!Monitor.TryEnter(_presentDevices))
            {
                return;
            }

            try
            {
                var devices = HidDevices.Enumerate(Sp05ReportCodes.VendorId, Sp05ReportCodes.ProductId);
                HidDevice connected;
                lock (_lock)
                {
                    connected = _connectedDevice;
                }

                // An unplugged device is released so the loop below may connect another receiver
                // in this same scan.
                if (connected != null && !connected.IsConnected)
                {
                    DisConnectSp();
                    connected = null;
                }

                // Forgetting vanished ids makes a replugged receiver count as new. Scan {A,B}
                // connects A and prompts for B, scan {A} forgets B, and a later scan {A,B} prompts
                // for B again.
                _presentDevices.RemoveWhere(id => devices.All(d => d.DeviceId != id));
                // HashSet.Add returns true only for ids not yet recorded, so this filter both
                // selects new devices and records them.
                foreach (var device in devices.Where(d => _presentDevices.Add(d.DeviceId)))
                {
                    if (connected == null)
                    {
                        ConnectSp(device.VendorId, device.ProductId, device.DeviceId);
                        // After the first connect in a scan, any further new receivers in the same
                        // scan get the new-pen prompt.
                        connected = device;
                    }
                    else
                    {
                        Log.Info($"检测到新的 SP05 接收器 {device.DeviceId}");
                        Service.UIProvider?.ShowNewPen(device.VendorId, device.ProductId, device.DeviceId);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("检查 SP05 接收器失败", e);
            }
            finally
            {
                Monitor.Exit(_presentDevices);
            }
        }

        private void Device_ReportReceived(object sender, HidReport report)
        {
            // Empty reports have no type byte to switch on.
            if (report.Data.Length == 0)
            {
                return;
            }

            switch (report.Data[0])
            {
                case Sp05ReportCodes.RoundStroke:
                    Sp05Pen.RoundUp();
                    break;
                case Sp05ReportCodes.SquareStroke:
                    Sp05Pen.SquareUp();
                    break;
                // A pair answer counts only while pairing and with at least two bytes, so [0x51,
                // 0x01] raises PairSuccess with 1. Otherwise it falls to the default branch and is
                // logged.
                case Sp05ReportCodes.PairAnswer when IsPairing && report.Data.Length > 1:
                    PairSuccess?.Invoke(this, report.Data[1]);
                    break;
                default:
                    Log.Info($"未处理的 SP05 报文：{report.Data[0]}");
                    break;
            }
        }
    }
}
