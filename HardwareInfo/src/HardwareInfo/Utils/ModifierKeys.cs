/*
 * Combinable flag bits for modifier keys; Alt | Shift gives 0x0005.
 */
using System;
using System.Windows.Input;
using System.Windows.Interop;

namespace HardwareInfo.Utils
{
    [Flags]
    public enum ModifierKeys : uint
    {
        Alt = 0x0001,
        Control = 0x0002,
        Shift = 0x0004,
        Win = 0x0008
    }
}
