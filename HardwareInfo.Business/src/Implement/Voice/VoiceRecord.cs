/*
 * Binds a native multi-device recorder. Devices are registered with AddRecord and controlled by
 * index with StartRecord and StopRecord. Audio comes back through one callback set by Init.
 * CsharpCall copies each native buffer into managed memory, tags it with the device's current
 * packet id from MultiMicPacketId, and raises RecordStart.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace HardwareInfo.Business.Implement.Voice
{
  internal class VoiceRecord
  {
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct RecordArgs
    {
      public int index;
      public int intervalTime;
      public int minDropTime;
      /// <summary>
      /// Fixed inline 32-character buffer, so the name holds at most 31 characters plus the
      /// terminator.
      /// </summary>
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
      public string szPname;
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void DllDatacallBack(IntPtr data, int len, int index, string name);

    /// <summary>
    /// 设置DLL数据回调
    /// </summary>
    [DllImport(@"SOLLEVORecord1.1.dll", CharSet = CharSet.Ansi)]
    internal static extern int SetDataCallBack(DllDatacallBack dllcallBack);
    /// <summary>
    /// 控制录音开始方法
    /// 将录制一个16khz单通道的PCM音频数据
    /// </summary>
    [DllImport(@"SOLLEVORecord1.1.dll")]
    internal static extern int StartRecord(int index);

    /// <summary>
    /// 控制录音结束方法
    /// 将停止Pcm音频数据录制
    /// </summary>
    [DllImport(@"SOLLEVORecord1.1.dll")]
    internal static extern int StopRecord(int index);

    [DllImport(@"SOLLEVORecord1.1.dll")]
    internal static extern int AddRecord(RecordArgs recordArg);

    [DllImport(@"SOLLEVORecord1.1.dll")]
    internal static extern int AddRecords(RecordArgs[] records, int len);

    /// <summary>
    /// Holds the delegate passed to native code so the garbage collector does not reclaim it while
    /// the recorder can still call it.
    /// </summary>
    private static DllDatacallBack _mycall;
    public static EventHandler<RecordData> RecordStart;
    public static Dictionary<string, int> MultiMicPacketId = new Dictionary<string, int>();

    /// <summary>
    /// 对C++接口文件的 DATA 
    /// </summary>
    /// <param name="data">Pcm格式音频数据</param>
    /// <param name="len">数据长度</param>
    /// <param name="index">录音设备索引</param>
    /// <param name="name">录音设备名称</param>
    private static void CsharpCall(IntPtr data, int len, int index, string name)
    {
      // MultiMicPacketId must already contain the device name, or this lookup throws before the
      // event is raised.
      var recordData = new RecordData
      {
        PacketId = MultiMicPacketId[name],
        DeviceName = name,
        Data = new byte[len]
      };
      Marshal.Copy(data, recordData.Data, 0, len);
      RecordStart?.Invoke(new VoiceRecord(), recordData);
    }
    [SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline"),
   SuppressMessage("Microsoft.Design", "CA2211:NonConstantFieldsShouldNotBeVisible")]
    public static void Init()
    {
      _mycall = CsharpCall;
      SetDataCallBack(_mycall);
    }
  }
}
