/*
 * Keeps one process-wide connection to the MDA server over a ClientService and sends JSON requests
 * through it. Init must fix the client id first, and SetLogger should come before the first
 * GetInstance, which builds the single instance under a lock. Start drops and reopens the link. A
 * failed Start, or a server state change away from Connected, arms a 3-second timer whose handler
 * retries Start, unless Stop has set _isStopped. Request connects on demand, serializes the
 * request to JSON, re-encodes it and deserializes the reply, while server pushes come back through
 * OnNotify as NotifyReceived events.
 */
using System;
using System.Threading.Tasks;
using System.Timers;
using JetBrains.Annotations;
using Cvte.IO;
using SOLLEVO.MDA.Communication.MdaMessage;
using SOLLEVO.MDA.Communication.Utils;
using SOLLEVO.WCF.Framework;
using SOLLEVO.WCF.Network;
using Newtonsoft.Json;

namespace SOLLEVO.MDA.Communication.MdaClient
{
    public class MdaClient
    {
        /// <summary>
        /// 服务器名称
        /// </summary>
        private const string MdaServerName = "com.cvte.sollevo.mdaserver";

        /// <summary>
        /// 用于多线程初始化时锁定当前资源
        /// </summary>
        private static readonly object SingleLock = new object();

        /// <summary>
        /// 日志输出方法
        /// </summary>
        private static Logger _logger;

        /// <summary>
        /// MdaClient 实例
        /// </summary>
        private static MdaClient _mdaClient;

        /// <summary>
        /// 用于与 MdaServer 的 WCF 通信
        /// </summary>
        private readonly ClientService _clientService;

        /// <summary>
        /// 重连计时器
        /// </summary>
        private readonly Timer _reconnectTimer;

        /// <summary>
        /// 保存最后一次的 MdaServer 状态
        /// </summary>
        private ServiceState _lastServiceState;

        /// <summary>
        /// Set by Stop and cleared by Start, so a state change after an explicit Stop does not
        /// start reconnecting
        /// </summary>
        private bool _isStopped;

        /// <summary>
        /// Held while a connect is checked again and made, so one caller's Start cannot tear down
        /// a link another caller has just opened
        /// </summary>
        private readonly object _startLock = new object();

        public static void Init([NotNull] string clientId)
        {
            if (string.IsNullOrEmpty(clientId)) throw new ArgumentException(nameof(clientId));
            // A second call throws even when it passes the same id, so the id stays fixed once
            // set.
            if (!string.IsNullOrEmpty(ClientId))
                throw new InvalidOperationException("MdaClient 已被初始化过，无法再次初始化，之前初始化的 ClientId 为：" + ClientId);

            ClientId = clientId;
        }

