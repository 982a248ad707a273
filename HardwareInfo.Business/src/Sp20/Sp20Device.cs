/*
 * Watches for one HID pen slot with the vendor and product ids below by polling once a second.
 * Each tick releases a device that has disconnected, then opens the first match found, registers
 * it with GlobalManager by its id, and publishes "HidChanged". Detach undoes that and also
 * publishes "HidChanged". Reports from the open device are raised again through the public
 * ReportReceived event. The class's own handler reads the first byte of each report and shows or
 * closes the pen pick-up window. Watch and Detach share _device under _lock, and Stop disposes the
 * timer before detaching.
 */
using System;
using System.Runtime.InteropServices;
using HID;
using HardwareInfo.Api;
using System.Management;

namespace HardwareInfo.Business.Sp20
{
    public delegate void HidReportReceived(object sender, HidReport e);

    /// <summary>
    /// Bit values match the Win32 DIGCF_ flags for SetupDiGetClassDevs and combine with bitwise OR.
    /// </summary>
    [Flags]
    public enum Digcf
    {
        DigcfDefault = 0x1,
        DigcfPresent = 0x2,
        DigcfAllclasses = 0x4,
        DigcfProfile = 0x8,
        DigcfDeviceinterface = 0x10
    }

    /// <summary>
    /// Values match the CreateFile dwCreationDisposition codes.
    /// </summary>
    internal static class Creationdisposition
    {
        public const UInt32 CreateNew = 1;
        public const UInt32 CreateAlways = 2;
        public const UInt32 OpenExisting = 3;
        public const UInt32 OpenAlways = 4;
        public const UInt32 TruncateExisting = 5;
    }

    internal static class Desiredaccess
    {
        public const UInt32 GenericRead = 0x80000000;
        public const UInt32 GenericWrite = 0x40000000;
        public const UInt32 GenericExecute = 0x20000000;
        public const UInt32 GenericAll = 0x10000000;
    }

    internal static class ShareMode
    {
        public const UInt32 FileShareRead = 0x00000001;
        public const UInt32 FileShareWrite = 0x00000002;
        public const UInt32 FileShareDelete = 0x00000004;
    }

    /// <summary>
    /// Values match the CreateFile FILE_FLAG_ bits, meant to be OR-ed together.
    /// </summary>
    internal static class Flagsandattributes
    {
        public const UInt32 FileFlagWriteThrough = 0x80000000;
        public const UInt32 FileFlagOverlapped = 0x40000000;
        public const UInt32 FileFlagNoBuffering = 0x20000000;
        public const UInt32 FileFlagRandomAccess = 0x10000000;
        public const UInt32 FileFlagSequentialScan = 0x08000000;
        public const UInt32 FileFlagDeleteOnClose = 0x04000000;
        public const UInt32 FileFlagBackupSemantics = 0x02000000;
        public const UInt32 FileFlagPosixSemantics = 0x01000000;
        public const UInt32 FileFlagOpenReparsePoint = 0x00200000;
        public const UInt32 FileFlagOpenNoRecall = 0x00100000;
        public const UInt32 FileFlagFirstPipeInstance = 0x00080000;
    }

    /// <summary>
    /// Mirrors HIDD_ATTRIBUTES, whose Size must be set to the struct size before HidD_GetAttributes
    /// fills it.
    /// </summary>
    public struct HiddAttributes
    {
        public Int32 Size;
        public UInt16 VendorId;
        public UInt16 ProductId;
        public UInt16 VersionNumber;
    }

    public struct SpDeviceInterfaceData
    {
        public Int32 CbSize;
        public Guid InterfaceClassGuid;
        public Int32 Flags;
        public Int32 Reserved;
    }

    /// <summary>
    /// Only the fixed start of SP_DEVICE_INTERFACE_DETAIL_DATA: devicePath holds the first UTF-16
    /// character of the variable-length path stored right after cbSize.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    internal struct SpDeviceInterfaceDetailData
    {
        internal Int32 cbSize;
        internal Int16 devicePath;
    }
}

