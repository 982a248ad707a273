/*
 * Lists the codes a pen-slot report carries in its first byte.
 */
namespace HardwareInfo.Business.Consts
{
    public enum PickPenType
    {
        PickUpPenLeft = 0,
        PickUpPenRight = 1,
        ReplacePen = 2
    }
}
