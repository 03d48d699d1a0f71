// Stand-in for the app's Java helper BrinonoApiHelper (called by src/Native.cs): the invite service, which gives nothing here.
namespace AndroidStandIns
{
    public static class BrinonoApiHelper
    {
        /// <summary>No invite code.</summary>
        public static string RequestInviteCreate() { return null; }

        public static void StartInviteInput() { }
    }
}
