namespace SOLLEVO.MDA.Communication.MdaMessage
{
    /// <summary>
    /// 返回值
    /// </summary>
    public enum MdaReturnCode
    {
        /// <summary>
        /// 成功
        /// </summary>
        Ok = 200,

        /// <summary>
        /// 错误的请求
        /// </summary>
        BadRequest = 400,

        /// <summary>
        /// 禁止
        /// </summary>
        Forbidden = 403,

        /// <summary>
        /// 找不到对应的服务
        /// </summary>
        MdaServiceNotFound = 404,

        /// <summary>
        /// 找不到对应的方法
        /// </summary>
        MdaMethodNotFound = 405,

        /// <summary>
        /// MDA 服务器内部错误
        /// </summary>
        MdaServerInternalError = 500,

        /// <summary>
        /// MDA 业务错误
        /// </summary>
        MdaServiceError = 502,

        /// <summary>
        /// MDA 服务不可用
        /// </summary>
        MdaServiceUnavailable = 503,

        /// <summary>
        /// 不支持的 MDA 设备
        /// </summary>
        NoSupportMdaDevice = 10000
    }
}
