// Stand-in for the app's Java helper AnalyticsHelper (called by src/Native.TrackPageView): analytics, which do nothing here.
namespace AndroidStandIns
{
    public static class AnalyticsHelper
    {
        public static void trackPageView(string page) { }
    }
}