        public static void SetLogger([NotNull] Logger logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        [NotNull]
        public static MdaClient GetInstance()
        {
            if (string.IsNullOrEmpty(ClientId))
                throw new InvalidOperationException("必须先通过 MdaClient.Init 方法设置 ClientId……");

            // Double-checked locking: the outer test skips the lock once the instance exists, and
            // the inner one stops two threads that both saw null from building two clients.
            if (_mdaClient == null)
                lock (SingleLock)
                {
                    if (_mdaClient == null)
                        _mdaClient = new MdaClient(ClientId);
                }

            return _mdaClient;
        }

        private MdaClient([NotNull] string clientId)
        {
            if (clientId == null) throw new ArgumentNullException(nameof(clientId));

            // Only a logger set before the first GetInstance reaches InternalLog from here,
            // because the constructor runs once.
            if (_logger != null) InternalLog.SetLogger(_logger);

            // The service is keyed by the static ClientId, which GetInstance has already checked
            // is set.
            _clientService = new ClientService(ClientId);
            // Pushed messages arrive through OnNotify, and state changes go to
            // ClientServiceOnServerStateChanged, which arms the reconnect timer.
            _clientService.RegisterNotifier(OnNotify);
            _clientService.ServerStateChanged += ClientServiceOnServerStateChanged;

            // 3 * 1000 ms puts 3 seconds between a failure and the next retry. The timer is not
            // started here, so no retry runs until a Start fails or the link drops.
            _reconnectTimer = new Timer(3 * 1000);
            _reconnectTimer.Elapsed += ReconnectTimerOnElapsed;
        }

        public static string ClientId { get; private set; }

        public bool IsConnected => _clientService.State == ServiceState.Connected;

        /// <summary>
        /// 重连与 MdaServer 间的 Wcf 连接
        /// </summary>
        public void Start()
        {
            try
            {
                // Cleared first so that state changes seen during or after this connect can arm
                // the timer again.
                _isStopped = false;
                // Any existing link is torn down before the new one opens, so Start also serves as
                // a reconnect.
                _clientService.Stop(true);
                RecordCurrentServiceState();
                _clientService.Start(MdaServerName);
                RecordCurrentServiceState();
                // Reached only when the service started without throwing, so a pending retry is
                // cancelled.
                _reconnectTimer.Stop();

                ConnectStateChanged?.Invoke(this, true);
                Console.WriteLine("连接 MDA 服务器成功……");
                InternalLog.Logger.Info("连接 MDA 服务器成功……");
            }
            catch (Exception e)
            {
                // Any exception arms the timer, and its handler calls Start again about 3 seconds
                // later.
                _reconnectTimer.Start();
                Console.WriteLine($"连接 MDA 服务器失败：{e.Message}");
                InternalLog.Logger.Error($"连接 MDA 服务器失败：{e.Message}");
            }
        }

        public void Stop()
        {
            // Set before the service is stopped, so a state-change notice raised by that stop
            // finds the flag set and leaves the timer off.
            _isStopped = true;
            _reconnectTimer.Stop();
            _clientService.Stop(true);
            RecordCurrentServiceState();
        }

        public async Task<MdaResponse> Request(MdaRequest mdaRequest)
        {
            return await Request<MdaResponse>(mdaRequest);
        }

        public async Task<TResponse> Request<TResponse>(MdaRequest mdaRequest) where TResponse : MdaResponse
        {
            if (!IsConnected)
            {
                // This is the same lock the timer handler uses, and IsConnected is checked again
                // inside it, so a caller that waited sees the link another caller opened. Start
                // signals failure only by arming the timer, not by throwing, so execution reaches
                // the send below either way.
                lock (_startLock)
                    if (!IsConnected) Start();
            }

            var messageHeader = new RequestMessageHeader(MdaServerName, 5000);
            // The request is serialized with Json.NET, then re-encoded through EncodeUtil from
            // UTF-16 bytes to UTF-8 bytes and back to a string.
            var requestMessage = new RequestMessage(messageHeader, EncodeUtil.ConvertUnicodeToUtf8(JsonConvert.SerializeObject(mdaRequest)));
            // The reply content goes through the reverse conversion, then is deserialized into
            // TResponse through MdaResponse's JSON constructor.
            return JsonConvert.DeserializeObject<TResponse>(EncodeUtil.ConvertUtf8ToUnicode((await _clientService.RequestAsync(requestMessage)).Content));
        }

        public event EventHandler<bool> ConnectStateChanged;

        public event EventHandler<MdaJsonNotify> NotifyReceived;

        /// <summary>
        /// 记录 MdaServer 当前连接状态
        /// </summary>
        private void RecordCurrentServiceState()
        {
            _lastServiceState = _clientService.State;
        }

        /// <summary>
        /// 计时器回调事件处理器
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ReconnectTimerOnElapsed(object sender, ElapsedEventArgs e)
        {
            // Elapsed runs on a thread-pool thread. Disabling the timer first gives one attempt
            // per arming, and Start's catch re-arms it, which yields a retry about every 3 seconds
            // until one succeeds.
            _reconnectTimer.Enabled = false;
            if (IsConnected)
            {
                return;
            }

            Console.WriteLine("尝试重新连接 MDA 服务器……");
            InternalLog.Logger.Info("尝试重新连接 MDA 服务器……");

            lock (_startLock)
                if (!IsConnected) Start();
        }

        private void OnNotify(string serverName, string utf8Message)
        {
            // The server sends UTF-8 text, which is converted and then built into an MdaJsonNotify
            // through its JSON constructor.
            var jsonNotify = JsonConvert.DeserializeObject<MdaJsonNotify>(EncodeUtil.ConvertUtf8ToUnicode(utf8Message));
            NotifyReceived?.Invoke(this, jsonNotify);
        }

        private void ClientServiceOnServerStateChanged(object sender, ServiceState serviceState)
        {
            Console.WriteLine($"MdaServer State Changed: {serviceState}");

            // Only non-Connected states act here, since Start raises ConnectStateChanged(true)
            // itself. Example: Start succeeds and records a state other than Running, then the
            // link drops. The service reports the new state, the client raises
            // ConnectStateChanged(false), and it arms the timer.
            if (serviceState != ServiceState.Connected)
            {
                // MdaServer 内部会不断尝试重启运行，如果 _lastServiceState 为 Running，则认为是 MdaServer 重启过
                // 若不是由于 MdaServer 重启导致未连接，这里就激发 ConnectStateChanged 事件
                if (_lastServiceState != ServiceState.Running)
                {
                    ConnectStateChanged?.Invoke(this, false);
                    Console.WriteLine("与 MDA 服务器断开连接……");
                    InternalLog.Logger.Warn("与 MDA 服务器断开连接……");
                }

                // 无论是否是被动断开的，只要不连接且未被 Stop，就启动定时器尝试重连
                if (!_isStopped) _reconnectTimer.Start();
            }
        }
    }
}
