/*
 * Declares the kernel32 calls used to talk to the XianShiPen driver: CreateFile opens it,
 * DeviceIoControl sends control codes, events and WaitForSingleObject wait for replies, and
 * handles are then closed. CreateFile returns its handle as an int while events use IntPtr, hence
 * the two CloseHandle overloads. CTL_CODE packs the four fields of a control code, and
 * CallbackInfo is the sequential struct for a key record the driver returns.
 */
using System;
using System.Runtime.InteropServices;

namespace XianShiPenDemo
{
    /// <summary>
    /// 现时笔驱动通讯用到的 kernel32 接口
    /// </summary>
    public static class Win32Methods
    {
        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error report why a call failed. An invalid handle
        /// from CreateFile shows as -1 in this int form.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern int CreateFile(string lpFileName, int dwDesiredAccess, int dwShareMode,
            IntPtr lpSecurityAttributes, int dwCreationDisposition, int dwFlagsAndAttributes, int hTemplateFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr CreateEvent(IntPtr lpEventAttributes, bool bManualReset, bool bInitialState, string lpName);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool DeviceIoControl(int hDevice, int dwIoControlCode, IntPtr lpInBuffer, int nInBufferSize,
            IntPtr lpOutBuffer, int nOutBufferSize, ref uint lpBytesReturned, IntPtr lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern uint WaitForSingleObject(IntPtr hHandle, uint dwMilliseconds);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(int hObject);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr hObject);

        [DllImport("kernel32.dll")]
        public static extern int FormatMessage(int dwFlags, ref IntPtr lpSource, int dwMessageId, int dwLanguageId,
            ref string lpBuffer, int nSize, ref IntPtr arguments);

        /// <summary>
        /// 按 Windows 的 CTL_CODE 宏计算 IO 控制码
        /// </summary>
        public static int CTL_CODE(int deviceType, int function, int method, int access)
        {
            // Example: deviceType 0x22, function 0x800, method 0 and access 0 give 0x220000 |
            // 0x2000 = 0x222000. A deviceType of 0x8000 or more reaches the sign bit and gives a
            // negative int with the same bit pattern.
            return (deviceType << 16) | (access << 14) | (function << 2) | method;
        }
    }

    /// <summary>
    /// 驱动回传的一条按键记录
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CallbackInfo
    {
        /// <summary>
        /// Sequential layout keeps field order for marshaling, so this 4-byte struct must match the
        /// record the driver writes.
        /// </summary>
        public int KeyType;
    }
}
