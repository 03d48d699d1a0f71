// Stand-in for the app's Java helper AppHelper (called by src/Native.cs through AndroidJavaClass): device settings with fixed plain answers.
using System;
using System.Diagnostics;
using System.Globalization;

namespace AndroidStandIns
{
    public static class AppHelper
    {
        static readonly string bootTime = Process.GetCurrentProcess().StartTime.ToString("s", CultureInfo.InvariantCulture);
        static string screenLockMode = "true";
        static bool shopMode;

        /// <summary>Store review and developer site pages: nothing to open here.</summary>
        public static void goReview() { }
        public static void goDeveloperSite() { }

        /// <summary>"true" or "false", as last set; "true" until set.</summary>
        public static string getScreenLockMode() { return screenLockMode; }
        public static void setScreenLockMode(string mode) { screenLockMode = mode; }

        /// <summary>0: the sound is resumed.</summary>
        public static int getSoundResume() { return 0; }

        /// <summary>0: ads are not removed.</summary>
        public static int isAdsRemoved() { return 0; }

        /// <summary>Whether the shop menu is showing (the Java side hides its own menu meanwhile).</summary>
        public static void setShopMode(bool flag) { shopMode = flag; }
        public static bool ShopMode { get { return shopMode; } }

        /// <summary>1: the daily present is enabled.</summary>
        public static int isDailyPresentEnable() { return 1; }

        /// <summary>The process start time, in a form DateTime.Parse reads.</summary>
        public static string getApplicationBootTime() { return bootTime; }

        /// <summary>Quit request and age check of one store's build: nothing to do here.</summary>
        public static void quit() { }
        public static void agecheck() { }
    }
}
