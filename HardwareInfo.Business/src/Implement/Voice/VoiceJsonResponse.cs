/*
 * Parses the speech server's JSON reply into a packet id plus either an error number or a list of
 * result strings; a parse failure is swallowed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Cvte.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace HardwareInfo.Business.Implement.Voice
{
  [Request("", RequestMethods.Post)]
  [DataContract]
  internal class VoiceJsonResponse : JsonResponse
  {
    [DataMember(Name = "packet_id")]
    public int PackageId { get; set; } = -1;

    [DataMember(Name = "err_no")]
    public int ErrNo { get; set; } = -1;

    [DataMember(Name = "res_no")]
    public int ResNum { get; set; } = -1;

    public List<string> Result = new List<string>();

    protected override void ParseHtml(string html)
    {
      try
      {
        var json = (JObject)JsonConvert.DeserializeObject(html);
        PackageId = (int)json["packet_id"];

        // When err_no is present the results are not read, so ResNum stays -1 and Result stays
        // empty.
        if (json.TryGetValue("err_no", out var token))
        {
          ErrNo = (int)token;
        }
        else
        {
          ResNum = (int)json["res_no"];
          var results = (JArray)json["result"];
          // Entry i is read from key result_i: res_no 2 with result
          // [{"result_0":"a"},{"result_1":"b"}] gives a, then b.
          for (var i = 0; i < ResNum; i++)
          {
            Result.Add(results[i]["result_" + i].ToString());
          }
        }
      }
      catch (Exception)
      {
        // ignored
      }
    }
  }
}
