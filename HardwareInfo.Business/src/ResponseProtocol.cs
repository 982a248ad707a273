/*
 * Reply message sent between processes, carrying a numeric return code, a text message and a
 * string content. It does not derive from BaseProtocol, so it has no service type.
 */
using System.Runtime.Serialization;

namespace HardwareInfo.Business
{
    /// <summary>
    /// 响应协议
    /// <para>放在进程间传输的内容需要标记特性。重运行不重构建的两点原因：重构建的时间较长，运行结果与上一次不一致可能会导致满天都是bug。</para>
    /// <para>需要客户端和服务端是一致的才可以反序列化成功。重运行而不重构建会导致反序列化失败；卸载删除客户端之后再装服务端会导致反序列化失败。这两种情况都是不被容许的。
    /// </para>
    /// </summary>
    public class ResponseProtocol
    {
        [DataMember(Name = "returnCode")] public int ReturnCode { get; set; }

        [DataMember(Name = "message")] public string Message { get; set; }

        [DataMember(Name = "content")] public string Content { get; set; }
    }
}
