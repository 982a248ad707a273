/*
 * Answers requests from other processes under ServerName. Each incoming string is parsed as
 * RequestProtocol and routed by MethodName to an operation from OperationCollection, whose string
 * is returned. An unknown method gives a 404 response and any exception gives a 500 response
 * instead of propagating. Start creates the server and subscribes to string events on the
 * container's EventAggregator. OnEventPublished turns the "HidChanged" event, which
 * Sp05ReceiverMonitor publishes, into a Hid notification sent to clients. Stop unsubscribes before
 * stopping the server.
 */
using System;
using Cvte.Composition;
using Cvte.IO;
using HardwareInfo.Utils;
using SOLLEVO.WCF.Network;

namespace HardwareInfo.Business.Protocols
{
    /// <summary>
    /// 接收其他进程的 RequestProtocol 请求并回复 ResponseProtocol；设备变化时向所有客户端发送 NotifyProtocol
    /// </summary>
    public class RequestServer
    {
        public const string ServerName = "com.cvte.sollevo.hardwareinfo";
        private const string HidChanged = "HidChanged";
        private ServerService _server;
        private Cvte.EventAggregator _eventAggregator;

        public void Start()
        {
            _server = new ServerService(ServerName, HandleRequest);
            _server.Start();
            // With no aggregator registered, requests are still served but no notifications are
            // sent.
            _eventAggregator = Container.Current.Get<Cvte.EventAggregator>();
            _eventAggregator?.Subscribe<string>(OnEventPublished);
        }

        public void Stop()
        {
            _eventAggregator?.Unsubscribe<string>(OnEventPublished);
            _server?.Stop();
        }

        private static string HandleRequest(string content)
        {
            try
            {
                var request = content.ToObject<RequestProtocol>();
                // Content that parses to null becomes an empty method name, which is treated like
                // an unknown method and answered with 404.
                var operation = OperationCollection.FindOperation(request?.MethodName ?? string.Empty);
                if (operation == null)
                {
                    Log.Warn($"未知的外部请求：{request?.MethodName}");
                    return new ResponseProtocol { ReturnCode = 404, Message = $"Unknown method: {request?.MethodName}", Content = string.Empty }.ToJson();
                }

                return operation.Execute(request);
            }
            catch (Exception e)
            {
                Log.Error("处理外部请求失败", e);
                return new ResponseProtocol { ReturnCode = 500, Message = e.Message, Content = string.Empty }.ToJson();
            }
        }

        private void OnEventPublished(string eventName)
        {
            // Any other string event on the aggregator is ignored.
            if (eventName == HidChanged)
            {
                _server?.Notify(new NotifyProtocol { ServiceType = ServiceType.Hid, EventName = eventName }.ToJson());
            }
        }
    }
}
