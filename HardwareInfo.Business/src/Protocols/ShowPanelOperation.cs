/*
 * Opens the instruction or help window that matches a device-id string passed as content, then
 * always answers OK with empty content.
 */
using HardwareInfo.Api.Interface;
using System.Windows;

namespace HardwareInfo.Business.Protocols
{
    class ShowPanelOperation : OperationBase
    {
        public override (string, string) InterExecute(string method, string content)
        {
            // Content that matches none of the three ids does nothing but still returns OK.
            switch (content)
            {
                case "VID_1FF7&PID_0F09":
                    Cvte.IO.Log.Info("外部请求弹出SP05说明书");
                    // Dispatcher.Invoke runs the call on the UI thread and blocks this thread
                    // until it finishes, so OK is returned only after the window call returns.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        Cvte.Composition.Container.Current.Get<IUIProvider>().ShowRepair();
                    });
                    break;
                case "VID_0610&PID_1000":
                    Cvte.IO.Log.Info("外部请求弹出SP06说明书");
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        Cvte.Composition.Container.Current.Get<IUIProvider>().ShowHint(true);
                    });
                    break;
                case "VID_1FF7&PID_0F43":
                    Cvte.IO.Log.Info("外部请求弹出SP20说明书");
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        Cvte.IO.Log.Info($"[InterExecute]里的Dispatcher.Invoke，即将调用ShowSp20_InstructionWindow");
                        Cvte.Composition.Container.Current.Get<IUIProvider>().ShowSp20_InstructionWindow(false);
                        Cvte.IO.Log.Info($"[InterExecute]里的Dispatcher.Invoke，ShowSp20_InstructionWindow调用结束");
                    });
                    break;
                default:
                    break;
            }
            Cvte.IO.Log.Info("外部请求处理结束，返回OK");
            return ("OK", string.Empty);
        }
    }
}
