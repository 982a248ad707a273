/*
 * Declares a single method that closes a window on demand.
 */
namespace HardwareInfo.Api.Interface
{
    public interface ISp20DynamicWindow
    {
        void DynamicCloseWindow();
    }
}
