// Stand-in for the SOLLEVO WCF inter-process messaging: a server listens on 127.0.0.1 under a
// server name (its port is kept in a file of that name in the temp folder), answers each request
// through a handler and pushes notifications; clients find it by name, send requests with a
// timeout and hear notifications.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Cvte.IO;
using SOLLEVO.WCF.Framework;

namespace SOLLEVO.WCF.Framework
{
    public class RequestMessageHeader
    {
        public RequestMessageHeader(string serverName, int timeout)
        {
            ServerName = serverName;
            Timeout = timeout;
        }

        public string ServerName { get; }

        /// <summary>Milliseconds to wait for the answer.</summary>
        public int Timeout { get; }
    }

    public class RequestMessage
    {
        public RequestMessage(RequestMessageHeader header, string content)
        {
            Header = header;
            Content = content;
        }

        public RequestMessageHeader Header { get; }

        public string Content { get; }
    }

    public class ResponseMessage
    {
        public ResponseMessage(string content)
        {
            Content = content;
        }

        public string Content { get; }
    }
}

namespace SOLLEVO.WCF.Network
{
    public enum ServiceState
    {
        Stopped,
        Running,
        Connected
    }

    /// <summary>Frames on the wire: kind, request id, text.</summary>
    internal static class Wire
    {
        public const byte Request = 1, Response = 2, Notify = 3;

        public static string PortFile(string serverName) => Path.Combine(Path.GetTempPath(), "sollevo-wcf", serverName + ".port");

        public static void Write(BinaryWriter writer, byte kind, int id, string content)
        {
            lock (writer)
            {
                writer.Write(kind);
                writer.Write(id);
                writer.Write(content ?? string.Empty);
                writer.Flush();
            }
        }
    }

    public class ClientService
    {
        private readonly ConcurrentDictionary<int, TaskCompletionSource<ResponseMessage>> _pending =
            new ConcurrentDictionary<int, TaskCompletionSource<ResponseMessage>>();
        private readonly string _clientId;
        private TcpClient _client;
        private BinaryWriter _writer;
        private string _serverName;
        private Action<string, string> _notifier;
        private int _lastId;

        public ClientService(string clientId)
        {
            _clientId = clientId;
        }

        public ServiceState State { get; private set; } = ServiceState.Stopped;

        /// <summary>Raised when the server side goes away, not on Stop.</summary>
        public event EventHandler<ServiceState> ServerStateChanged;

        public void RegisterNotifier(Action<string, string> notifier) => _notifier = notifier;

        /// <summary>Connects to the named server; throws when no such server answers.</summary>
        public void Start(string serverName)
        {
            var portFile = Wire.PortFile(serverName);
            if (!File.Exists(portFile)) throw new InvalidOperationException($"{serverName} 未运行");
            var client = new TcpClient();
            client.Connect(IPAddress.Loopback, int.Parse(File.ReadAllText(portFile)));
            _serverName = serverName;
            _writer = new BinaryWriter(client.GetStream());
            _client = client;
            State = ServiceState.Connected;
            new Thread(() => Receive(client)) { IsBackground = true, Name = _clientId }.Start();
        }

        public void Stop(bool force)
        {
            var client = _client;
            _client = null;
            client?.Close();
            State = ServiceState.Stopped;
            FailPending();
        }

        public async Task<ResponseMessage> RequestAsync(RequestMessage request)
        {
            if (State != ServiceState.Connected) throw new InvalidOperationException("未连接服务端");
            var id = Interlocked.Increment(ref _lastId);
            var answer = new TaskCompletionSource<ResponseMessage>(TaskCreationOptions.RunContinuationsAsynchronously);
            _pending[id] = answer;
            Wire.Write(_writer, Wire.Request, id, request.Content);
            if (await Task.WhenAny(answer.Task, Task.Delay(request.Header.Timeout)) != answer.Task)
            {
                _pending.TryRemove(id, out _);
                throw new TimeoutException($"请求 {request.Header.ServerName} 超时");
            }

            return await answer.Task;
        }

        private void Receive(TcpClient client)
        {
            try
            {
                var reader = new BinaryReader(client.GetStream());
                while (true)
                {
                    var kind = reader.ReadByte();
                    var id = reader.ReadInt32();
                    var content = reader.ReadString();
                    if (kind == Wire.Response && _pending.TryRemove(id, out var answer)) answer.TrySetResult(new ResponseMessage(content));
                    else if (kind == Wire.Notify) _notifier?.Invoke(_serverName, content);
                }
            }
            catch (Exception)
            {
                // the connection ended
            }

            if (_client != client) return;
            _client = null;
            State = ServiceState.Stopped;
            FailPending();
            ServerStateChanged?.Invoke(this, State);
        }

        private void FailPending()
        {
            foreach (var id in _pending.Keys)
            {
                if (_pending.TryRemove(id, out var answer)) answer.TrySetException(new IOException("连接已断开"));
            }
        }
    }

    /// <summary>The server side: answers requests through the handler and notifies every client.</summary>
    public class ServerService
    {
        private readonly List<BinaryWriter> _clients = new List<BinaryWriter>();
        private readonly string _serverName;
        private readonly Func<string, string> _handler;
        private TcpListener _listener;

        public ServerService(string serverName, Func<string, string> handler)
        {
            _serverName = serverName;
            _handler = handler;
        }

        public void Start()
        {
            _listener = new TcpListener(IPAddress.Loopback, 0);
            _listener.Start();
            var portFile = Wire.PortFile(_serverName);
            Directory.CreateDirectory(Path.GetDirectoryName(portFile));
            File.WriteAllText(portFile, ((IPEndPoint)_listener.LocalEndpoint).Port.ToString());
            var listener = _listener;
            new Thread(() => Accept(listener)) { IsBackground = true, Name = _serverName }.Start();
        }

        public void Stop()
        {
            File.Delete(Wire.PortFile(_serverName));
            _listener?.Stop();
            lock (_clients)
            {
                foreach (var client in _clients) client.BaseStream.Close();
                _clients.Clear();
            }
        }

        public void Notify(string message)
        {
            lock (_clients)
            {
                foreach (var client in _clients.ToArray())
                {
                    try
                    {
                        Wire.Write(client, Wire.Notify, 0, message);
                    }
                    catch (Exception)
                    {
                        _clients.Remove(client);
                    }
                }
            }
        }

        private void Accept(TcpListener listener)
        {
            try
            {
                while (true)
                {
                    var stream = listener.AcceptTcpClient().GetStream();
                    var writer = new BinaryWriter(stream);
                    lock (_clients) _clients.Add(writer);
                    new Thread(() => Serve(new BinaryReader(stream), writer)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
                // stopped
            }
        }

        private void Serve(BinaryReader reader, BinaryWriter writer)
        {
            try
            {
                while (true)
                {
                    var kind = reader.ReadByte();
                    var id = reader.ReadInt32();
                    var content = reader.ReadString();
                    if (kind != Wire.Request) continue;
                    Task.Run(() =>
                    {
                        try
                        {
                            Wire.Write(writer, Wire.Response, id, _handler(content));
                        }
                        catch (Exception e)
                        {
                            Log.Error($"{_serverName} 处理请求失败", e);
                        }
                    });
                }
            }
            catch (Exception)
            {
                lock (_clients) _clients.Remove(writer);
            }
        }
    }
}
