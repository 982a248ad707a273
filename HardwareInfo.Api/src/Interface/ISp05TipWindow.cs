namespace HardwareInfo.Api.Interface
{
    /// <summary>
    /// Marks the SP05 tip windows, which WindowUtil.TryHideAllSp05TipWindow hides together.
    /// </summary>
    public interface ISp05TipWindow
    {
    }
}
