/*
 * Tests the voice path: the device list, a key hook that enables speaking, recording from a PCM
 * file, sending packets to a voice server and raising results. It also covers Speex voice
 * detection and coding, and parsing of server JSON. Devices, recorded audio and key events reach
 * the code through files named in STUB_ environment variables, so tests drive it by writing those
 * files. The server is a local VoiceServerHost or a listener that never replies, and NewRecognizer
 * points the recognizer's private service at it. Pcm builds the audio every test feeds in.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Cvte;
using Cvte.Composition;
using HardwareInfo.Business.Implement.Voice;
using HardwareInfo.Business.Manager;
using VoiceServer;
using Xunit;

namespace HardwareInfo.Tests
{
    public class VoiceTests
    {
        /// <summary>
        /// Listed first in the devices file; each result carries this name as its third item.
        /// </summary>
        private const string Wand = "KMSWand Mic 1";
        /// <summary>
        /// 16000 bytes is 8000 16-bit samples, half a second at 16 kHz.
        /// </summary>
        private const int BlockBytes = 16000;

        [Fact]
        public void WandSpeechIsRecognizedWhileTheSpeakKeyEnablesIt()
        {
            using (var sandbox = new Sandbox())
            {
                // FreePort releases its port at once, so the server can bind to it.
                var port = FreePort();
                var server = new VoiceServerHost(port);
                server.Start();
                var devices = sandbox.Write("devices", Wand + "\nRealtek Mic\n");
                sandbox.Set("STUB_WAVEIN_DEVICES", devices);
                sandbox.Set("STUB_RECORD_PCM", sandbox.Write("speech.pcm", string.Empty));
                // Pcm(1, 2, 1.5) gives 1 s of noise, 2 s of speech and 1.5 s of noise: 72000
                // samples, or 144000 bytes.
                File.WriteAllBytes(sandbox.PathOf("speech.pcm"), Pcm(1, 2, 1.5));
                var keyFeed = sandbox.PathOf("keys");
                sandbox.Set("STUB_KEYHOOK_FEED", keyFeed);
                var published = new BlockingCollection<string>();
                var events = new EventAggregator();
                events.Subscribe<string>(published.Add);
                Container.Current.Register(events);
                var recognizer = NewRecognizer(port);
                var recognized = new BlockingCollection<Tuple<string, int, string>>();
                var keys = new BlockingCollection<string>();
                recognizer.OnRecognized += (s, result) => recognized.Add(result);
                recognizer.OnSpeakButtonPressed += (s, e) => keys.Add("pressed");
                recognizer.OnSpeakButtonReleased += (s, e) => keys.Add("released");
                try
                {
                    // Three down lines are fed, yet the test later expects no events beyond this
                    // first "pressed", so only one press is raised for them.
                    File.WriteAllText(keyFeed, "down Control+F24\ndown F24\ndown F24\n");
                    Assert.Equal("pressed", Sandbox.Next(keys));
                    Assert.True(recognizer.IsEnable);

                    recognizer.Start();
                    // Start publishes "HidChanged", after which the HID list names the device
                    // together with a PidVid value.
                    Assert.Equal("HidChanged", Sandbox.Next(published));
                    Assert.Contains("\"Id\":\"KMSWand Mic 1\",\"PidVid\":\"VID_0610&PID_1000\"", GlobalManager.GetHidList().Item2);

                    // A reply later than 2 s makes the recognizer start the recording again, which sends the utterance again.
                    var results = new List<Tuple<string, int, string>>();
                    // Distinct prefixes before the first colon, so an utterance sent again counts
                    // once. Ordinal sorting puts "packet -5" first, because '-' sorts before the
                    // digits.
                    Func<IEnumerable<string>> packets = () => results.Select(r => r.Item1.Split(':')[0]).Distinct().OrderBy(t => t, StringComparer.Ordinal);
                    while (packets().Count() < 5 && recognized.TryTake(out var result, 10000)) results.Add(result);
                    Assert.Equal(new[] { "packet -5", "packet 1", "packet 2", "packet 3", "packet 4" }, packets());
                    Assert.All(results, r => Assert.Equal(Wand, r.Item3));
                    // Only the "packet -5" result has 1 as its second item; every other result has
                    // 0 and ends with " bytes".
                    Assert.All(results, r => Assert.Equal(r.Item1.StartsWith("packet -5: ") ? 1 : 0, r.Item2));
                    Assert.All(results.Where(r => r.Item2 == 0), r => Assert.EndsWith(" bytes", r.Item1));
                    Assert.Empty(keys);

                    File.AppendAllText(keyFeed, "up F24\n");
                    Assert.Equal("released", Sandbox.Next(keys));

                    // The device file changes before Stop, and the HidChanged published by Stop
                    // comes with a list that no longer holds the device.
                    File.WriteAllText(devices, "Realtek Mic\n");
                    recognizer.Stop();
                    Assert.Equal("HidChanged", Sandbox.Next(published));
                    Assert.DoesNotContain(Wand, GlobalManager.GetHidList().Item2);
                }
                finally
                {
                    // Emptying the device list before stopping keeps a failed run from leaving the
                    // device listed for later tests.
                    File.WriteAllText(devices, string.Empty);
                    recognizer.Stop();
                    server.Stop();
                }
            }
        }

        [Fact]
        public void ServerLostIsRaisedAndRecordingStartsAgain()
        {
            using (var sandbox = new Sandbox())
            {
                // Port 0 lets the system pick a port. Connections are accepted and held but never
                // answered, and the thread ends once Stop makes AcceptTcpClient throw.
                var silent = new TcpListener(IPAddress.Loopback, 0);
                silent.Start();
                var held = new List<TcpClient>();
                new Thread(() => { try { while (true) held.Add(silent.AcceptTcpClient()); } catch (Exception) { } }) { IsBackground = true }.Start();
                var devices = sandbox.Write("devices", Wand + "\n");
                sandbox.Set("STUB_WAVEIN_DEVICES", devices);
                sandbox.Set("STUB_RECORD_PCM", sandbox.PathOf("speech.pcm"));
                // 1 s of noise followed by 3 s of speech, so recording is under way when the
                // server stays silent.
                File.WriteAllBytes(sandbox.PathOf("speech.pcm"), Pcm(1, 3, 0));
                Container.Current.Register(new EventAggregator());
                var recognizer = NewRecognizer(((IPEndPoint)silent.LocalEndpoint).Port);
                var lost = new ManualResetEvent(false);
                recognizer.OnVoiceServerLost += (s, e) => lost.Set();
                try
                {
                    recognizer.Start();
                    Assert.True(lost.WaitOne(8000));
                    // After the loss, the device's packet id is back to 1, which shows recording
                    // has started again.
                    Assert.True(Sandbox.Until(() => VoiceRecord.MultiMicPacketId[Wand] == 1));
                }
                finally
                {
                    File.WriteAllText(devices, string.Empty);
                    recognizer.Stop();
                    silent.Stop();
                    held.ForEach(c => c.Close());
                }
            }
        }

        [Fact]
        public void VoiceIsDetectedBySpeexForOneMicrophoneAndByVolumeForSeveral()
        {
            var speex = new Speex(8, 4);
            // 1.5 s gives 48000 bytes: blocks 0 and 1 are the first second of noise, and speech
            // starts at byte 32000, that is 2 * BlockBytes.
            var pcm = Pcm(1, 0.5, 0);
            var noise = pcm.Take(BlockBytes).ToArray();
            var speech = pcm.Skip(2 * BlockBytes).ToArray();

            // With 1 as the second argument Speex decides, with 2 volume decides, and with 0 even
            // speech gives false.
            Assert.False(speex.VadDetect(noise, 1));
            Assert.False(speex.VadDetect(pcm.Skip(BlockBytes).Take(BlockBytes).ToArray(), 1));
            Assert.True(speex.VadDetect(speech, 1));
            Assert.True(speex.VadDetect(speech, 2));
            Assert.False(speex.VadDetect(noise, 2));
            Assert.False(speex.VadDetect(speech, 0));
        }

        [Fact]
        public void SpeexDecodesWhatItEncoded()
        {
            var speex = new Speex(8, 4);
            // 1 s of speech is 32000 bytes, cut into 50 frames of 640 bytes, which is 320 samples
            // or 20 ms each.
            var speech = Pcm(0, 1, 0);
            var records = new List<byte>();
            for (var frame = 0; frame < speech.Length / 640; frame++)
            {
                var encoded = speex.Encode(speech.Skip(frame * 640).Take(640).ToArray());
                // Each record is a 4-byte length in BitConverter's byte order, followed by the
                // encoded bytes; Decode reads the whole run of records.
                records.AddRange(BitConverter.GetBytes(encoded.Length));
                records.AddRange(encoded);
            }

            var decoded = speex.Decode(records.ToArray());
            Assert.Equal(speech.Length, decoded.Length);
            // Lags up to 399 samples allow for delay added by coding, and a correlation above 0.8
            // means the waveform survived.
            Assert.True(BestCorrelation(Samples(speech), Samples(decoded)) > 0.8);
        }

        [Fact]
        public void VoiceResponsesGiveTheirResultsOrTheirError()
        {
            // Results come as objects keyed result_0, result_1 and so on. A missing err_no reads
            // as -1.
            var results = Parse("{\"packet_id\":3,\"res_no\":2,\"result\":[{\"result_0\":\"你好\"},{\"result_1\":\"world\"}]}");
            Assert.Equal(3, results.PackageId);
            Assert.Equal(-1, results.ErrNo);
            Assert.Equal(new[] { "你好", "world" }, results.Result);

            // An error reply leaves ResNum at -1 and Result empty.
            var error = Parse("{\"packet_id\":4,\"err_no\":7}");
            Assert.Equal(7, error.ErrNo);
            Assert.Equal(-1, error.ResNum);
            Assert.Empty(error.Result);

            // JSON that cannot be parsed leaves both numbers at -1 without throwing.
            var broken = Parse("{oops");
            Assert.Equal(-1, broken.ErrNo);
            Assert.Equal(-1, broken.ResNum);
        }

        private static VoiceJsonResponse Parse(string json)
        {
            var response = new VoiceJsonResponse();
            // ParseHtml is private, so it is called through reflection on a fresh response.
            typeof(VoiceJsonResponse).GetMethod("ParseHtml", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(response, new object[] { json });
            return response;
        }

        /// <summary>A recognizer whose voice service posts to a server on this machine.</summary>
        private static VoiceRecognizer NewRecognizer(int port)
        {
            var recognizer = new VoiceRecognizer();
            // The voice service is a private field of the recognizer; its Host becomes host:port
            // on the loopback address.
            var service = (VoiceNetService)typeof(VoiceRecognizer).GetField("_voiceNetService", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(recognizer);
            service.Host = "127.0.0.1:" + port;
            return recognizer;
        }

        private static int FreePort()
        {
            // Binding to port 0 makes the system choose a free port, which is read and then
            // released.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// 16 kHz 16-bit mono: a faint noise floor throughout, with a voiced sound (a gliding pitch
        /// with its harmonics, opening and closing four times a second) in the middle.
        /// </summary>
        private static byte[] Pcm(double noiseBefore, double speech, double noiseAfter)
        {
            // A fixed seed produces the same audio on every run.
            var random = new Random(1);
            // For example, Pcm(1, 2, 1.5) gives 4.5 * 16000 = 72000 samples.
            var samples = (int)((noiseBefore + speech + noiseAfter) * 16000);
            var pcm = new byte[samples * 2];
            var phase = 0.0;
            for (var n = 0; n < samples; n++)
            {
                // t counts seconds from the start of the speech, so it is negative during the
                // leading noise.
                var t = n / 16000.0 - noiseBefore;
                // The noise floor is uniform in -100 to 100 on every sample, speech included.
                double value = random.Next(-100, 101);
                if (t >= 0 && t < speech)
                {
                    // The pitch glides between 135 and 165 Hz in a 2 s cycle.
                    var pitch = 150 * (1 + 0.1 * Math.Sin(2 * Math.PI * 0.5 * t));
                    // Adding up the phase keeps the wave continuous as the pitch changes.
                    phase += 2 * Math.PI * pitch / 16000;
                    var voice = 0.0;
                    // Harmonics stay under 7800 Hz, below the 8000 Hz limit of 16 kHz sampling,
                    // and have amplitude 1/h. At 150 Hz that is harmonics 1 to 51, since 52 * 150
                    // = 7800.
                    for (var harmonic = 1; harmonic * pitch < 7800; harmonic++) voice += Math.Sin(harmonic * phase) / harmonic;
                    // The envelope 0.5(1 - cos) rises from 0 to 1 and back four times a second,
                    // and 8000 / 1.8 scales the summed voice.
                    value += 8000 * 0.5 * (1 - Math.Cos(2 * Math.PI * 4 * t)) * voice / 1.8;
                }

                // Clamping to the 16-bit range stops the cast from wrapping on peaks.
                var sample = (short)Math.Max(short.MinValue, Math.Min(short.MaxValue, Math.Round(value)));
                // Written little-endian, low byte first, which is the order BitConverter.ToInt16
                // reads back in Samples.
                pcm[2 * n] = (byte)sample;
                pcm[2 * n + 1] = (byte)(sample >> 8);
            }

            return pcm;
        }

        private static double[] Samples(byte[] pcm) =>
            Enumerable.Range(0, pcm.Length / 2).Select(i => (double)BitConverter.ToInt16(pcm, 2 * i)).ToArray();

        /// <summary>
        /// Normalized cross-correlation of a with b shifted by each lag from 0 to 399, keeping the
        /// best value; a decoded signal that is delayed but otherwise alike scores near 1.
        /// </summary>
        private static double BestCorrelation(double[] a, double[] b) =>
            Enumerable.Range(0, 400).Max(lag =>
            {
                double ab = 0, aa = 0, bb = 0;
                for (var i = 0; i + lag < b.Length; i++)
                {
                    ab += a[i] * b[i + lag];
                    aa += a[i] * a[i];
                    bb += b[i + lag] * b[i + lag];
                }

                return ab / Math.Sqrt(aa * bb);
            });
    }
}
