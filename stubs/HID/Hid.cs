// Stand-in for the HID device library. Each device is a folder under STUB_HID_ROOT whose name
// carries its ids (e.g. "vid_1ff7&pid_0f09#1"); its input reports are read from the file "input"
// (one report a line, hex bytes), its output reports are appended to the file "output".
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace HID
{
    public class HidReport
    {
        public HidReport(byte[] data)
        {
            Data = data;
        }

        public byte[] Data { get; }
    }

    public static class HidDevices
    {
        private static readonly Regex Ids = new Regex("vid_([0-9a-f]{4})&pid_([0-9a-f]{4})", RegexOptions.IgnoreCase);

        /// <summary>The devices present with that vendor and product id.</summary>
        public static List<HidDevice> Enumerate(ushort vendorId, ushort productId)
        {
            var root = Environment.GetEnvironmentVariable("STUB_HID_ROOT");
            if (string.IsNullOrEmpty(root) || !Directory.Exists(root)) return new List<HidDevice>();
            return Directory.GetDirectories(root).OrderBy(d => d)
                .Select(d => new { Path = d, Match = Ids.Match(Path.GetFileName(d)) })
                .Where(d => d.Match.Success
                            && ushort.Parse(d.Match.Groups[1].Value, NumberStyles.HexNumber) == vendorId
                            && ushort.Parse(d.Match.Groups[2].Value, NumberStyles.HexNumber) == productId)
                .Select(d => new HidDevice(d.Path, vendorId, productId))
                .ToList();
        }
    }

    public class HidDevice
    {
        /// <summary>How far each device's input feed was read, so a device opened again goes on from there.</summary>
        private static readonly ConcurrentDictionary<string, long> ReadPositions = new ConcurrentDictionary<string, long>();
        private readonly string _folder;
        private volatile bool _isOpen;

        public HidDevice(string folder, ushort vendorId, ushort productId)
        {
            _folder = folder;
            VendorId = vendorId;
            ProductId = productId;
        }

        public ushort VendorId { get; }

        public ushort ProductId { get; }

        public string DeviceId => Path.GetFileName(_folder);

        public bool IsConnected => Directory.Exists(_folder);

        public event EventHandler<HidReport> ReportReceived;

        /// <summary>Starts reading input reports.</summary>
        public void Open()
        {
            if (_isOpen) return;
            _isOpen = true;
            new Thread(ReadReports) { IsBackground = true, Name = DeviceId }.Start();
        }

        public void Close() => _isOpen = false;

        public bool Write(HidReport report)
        {
            if (!IsConnected) return false;
            File.AppendAllText(Path.Combine(_folder, "output"), ToHex(report.Data) + Environment.NewLine);
            return true;
        }

        private void ReadReports()
        {
            var feed = Path.Combine(_folder, "input");
            while (_isOpen && IsConnected)
            {
                Thread.Sleep(20);
                if (!File.Exists(feed)) continue;
                var position = ReadPositions.GetOrAdd(_folder, 0);
                string text;
                using (var stream = new FileStream(feed, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                {
                    stream.Position = Math.Min(position, stream.Length);
                    text = new StreamReader(stream).ReadToEnd();
                }

                var end = text.LastIndexOf('\n') + 1;
                ReadPositions[_folder] = position + end;
                foreach (var line in text.Substring(0, end).Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0))
                {
                    if (!_isOpen) return;
                    var data = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(b => byte.Parse(b, NumberStyles.HexNumber)).ToArray();
                    ReportReceived?.Invoke(this, new HidReport(data));
                }
            }
        }

        private static string ToHex(byte[] data) => string.Join(" ", data.Select(b => b.ToString("X2")));
    }
}
