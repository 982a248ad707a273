/*
 * Lists the system's waveIn recording devices through winmm and keeps a map from device name to
 * waveIn device id for those whose name contains a fixed substring. The constructor does all the
 * work, so each new instance reflects the devices present at that moment. GetDevCapsRecordNames
 * supplies names in device-id order, and a null result leaves the map empty.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace HardwareInfo.Business.Implement.Voice
{
  public class MicrophoneDeviveCap
  {
    /// <summary>
    /// 录音设备信息
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Auto)]
    private struct Waveincaps
    {
      /// <summary>
      /// Field order and widths follow the WAVEINCAPS record that waveInGetDevCaps fills; only
      /// szPname is read back, holding at most 31 characters plus the terminator.
      /// </summary>
      private readonly short wMid;
      private readonly short wPid;
      private readonly int vDriverVersion;

      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
      public readonly string szPname;

      private readonly uint dwFormats;
      private readonly short wChannels;
      private readonly short wReserved;
    }
    /// <summary>
    ///  获取麦克风设备信息
    /// </summary>
    [DllImport("winmm.dll", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern uint waveInGetDevCaps(int hwo, ref Waveincaps pwic, int cbwic);

    /// <summary>
    /// 获取麦克风设备数
    /// </summary>
    [DllImport("winmm.dll", SetLastError = true)]
    private static extern uint waveInGetNumDevs();
    /// <summary>
    /// Maps device name to waveIn device id; VoiceRecognizer passes the id on as the recording
    /// index.
    /// </summary>
    public Dictionary<string, int> Sp06Index { get; }
    public MicrophoneDeviveCap()
    {
      Sp06Index = new Dictionary<string, int>();
      var names = GetDevCapsRecordNames();
      if (names == null) return;
      for (var i = 0; i < names.Count; i++)
      {
        // Only devices whose name contains "KMSWand" are kept; of two devices reporting the same
        // name, the later one is kept.
        if (names[i].Contains("KMSWand")) Sp06Index[names[i]] = i;
      }
    }

    private static List<string> GetDevCapsRecordNames()
    {
      try
      {
        var numDevs = waveInGetNumDevs();
        // Returns null rather than an empty list when there is no device, and also on any
        // exception; the constructor treats both cases the same way.
        if (numDevs <= 0) return null;
        var names = new List<string>();
        for (var i = 0; i < numDevs; i++)
        {
          var pwic = new Waveincaps();
          waveInGetDevCaps(i, ref pwic, Marshal.SizeOf(typeof(Waveincaps)));
          names.Add(pwic.szPname);
          GC.Collect();
        }
        return names;
      }
      catch (Exception)
      {
        // ignored
      }

      return null;
    }

  }
}
