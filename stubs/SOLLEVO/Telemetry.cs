// Stand-in for the SOLLEVO telemetry libraries (InfoCollection, AppUtility): each reported event
// is written to the log.
using Cvte.IO;

namespace SOLLEVO.InfoCollection
{
    public static class Info
    {
        public static void ReportEvent(string eventId) => Log.Info($"[Report] {eventId}");
    }
}

namespace AppUtility
{
    public static class Report
    {
        public static void ReportEvent(string eventName, string key, string value) => Log.Info($"[Report] {eventName} {key}={value}");
    }

    /// <summary>How a window was closed.</summary>
    public enum WindowCloseWay
    {
        Place,
        Click,
        KeyPoad,
        Blank,
        Time
    }
}
