/*
 * Wraps a native Speex build that works on 320-sample frames of 16-bit PCM held in byte arrays,
 * providing voice detection, encoding and decoding. The constructor initialises the encoder,
 * decoder and VAD once. The detection and encoding methods slice their input into 640-byte frames
 * and ignore trailing bytes short of a full frame. Dispose raises IsDisposed so that later calls
 * return false or null.
 */
using System;
using System.Runtime.InteropServices;

namespace HardwareInfo.Business.Implement.Voice
{
  public class Speex
  {
    /// <summary>
    /// Samples per frame; at two bytes per sample one frame is 640 bytes, the divisor used by the
    /// methods below.
    /// </summary>
    private const int FrameSize = 320;
    private const int MaxBitNum = 106;

    [DllImport("Speex.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern void encoder_init(int quality, int complexity);

    [DllImport("Speex.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern void encoder_dispose();

    [DllImport("Speex.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int encoder_encode(short[] data, byte[] output, int maxbitnum);

    [DllImport("Speex.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern void decoder_init();

    [DllImport("Speex.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern void decoder_dispose();

    [DllImport("Speex.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern void decoder_decode(int nbBytes, byte[] data, short[] output);

    [DllImport("Speex.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern void vad_init(int denoise, int vad, int vadProbStart, int vadProbContinue);

    [DllImport("Speex.dll", CallingConvention = CallingConvention.Cdecl)]
    internal static extern bool vad_detect(short[] data);

    public bool IsDisposed { get; private set; }

    public Speex(int quality, int complexity)
    {
      // Only quality is range-checked; complexity reaches the encoder as given.
      if (quality < 0 || quality > 10) throw new Exception("quality value must be between 0 and 10.");
      encoder_init(quality, complexity);
      decoder_init();
      vad_init(0, 1, 99, 99);
    }

    public void Dispose()
    {
      // The flag is set before the wait and the native dispose calls, so methods entered from this
      // point on return early.
      IsDisposed = true;
      System.Threading.Thread.Sleep(100);
      decoder_dispose();
      encoder_dispose();
    }

    public bool VadDetect(byte[] data, int micNum)
    {
      // One microphone uses the Speex VAD and several use the peak-volume test; a count of zero or
      // less reports no voice.
      return micNum == 1 ? SpeexDetect(data) : micNum > 1 && VolumnDetect(data);
    }

    private bool SpeexDetect(byte[] data)
    {
      if (IsDisposed) return false;
      var frame = new short[FrameSize];
      var voicedFrames = 0;

      var frameCount = data.Length / 640;
      for (var index = 0; index < frameCount; index++)
      {
        Buffer.BlockCopy(data, index * FrameSize * 2, frame, 0, frame.Length * 2);
        if (vad_detect(frame))
        {
          voicedFrames++;
        }
      }
      // More than 10% of frames must be voiced: 16000 bytes give 25 frames, so at least 3 voiced
      // frames are needed.
      return voicedFrames > frameCount * 0.1;
    }

    public bool VolumnDetect(byte[] data)
    {
      if (IsDisposed) return false;
      var frame = new short[FrameSize];
      var loudFrames = 0;

      var frameCount = data.Length / 640;
      for (var index = 0; index < frameCount; index++)
      {
        Buffer.BlockCopy(data, index * FrameSize * 2, frame, 0, frame.Length * 2);
        var peak = frame[0];
        for (var i = 0; i < FrameSize; i++)
        {
          peak = Math.Max(peak, frame[i]);
        }
        // A frame counts as loud when level is at least 10, which needs the truncated value to
        // reach 50, a peak of about 1% of full scale: peak 328 gives 50, then 10, and is counted;
        // peak 327 gives 49, then 9, and is not.
        var level = Math.Max((int)(25 * Math.Log10(peak / (double)0x7FFF) + 100) % 101 - 40, 0);
        if (level / 10 > 0)
        {
          loudFrames++;
        }
      }
      return loudFrames > frameCount * 0.2;
    }

    public byte[] Encode(byte[] data)
    {
      if (IsDisposed) return null;
      var frame = new short[FrameSize];
      var encoded = new byte[MaxBitNum];
      var buffer = new byte[0];
      var index = 0;
      while (index < data.Length / 640)
      {
        Buffer.BlockCopy(data, index * FrameSize * 2, frame, 0, frame.Length * 2);
        var size = encoder_encode(frame, encoded, MaxBitNum);
        // Encoded frames are joined with no length marker between them, and each adds the size
        // that encoder_encode returned.
        Array.Resize(ref buffer, buffer.Length + size);
        Array.Copy(encoded, 0, buffer, buffer.Length - size, size);
        index++;
      }
      return buffer;
    }

    public byte[] Decode(byte[] data)
    {
      if (IsDisposed) return null;
      var index = 0;
      var frame = new short[FrameSize];
      var buffer = new byte[0];
      while (index < data.Length)
      {
        var length = 0;
        // Each record is a 4-byte length read least significant byte first, followed by that many
        // encoded bytes; prefix bytes 38,0,0,0 give a length of 38. Every record decodes to one
        // 640-byte frame appended to the output.
        index += 4;
        for (var i = 1; i <= 4; i++)
        {
          length = (length * 256) + data[index - i];
        }
        var encoded = new byte[length];
        Array.Copy(data, index, encoded, 0, encoded.Length);
        index += encoded.Length;
        decoder_decode(length, encoded, frame);
        Array.Resize(ref buffer, buffer.Length + 640);
        Buffer.BlockCopy(frame, 0, buffer, buffer.Length - 640, 640);
      }
      return buffer;
    }
  }
}