namespace HardwareInfo.Business.Sp20
{
    using System.Linq;
    using System.Threading;
    using AppUtility;
    using Cvte.IO;
    using HardwareInfo.Business.Consts;
    using HardwareInfo.Business.Manager;

    /// <summary>
    /// SP20 笔槽：拿起、放回笔的报文首字节为 PickPenType 码
    /// </summary>
    public class Sp20Device
    {
        public const ushort VendorId = 0x1FF7;
        public const ushort ProductId = 0x0F43;
        /// <summary>
        /// Same ids as VendorId and ProductId in text form, passed as the tag when the device is
        /// registered.
        /// </summary>
        public const string PidVid = "VID_1FF7&PID_0F43";
        /// <summary>
        /// Guards _device, because timer ticks run on pool threads and may overlap with each other
        /// or with Stop.
        /// </summary>
        private readonly object _lock = new object();
        private Timer _watchTimer;
        private HidDevice _device;

        public Sp20Device()
        {
            // Subscribed first, so this decoding handler runs before any handler added later by
            // callers.
            ReportReceived += OnReportReceived;
        }

        public event HidReportReceived ReportReceived;

        public void Start()
        {
            // Due time 0 makes the first check run at once; later checks follow every 1000 ms.
            _watchTimer = new Timer(_ => Watch(), null, 0, 1000);
        }

        public void Stop()
        {
            // The timer goes first so that later ticks can't reopen the device after it is
            // released.
            _watchTimer?.Dispose();
            Detach();
        }

        /// <summary>
        /// 检查笔槽的插拔
        /// </summary>
        private void Watch()
        {
            lock (_lock)
            {
                // A device that has dropped is released first, so the search below can pick up a
                // replacement in the same tick.
                if (_device != null && !_device.IsConnected)
                {
                    Detach();
                }

                if (_device != null)
                {
                    return;
                }

                // If several matching slots are present, only the first one enumerated is used.
                _device = HidDevices.Enumerate(VendorId, ProductId).FirstOrDefault();
                if (_device == null)
                {
                    return;
                }

                // The handler is hooked before Open, so reports arriving right after opening are
                // forwarded.
                _device.ReportReceived += Device_ReportReceived;
                _device.Open();
                GlobalManager.AddSmartPenReceiverByTag(_device.DeviceId, PidVid);
                Log.Info($"SP20 笔槽 {_device.DeviceId} 接入");
                Cvte.Composition.Container.Current.Get<Cvte.EventAggregator>()?.Publish("HidChanged");
            }
        }

        private void Detach()
        {
            // Monitor locks are re-entrant, so Watch can call this while it already holds _lock.
            lock (_lock)
            {
                if (_device == null)
                {
                    return;
                }

                _device.ReportReceived -= Device_ReportReceived;
                _device.Close();
                GlobalManager.RemoveSmartPenReceiverByTag(_device.DeviceId);
                Log.Info($"SP20 笔槽 {_device.DeviceId} 拔出");
                // This is cleared only after logging, because the log line reads DeviceId.
                _device = null;
                Cvte.Composition.Container.Current.Get<Cvte.EventAggregator>()?.Publish("HidChanged");
            }
        }

        private void Device_ReportReceived(object sender, HidReport e)
        {
            ReportReceived?.Invoke(this, e);
        }

        private void OnReportReceived(object sender, HidReport e)
        {
            // An empty report is dropped, since reading Data[0] would throw.
            if (e.Data.Length == 0)
            {
                return;
            }

            var uiProvider = Service.UIProvider;
            // For example, a first byte of 1 maps to PickUpPenRight and shows the window with 2.
            // Bytes above 2 fall through to the log.
            switch ((PickPenType)e.Data[0])
            {
                case PickPenType.PickUpPenLeft:
                    uiProvider.ShowPenPickedUpWindow(1);
                    break;
                case PickPenType.PickUpPenRight:
                    uiProvider.ShowPenPickedUpWindow(2);
                    break;
                case PickPenType.ReplacePen:
                    uiProvider.ClosePenPickedUpWindow(WindowCloseWay.Place);
                    break;
                default:
                    Log.Info($"未处理的 SP20 报文：{e.Data[0]}");
                    break;
            }
        }
    }
}
