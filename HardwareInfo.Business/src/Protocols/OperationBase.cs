/*
 * Base for protocol operations: Execute validates the request, runs the subclass's InterExecute
 * and wraps the returned message and content pair into a JSON ResponseProtocol.
 */
using HardwareInfo.Utils;
using System;

namespace HardwareInfo.Business.Protocols
{
    public abstract class OperationBase
    {
        public abstract (string, string) InterExecute(string method, string content);
        public string Execute(RequestProtocol request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }
            if (string.IsNullOrEmpty(request.MethodName))
            {
                throw new ArgumentNullException("MethodName");
            }
            var result = InterExecute(request.MethodName, request.Content);
            // ReturnCode is always 200; a subclass reports its outcome only through the message
            // and content.
            var response = new ResponseProtocol
            {
                ReturnCode = 200,
                Message = result.Item1,
                Content = result.Item2,
            };
            Cvte.IO.Log.Info(string.Format("操作执行结果：{0},信息：{1},参数：{2}", response.ReturnCode, response.Message, response.Content));
            return Serializer.ToJson(response);
        }

    }
}
