/*
 * Creates one global keyboard and mouse hook the first time the class is used and shares it
 * through GlobalHook.
 */
using System.Windows;
using Gma.System.MouseKeyHook;
using Gma.System.MouseKeyHook.Implementation;

namespace HardwareInfo.Business
{
    public class SpHook
    {
        static SpHook()
        {
            GlobalHook = Hook.GlobalEvents();
        }

        public static IKeyboardMouseEvents GlobalHook { get;}
    }
}
