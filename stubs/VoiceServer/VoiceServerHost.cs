// Stand-in for the voice recognition server: an HTTP listener on 127.0.0.1 at the given port that
// takes the binary speech packets VoiceNetService posts to /speech?version=1&len=N and answers
// {"packet_id", "res_no", "result": [{"result_0": text}]}, the text computed from the packet (its
// id and encoded byte count), or {"packet_id", "err_no"} for a malformed packet.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace VoiceServer
{
    public class VoiceServerHost
    {
        /// <summary>Bytes before the speech data: ids, language, encoding, packet id, flags, time, length, channel, reserved.</summary>
        private const int HeaderSize = 96;
        private const int PacketIdOffset = 44;
        private const int LengthOffset = 56;
        private readonly HttpListener _listener = new HttpListener();

        public VoiceServerHost(int port)
        {
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop() => _listener.Close();

        public static string Recognize(string path, string len, byte[] packet)
        {
            var packetId = packet.Length >= PacketIdOffset + 4 ? BitConverter.ToInt32(packet, PacketIdOffset) : 0;
            var isValid = path == "/speech" && int.TryParse(len, out var declared) && declared == packet.Length
                          && packet.Length >= HeaderSize && BitConverter.ToInt32(packet, LengthOffset) == packet.Length - HeaderSize;
            if (!isValid) return new JObject { ["packet_id"] = packetId, ["err_no"] = 1 }.ToString();
            var text = $"packet {packetId}: {packet.Length - HeaderSize} bytes";
            return new JObject
            {
                ["packet_id"] = packetId,
                ["res_no"] = 1,
                ["result"] = new JArray(new JObject { ["result_0"] = text })
            }.ToString();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                using (var body = new MemoryStream())
                {
                    context.Request.InputStream.CopyTo(body);
                    var answer = Encoding.UTF8.GetBytes(Recognize(context.Request.Url.AbsolutePath, context.Request.QueryString["len"], body.ToArray()));
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(answer, 0, answer.Length);
                    context.Response.Close();
                }
            }
        }

        public static void Main(string[] args)
        {
            var port = int.Parse(args[0]);
            new VoiceServerHost(port).Start();
            Console.WriteLine($"Voice server stand-in listening on http://127.0.0.1:{port}/speech; Ctrl+C stops it.");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
