/*
 * Connects to the device at the fixed path HidName and turns its key reports into GetKey events.
 * The constructor starts a long-running task that retries opening the device once a second. Once
 * the device is open, an event handle is registered with the driver through one control code; the
 * loop then waits on that event and fetches a CallbackInfo through a second control code each time
 * it is signalled. Both handles are closed when the loop ends, and Win32 failures are logged with
 * their system message.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Cvte.IO;
using XianShiPenDemo;

namespace HardwareInfo.Business
{
    /// <summary>
    /// 现时笔插上自动识别类
    /// </summary>
    public class XianShiPenDetect
    {
        /// <summary>
        /// 现时笔的按键事件
        /// </summary>
        public event EventHandler<int>? GetKey;

        private const string HidName = @"\\.\devPenfilterlp";

        public XianShiPenDetect()
        {
            // GetKey is invoked null-conditionally, so a handler attached after construction
            // receives only the keys read after it attaches.
            Init();
        }

        /// <summary>
        /// 初始化
        /// </summary>
        private void Init()
        {
            //在线程里通讯,不阻塞调用方
            Task.Factory.StartNew(() =>
            {
                //直到打开 usb hid 的文件句柄
                while (!OpenXianShiPen()) Thread.Sleep(1000);
            }, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// 利用IO的通讯方式打开HID设备
        /// </summary>
        /// <returns></returns>
        private bool OpenXianShiPen()
        {
            // The handle is read as an int; 0 and -1 are treated as failure.
            if (!TryCreateFile(out int fileHandle))
            {
                // Returning false makes the retry loop sleep one second and try again.
                return false;
            }

            IntPtr eventHandle = IntPtr.Zero;
            try
            {
                //声明IO控制码
                int ioctlReadFile = Win32Methods.CTL_CODE(0x22, 0x801, 0, 0);

                //创建NTKernel事件
                eventHandle = Win32Methods.CreateEvent(IntPtr.Zero, false, false, null);
                // The event is auto-reset and starts unsignalled, so each wait below consumes
                // exactly one signal from the driver.
                if (eventHandle == IntPtr.Zero)
                {
                    LogMessage("CreateEvent");
                    return false;
                }

                //通过 usb hid 句柄和产生的事件提示连接IO.当且仅当当前句柄对应的线程退出的时候，句柄才会关闭
                // Reached only after the read loop ends; returning true stops the retry loop even
                // if the device dropped out.
                return TryToConnectIoControl(fileHandle, eventHandle, ioctlReadFile);
            }
            finally
            {
                //关闭句柄
                Win32Methods.CloseHandle(fileHandle);
                // Both handles are closed on every exit path, including when CreateEvent fails.
                Win32Methods.CloseHandle(eventHandle);
            }
        }

        /// <summary>
        /// Blocks for as long as the connection lasts. It hands the event handle to the driver
        /// once, then, while the wait returns 0, reads one CallbackInfo per signal and raises
        /// GetKey with its KeyType. When the wait returns anything else, the loop ends and true is
        /// returned.
        /// </summary>
        private bool TryToConnectIoControl(int fileHandle, IntPtr myEventHandle, int ioctlReadFile)
        {
            //声明内存地址 IntPtr 为事件
            IntPtr addressOfMyEventHandle =
                Marshal.AllocHGlobal(Marshal.SizeOf(myEventHandle)); //为事件分配IntPtr.Size大小的内存空间
            // The driver receives the event handle by value, in an input buffer the size of an
            // IntPtr.
            Marshal.WriteIntPtr(addressOfMyEventHandle, myEventHandle); //事件指针写入这个内存地址中

            //向底层发送事件激活指令
            uint dwBytesReturned = 0;
            if (!Win32Methods.DeviceIoControl(fileHandle, ioctlReadFile, addressOfMyEventHandle,
                Marshal.SizeOf(myEventHandle), IntPtr.Zero, 0, ref dwBytesReturned, IntPtr.Zero))
            {
                LogMessage("First DeviceIoControl");
                Marshal.FreeHGlobal(addressOfMyEventHandle);
                return false;
            }

            //释放预备线程的注册事件用的内存
            Marshal.FreeHGlobal(addressOfMyEventHandle);
            // The registration buffer is freed before this loop. uint.MaxValue is the infinite
            // timeout, so the thread sleeps until the driver signals, and a result of 0 means the
            // event was signalled.
            while (Win32Methods.WaitForSingleObject(myEventHandle, uint.MaxValue) == 0)
            {
                int ioctlGetData = Win32Methods.CTL_CODE(0x22, 0x800, 0, 0);
                IntPtr eventHandleBuffer = Marshal.AllocHGlobal(Marshal.SizeOf(myEventHandle));
                Marshal.WriteIntPtr(eventHandleBuffer, myEventHandle);
                CallbackInfo callbackInfo = new CallbackInfo();
                //开辟内存获取参数信息
                IntPtr callbackInfoPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CallbackInfo)));
                bool dataResult = Win32Methods.DeviceIoControl(fileHandle, ioctlGetData, IntPtr.Zero, 0, callbackInfoPtr,
                    Marshal.SizeOf(callbackInfo), ref dwBytesReturned, IntPtr.Zero);
                Marshal.FreeHGlobal(eventHandleBuffer);
                // A failed read is logged, and the loop goes on to wait for the next signal
                // instead of stopping.
                if (dataResult)
                {
                    CallbackInfo callback =
                        (CallbackInfo) Marshal.PtrToStructure(callbackInfoPtr, typeof(CallbackInfo));
                    Log.Info($"收到的键值为:{callback.KeyType}");
                    // Handlers run on this background thread, with a new object as sender; UI work
                    // has to be marshalled by the handler.
                    GetKey?.Invoke(new object(), callback.KeyType);
                }
                else
                {
                    LogMessage("DeviceIoControlWhile");
                }

                Marshal.FreeHGlobal(callbackInfoPtr);
            }

            return true;
        }

        /// <summary>
        /// 尝试创建文件
        /// </summary>
        /// <param name="fileHandle"></param>
        /// <returns></returns>
        private bool TryCreateFile(out int fileHandle)
        {
            // Opening with no sharing means a second opener fails while this handle is held, which
            // sends that caller back into its retry loop.
            fileHandle = Win32Methods.CreateFile(HidName,
                unchecked((int) 0xC0000000), //可读写
                0, //不共享
                IntPtr.Zero,
                3, //必须有设备存在
                0x80, //普通文件属性
                0);
            // Failure is reported as -1 (INVALID_HANDLE_VALUE); 0 is not a usable handle either.
            if (fileHandle == 0 || fileHandle == -1)
            {
                LogMessage("CreateFile");
                return false;
            }

            return true;
        }

        /// <summary>
        /// 记录系统操作日志
        /// </summary>
        /// <param name="eventKey"></param>
        private void LogMessage(string eventKey)
        {
            // This has to run right after the failing call, before another Win32 call can replace
            // the last error; a code of 0 is logged as success.
            int errorCode = Marshal.GetLastWin32Error();
            string errorMessage = GetSysErrMsg(errorCode);
            if (errorCode != 0)
            {
                Log.Error($"{eventKey},ErrorCode:{errorCode},ErrorMessage:{errorMessage}");
            }
            else
            {
                Log.Info($"{eventKey},操作成功");
            }
        }

        /// <summary>
        /// 获取系统错误信息
        /// </summary>
        /// <param name="errCode"></param>
        /// <returns></returns>
        private string GetSysErrMsg(int errCode)
        {
            IntPtr tempptr = IntPtr.Zero;
            string message = null;
            Win32Methods.FormatMessage(0x1300, ref tempptr, errCode, 0, ref message, 255, ref tempptr);
            return message;
        }
    }
}
