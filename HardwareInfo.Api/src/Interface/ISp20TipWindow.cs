namespace HardwareInfo.Api.Interface
{
    /// <summary>
    /// Marks the SP20 tip windows, which WindowUtil.TryCloseAllSp20TipWindow closes together.
    /// </summary>
    public interface ISp20TipWindow
    {
    }
}
