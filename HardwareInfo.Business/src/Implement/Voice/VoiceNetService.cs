/*
 * Posts encoded speech to the voice server and returns the recognised text, or the string
 * ErrorHttp on any failure. Two DispatcherTask instances act as a watchdog. A post restarts
 * _serverLostTask unless either task has started, and a usable reply stops it. If OnServerLost
 * runs, it raises ServerLost and starts _hasLostTask, which blocks further restarts until
 * OnHasLost stops it.
 */
using System;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Cvte.IO;
using Cvte.Net.WebServices;
using Cvte.Windows.Threading;

namespace HardwareInfo.Business.Implement.Voice
{
  internal class VoiceNetService : WebService
  {
    private readonly DispatcherTask _serverLostTask;
    private readonly DispatcherTask _hasLostTask;
    public EventHandler ServerLost;

    public VoiceNetService()
    {
      _serverLostTask = new DispatcherTask(2000, OnServerLost);
      _hasLostTask = new DispatcherTask(5000, OnHasLost);
      try
      {
        // Host and port come from the app settings; a fixed host is used if reading them throws.
        Host = ConfigurationManager.AppSettings["Host"] + ":" + ConfigurationManager.AppSettings["Port"];
      }
      catch
      {
        Host = "voice-service.example:9023";
      }
    }

    [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Cvte.IO.Log.Info(System.String)")]
    [SuppressMessage("Microsoft.Design", "CA1031:Do Not Catch General Exception Types")]
    public async Task<string> HttpPostWebService(byte[] data, int packageId, byte[] userId, int timeStamp)
    {
      var httpRequest = new VoiceHttpRequest
      {
        PackageId = packageId,
        UserId = userId,
        TimeStamp = timeStamp,
        Length = data.Length,
        Data = data
      };
      // The len query value is the whole serialised body, header included, not just the audio.
      var len = httpRequest.GetRequestData().Length;
      httpRequest.Url = "/speech?version=1&len=" + len;
      try
      {
        if (!_hasLostTask.HasStarted && !_serverLostTask.HasStarted) _serverLostTask.Restart();

        var result = string.Empty;
        var jsonResponse = await PostAsync<VoiceJsonResponse>(httpRequest);
        // A Result list shorter than ResNum throws here and ends in the catch as ErrorHttp.
        for (var i = 0; i < jsonResponse.ResNum; i++)
        {
          result += jsonResponse.Result[i];
        }
        // An err_no means the server reported an error; ResNum still at -1 means the response
        // could not be parsed.
        if (jsonResponse.ErrNo > -1 || jsonResponse.ResNum == -1)
        {
          Log.Info($"未得到服务器响应结果，错误码为：{jsonResponse.ErrNo}");
          return "ErrorHttp";
        }
        // Only a usable reply stops the watchdog.
        _serverLostTask.Stop();
        return result;
      }
      catch (Exception)
      {
        Log.Info("访问服务器出现异常");
        return "ErrorHttp";
      }
    }

    private void OnServerLost()
    {
      ServerLost.Invoke(this, EventArgs.Empty);
      _hasLostTask.Start();
      _serverLostTask.Stop();
    }

    private void OnHasLost()
    {
      _hasLostTask.Stop();
    }

  }
}
