/*
 * Answers the GetList method by returning the global manager's HID list, ignoring the method name
 * and content.
 */
namespace HardwareInfo.Business.Protocols
{
    class GetListOperation : OperationBase
    {
        public override (string, string) InterExecute(string method, string content)
        {
            Cvte.IO.Log.Info("GetListOperation的内部执行");

            return Business.Manager.GlobalManager.GetHidList();
        }

    }
}
