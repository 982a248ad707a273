/*
 * Builds the program without WPF types. RegisterServices creates the logger and registers one
 * instance per service in Container.Current, and keeps the SP05 monitor in a static field for
 * StartDevices. InitializeModules passes the assembly holding SpXianShiModule to the container's
 * module loader. StartDevices starts the SP05 monitor, the SP20 device and the request server.
 * StopDevices stops them in reverse order and checks each for null, so it is harmless before any
 * start. RegisterServices must run before StartDevices, which uses _sp05Monitor without a null
 * check.
 */
using Cvte;
using Cvte.Composition;
using Cvte.IO;
using HardwareInfo.Api.Interface;
using HardwareInfo.Business;
using HardwareInfo.Business.Implement;
using HardwareInfo.Business.Implement.Voice;
using HardwareInfo.Business.Module;
using HardwareInfo.Business.Protocols;
using HardwareInfo.Business.Sp20;
using HardwareInfo.UI;
using HardwareInfo.Utils;

namespace HardwareInfo
{
    /// <summary>
    /// 注册程序的服务并启动设备；不依赖 WPF，由 App 在启动时调用
    /// </summary>
    public static class Bootstrapper
    {
        private static Sp05ReceiverMonitor _sp05Monitor;
        private static Sp20Device _sp20Device;
        private static RequestServer _requestServer;

        /// <summary>
        /// 把每个服务的唯一实例注册到 HardwareInfo.Api.Service 读取的容器
        /// </summary>
        public static void RegisterServices()
        {
            var container = Container.Current;
            var appPath = new AppPath("HardwareInfo");
            // Log.Current is set before any service is created, using the log folder from AppPath.
            Log.Current = new Logger(new LogInitInfo { IsUseConsoleLog = true, LogFolder = appPath.LogFolder });
            container.Register<IAppPath>(appPath);
            container.Register<IConfig>(new Config(appPath.AppConfig));
            // Made on first use: AppLife's Exit event is a WPF type, so registering stays free of WPF.
            container.Register<IAppLife>(() => new AppLife());
            container.Register<IStartArgsParser>(new StartArgsParser());
            // Registered under its own type, which is how RequestServer and Sp05ReceiverMonitor
            // fetch it with Get<Cvte.EventAggregator>.
            container.Register(new EventAggregator());
            _sp05Monitor = new Sp05ReceiverMonitor();
            // The same instance is stored in _sp05Monitor and served as ISp05Monitor, so the
            // container's users and StartDevices act on one monitor.
            container.Register<ISp05Monitor>(_sp05Monitor);
            container.Register<IUIProvider>(new UIProvider());
            container.Register<IVoiceRecognizer>(new VoiceRecognizer());
        }

        public static void InitializeModules()
        {
            Container.Current.InitializeModules(typeof(SpXianShiModule).Assembly);
        }

        /// <summary>
        /// 启动 SP05 接收器、SP20 笔槽的监听和外部请求服务
        /// </summary>
        public static void StartDevices()
        {
            _sp05Monitor.Start();
            _sp20Device = new Sp20Device();
            _sp20Device.Start();
            _requestServer = new RequestServer();
            _requestServer.Start();
        }

        public static void StopDevices()
        {
            // The request server stops first and unsubscribes, so the HidChanged events published
            // as receivers disconnect send no notifications.
            _requestServer?.Stop();
            _sp20Device?.Stop();
            _sp05Monitor?.Stop();
        }
    }
}
