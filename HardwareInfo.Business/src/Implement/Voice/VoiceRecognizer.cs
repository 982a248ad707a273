/*
 * Turns audio from matching microphones into recognised-text events. Start and Stop bring the
 * tracked devices in line with those present now. The recording callback buffers each device's PCM
 * into half-second chunks, checks them for voice, Speex-encodes them and posts them on a
 * background task. Results are raised through OnRecognized only while IsEnable is set, which the
 * F24 key does. _allDeviceIndex, _multiMicData and VoiceRecord.MultiMicPacketId are all keyed by
 * device name and are added to and removed from together.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Threading.Tasks;

namespace HardwareInfo.Business.Implement.Voice
{
  /// <summary>
  /// Per-device state: the pending PCM buffer, the user id and timestamp sent with its packets, and
  /// whether the last chunk was silent.
  /// </summary>
  internal class MicData
  {
    public List<byte> Data;
    public byte[] UserId;
    /// <summary>
    /// Milliseconds since midnight at which the current utterance started.
    /// </summary>
    public int TimeStamp;
    public bool IsNoVoice;
  }

  public class VoiceRecognizer : Api.Interface.IVoiceRecognizer
  {
    private Cvte.EventAggregator _eventAggregator;
    private readonly VoiceNetService _voiceNetService = new VoiceNetService();
    /// <summary>
    /// Quality 8 and complexity 4; one instance serves every device.
    /// </summary>
    private readonly Speex _speex = new Speex(8, 4);
    private readonly Dictionary<string, MicData> _multiMicData = new Dictionary<string, MicData>();
    private readonly Dictionary<string, int> _allDeviceIndex = new Dictionary<string, int>();
    private bool _canSetIsEnable = true;

    public VoiceRecognizer()
    {
      // Registers the native data callback before any device is started.
      VoiceRecord.Init();
      VoiceRecord.RecordStart += RecordData_RecordStart;
      _voiceNetService.ServerLost += NetService_ServerLost;
      SpHook.GlobalHook.KeyDown += GlobalHook_KeyDown;
      SpHook.GlobalHook.KeyUp += GlobalHook_KeyUp;
      _eventAggregator = Cvte.Composition.Container.Current.Get<Cvte.EventAggregator>();
    }

    private void InitRecord(KeyValuePair<string, int> sp06Index)
    {
      var recordArgs = new VoiceRecord.RecordArgs
      {
        index = sp06Index.Value,
        intervalTime = 100,
        minDropTime = 100,
        szPname = sp06Index.Key
      };
      // The packet-id entry must exist before recording starts, because the callback looks it up
      // by name and would otherwise throw; ids start at 1.
      VoiceRecord.MultiMicPacketId.Add(recordArgs.szPname, 1);
      VoiceRecord.AddRecord(recordArgs);
      VoiceRecord.StartRecord(recordArgs.index);
      // UserId is the 32 UTF-8 bytes of a dashless GUID and stays fixed for this device until
      // Reconnect replaces it.
      var micData = new MicData
      {
        Data = new List<byte>(),
        UserId = Encoding.UTF8.GetBytes(Guid.NewGuid().ToString("N")),
        TimeStamp = (int)DateTime.Now.TimeOfDay.TotalMilliseconds,
        IsNoVoice = true
      };
      _multiMicData.Add(recordArgs.szPname, micData);
    }

    [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Cvte.IO.Log.Info(System.String)")]
    public void Start()
    {
      var cap = new MicrophoneDeviveCap();
      // When no matching device is found, devices already tracked are left untouched.
      if (cap.Sp06Index.Count == 0)
      {
        Cvte.IO.Log.Info("SP06 Not Found!");
        return;
      }
      Cvte.IO.Log.Info($"Start：当前录音设备数_{cap.Sp06Index.Keys.Count}");
      Cvte.IO.Log.Info($"Start：当前所有录音设备数_{_allDeviceIndex.Keys.Count}");
      foreach (var sp06Index in cap.Sp06Index)
      {
        // A new name gets full setup. A known name whose device id changed is only re-added and
        // restarted at the new id, keeping its buffer, user id and packet counter.
        if (!_allDeviceIndex.ContainsKey(sp06Index.Key))
        {
          Cvte.IO.Log.Info("启动Sp06设备:" + sp06Index.Key + "的录音");
          _allDeviceIndex.Add(sp06Index.Key, sp06Index.Value);
          InitRecord(sp06Index);
          Business.Manager.GlobalManager.AddSmartPenReceiverByTag(sp06Index.Key, "VID_0610&PID_1000");
          _eventAggregator.Publish("HidChanged");
        }
        else if (_allDeviceIndex[sp06Index.Key] != sp06Index.Value)
        {
          var recordArgs = new VoiceRecord.RecordArgs
          {
            index = sp06Index.Value,
            intervalTime = 100,
            minDropTime = 100,
            szPname = sp06Index.Key
          };
          VoiceRecord.AddRecord(recordArgs);
          VoiceRecord.StartRecord(recordArgs.index);
          _allDeviceIndex[sp06Index.Key] = sp06Index.Value;
        }
      }
    }

    [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Cvte.IO.Log.Info(System.String)")]
    public void Stop()
    {
      var cap = new MicrophoneDeviveCap();
      Cvte.IO.Log.Info($"Stop：当前所有录音设备数_{_allDeviceIndex.Keys.Count}");
      Cvte.IO.Log.Info($"Stop：当前录音设备数_{cap.Sp06Index.Keys.Count}");
      // Iterates over a copy because entries are removed inside the loop; devices that are still
      // present keep recording.
      foreach (var sp06Index in new List<KeyValuePair<string, int>>(_allDeviceIndex))
      {
        if (!cap.Sp06Index.ContainsKey(sp06Index.Key))
        {
          Cvte.IO.Log.Info("关闭Sp06设备:" + sp06Index.Key + "的录音");
          _allDeviceIndex.Remove(sp06Index.Key);
          _multiMicData.Remove(sp06Index.Key);
          VoiceRecord.MultiMicPacketId.Remove(sp06Index.Key);
          VoiceRecord.StopRecord(sp06Index.Value);
          Business.Manager.GlobalManager.RemoveSmartPenReceiverByTag(sp06Index.Key);
          _eventAggregator.Publish("HidChanged");
        }
      }
    }

    [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Cvte.IO.Log.Error(System.String)")]
    [SuppressMessage("Microsoft.Design", "CA1031:Do Not Catch General Exception Types")]
    private void RecordData_RecordStart(object sender, RecordData recorddata)
    {
      try
      {
        // Audio for a name that is not tracked is dropped.
        if (!_multiMicData.TryGetValue(recorddata.DeviceName, out var micData)) return;
        micData.Data.AddRange(recorddata.Data);
        // 16000 bytes is half a second of 16 kHz mono audio at two bytes per sample; smaller
        // amounts just accumulate.
        if (micData.Data.Count < 16000) return;
        var audio = micData.Data.ToArray();
        micData.Data.Clear();
        var userId = micData.UserId;
        var timeStamp = micData.TimeStamp;
        // Silence after voice closes the utterance: the chunk is still sent, but with a negated
        // packet id. The counter drops to 0, then to 1 after the increment below, and a new
        // timestamp starts the next utterance. Silence after silence is discarded. Example: voice,
        // voice, silence sends ids 1, 2, -3.
        if (!_speex.VadDetect(audio, _multiMicData.Count))
        {
          if (micData.IsNoVoice)
          {
            return;
          }
          recorddata.PacketId = -recorddata.PacketId;
          VoiceRecord.MultiMicPacketId[recorddata.DeviceName] = 0;
          micData.TimeStamp = (int)DateTime.Now.TimeOfDay.TotalMilliseconds;
          micData.IsNoVoice = true;
        }
        else
        {
          micData.IsNoVoice = false;
        }

        audio = _speex.Encode(audio);
        // The callback does not wait for the reply; userId and timeStamp were captured before the
        // silence branch could change them.
        Task.Run(async () =>
        {
          var text = await _voiceNetService.HttpPostWebService(audio, recorddata.PacketId, userId, timeStamp);
          OnRecognizedDelegate(text, recorddata.PacketId < 0 ? 1 : 0, recorddata.DeviceName);
        });
        // Counts chunks sent, not callbacks received.
        VoiceRecord.MultiMicPacketId[recorddata.DeviceName]++;
      }
      catch (Exception e)
      {
        Cvte.IO.Log.Error($"RecordData_RecordStart 发生异常：{e}");
      }

    }

    public bool IsEnable { get; set; }

    public event EventHandler OnVoiceServerLost;

    public event EventHandler OnSpeakButtonPressed;

    public event EventHandler OnSpeakButtonReleased;

    public event EventHandler<Tuple<string, int, string>> OnRecognized;

    /// <summary>
    /// finalChunk is 1 for the negated-id chunk that ends an utterance and 0 otherwise.
    /// </summary>
    private void OnRecognizedDelegate(string text, int finalChunk, string spName)
    {

      if (!IsEnable || text.Equals("ErrorHttp") || string.IsNullOrEmpty(text)) return;
      CatchExceptionAction(() => OnRecognized?.Invoke(this, new Tuple<string, int, string>(text, finalChunk, spName)));
    }

    private void NetService_ServerLost(object sender, EventArgs e)
    {
      CatchExceptionAction(() => OnVoiceServerLost?.Invoke(this, EventArgs.Empty));
      // Each tracked device is stopped and restarted with a new user id, an empty buffer and
      // packet ids starting again at 1.
      foreach (var spName in _allDeviceIndex.Keys)
      {
        Reconnect(spName);
      }
    }

    private void Reconnect(string spName)
    {
      VoiceRecord.StopRecord(_allDeviceIndex[spName]);
      var recordArgs = new VoiceRecord.RecordArgs()
      {
        index = _allDeviceIndex[spName],
        intervalTime = 100,
        minDropTime = 100,
        szPname = spName
      };
      VoiceRecord.AddRecord(recordArgs);
      var micData = new MicData
      {
        Data = new List<byte>(),
        UserId = Encoding.UTF8.GetBytes(Guid.NewGuid().ToString("N")),
        TimeStamp = (int)DateTime.Now.TimeOfDay.TotalMilliseconds,
        IsNoVoice = true
      };
      _multiMicData[spName] = micData;
      VoiceRecord.MultiMicPacketId[spName] = 1;
      VoiceRecord.StartRecord(_allDeviceIndex[spName]);
    }

    private void GlobalHook_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
    {
      if (!e.Control && e.KeyCode == System.Windows.Forms.Keys.F24)
      {
        // Guards against key repeat so OnSpeakButtonPressed fires once per press, and only KeyUp
        // re-arms it. IsEnable is set here and is not cleared on release.
        if (!_canSetIsEnable) return;
        _canSetIsEnable = false;
        IsEnable = true;
        CatchExceptionAction(() => OnSpeakButtonPressed?.Invoke(this, EventArgs.Empty));
      }
    }

    private void GlobalHook_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
    {
      if (!e.Control && e.KeyCode == System.Windows.Forms.Keys.F24)
      {
        _canSetIsEnable = true;
        CatchExceptionAction(() => OnSpeakButtonReleased?.Invoke(this, EventArgs.Empty));
      }
    }

    [SuppressMessage("Microsoft.Design", "CA1031:Do Not Catch General Exception Types")]
    [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Cvte.IO.Log.Error(System.Exception)")]
    private static void CatchExceptionAction(Action action)
    {
      // Keeps a subscriber's exception from escaping into the key hook or the recording callback;
      // the exception is only logged.
      try
      {
        action.Invoke();
      }
      catch (Exception e)
      {
        Cvte.IO.Log.Error(e);
      }
    }
  }
}
