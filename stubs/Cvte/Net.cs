// Stand-in for the Cvte HTTP helpers: a request serializes itself, WebService posts it to
// http://{Host}{Url} and hands the response body to the response type's parser.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Cvte.Net.Http;

namespace Cvte.Net.Http
{
    public enum RequestMethods
    {
        Get,
        Post
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class RequestAttribute : Attribute
    {
        public RequestAttribute(string path, RequestMethods method)
        {
            Path = path;
            Method = method;
        }

        public string Path { get; }

        public RequestMethods Method { get; }
    }

    public class HttpRequest
    {
        public string Url { get; set; }

        public virtual byte[] GetRequestData() => new byte[0];
    }

    public class JsonResponse
    {
        protected internal virtual void ParseHtml(string html)
        {
        }
    }
}

namespace Cvte.Net.WebServices
{
    public class WebService
    {
        public string Host { get; set; }

        /// <summary>A transport failure throws to the caller.</summary>
        public async Task<T> PostAsync<T>(HttpRequest request) where T : JsonResponse, new()
        {
            var data = request.GetRequestData();
            var web = WebRequest.CreateHttp($"http://{Host}{request.Url}");
            web.Method = "POST";
            web.ContentType = "application/octet-stream";
            using (var stream = await web.GetRequestStreamAsync())
            {
                await stream.WriteAsync(data, 0, data.Length);
            }

            using (var response = await web.GetResponseAsync())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                var result = new T();
                result.ParseHtml(await reader.ReadToEndAsync());
                return result;
            }
        }
    }
}
