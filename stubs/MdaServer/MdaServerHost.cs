// Stand-in for the MDA server: listens as com.cvte.sollevo.mdaserver through the WCF stand-in and
// answers MdaRequest JSON with MdaResponse JSON. RemoteWakeUpMdaService keeps the wake-on-LAN
// state: GetWolState returns it, SetWolState(bool) stores it and notifies every client.
using System;
using System.Threading;
using Newtonsoft.Json;
using SOLLEVO.MDA.Communication.MdaMessage;
using SOLLEVO.WCF.Network;

namespace MdaServer
{
    public class MdaServerHost
    {
        public const string ServerName = "com.cvte.sollevo.mdaserver";
        private const string WakeUpService = "RemoteWakeUpMdaService";
        private readonly ServerService _server;
        private bool _wolState;

        public MdaServerHost()
        {
            _server = new ServerService(ServerName, HandleRequest);
        }

        public void Start() => _server.Start();

        public void Stop() => _server.Stop();

        private string HandleRequest(string content)
        {
            MdaRequest request;
            try
            {
                request = JsonConvert.DeserializeObject<MdaRequest>(content);
            }
            catch (Exception e)
            {
                return Respond(MdaReturnCode.BadRequest, e.Message);
            }

            if (request == null) return Respond(MdaReturnCode.BadRequest, "Empty request");
            if (request.ServiceName != WakeUpService) return Respond(MdaReturnCode.MdaServiceNotFound, $"No service {request.ServiceName}");
            switch (request.MethodName)
            {
                case "GetWolState":
                    return Respond(MdaReturnCode.Ok, "OK", _wolState);
                case "SetWolState":
                    if (request.ArgumentList.Count != 1 || !(request.ArgumentList[0] is bool state))
                        return Respond(MdaReturnCode.BadRequest, "SetWolState takes one bool");
                    _wolState = state;
                    _server.Notify(JsonConvert.SerializeObject(new MdaJsonNotify(WakeUpService, "WolStateChanged", state)));
                    return Respond(MdaReturnCode.Ok, "OK", state);
                default:
                    return Respond(MdaReturnCode.MdaMethodNotFound, $"No method {request.MethodName}");
            }
        }

        private static string Respond(MdaReturnCode code, string message, object returnValue = null) =>
            JsonConvert.SerializeObject(new MdaResponse(code, message, returnValue));

        public static void Main()
        {
            var host = new MdaServerHost();
            host.Start();
            Console.CancelKeyPress += (s, e) => host.Stop();
            Console.WriteLine($"MDA server stand-in listening as {ServerName}; Ctrl+C stops it.");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
