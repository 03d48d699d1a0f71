/*
 * Wraps calls into Android helper classes whose names are the bundle identifier plus a helper
 * name, such as AppHelper or AnalyticsHelper. Every method first checks Property.release. When it
 * is false, no Java class is created and a fixed fallback is returned: true for getScreenLockMode,
 * IsAdsRemoved and IsDailyPresentEnable, 0 for getSoundResume, and null for RequestInviteCreate.
 * The only state is a flag recording whether the last boot-time request produced a parsed date.
 */
using UnityEngine;
using System;

/// <summary>
/// Provides a set of functions that manages with sharing function
/// between platforms.
/// </summary>
/// <remarks>
/// If the platform is not correct, any method returns a valid
/// value as described in the each method.
/// </remarks>
public static class Native
{
	private static bool isNativeTimeReceived = false;

	/// <summary>
	/// Shows the indicator. Tells the system to display an
	/// indicator to prevent user operation while waiting for
	/// some response.
	/// </summary>
	public static void ShowIndicator() {
		if( !Property.release ){ return; }
	}
	
	/// <summary>
	/// Hides the indicator.  Tells the system to hide an
	/// indicator.
	/// </summary>
	public static void HideIndicator() {
		if( !Property.release ){ return; }
	}
	
	public static void RequestPurchase( int index ){
		if( !Property.release ){ return; }
		// A new AndroidJavaClass is created on each call; the purchase is identified only by the
		// index passed to requestMarket.
		AndroidJavaClass InAppBillingHelper = new AndroidJavaClass( Property.BundleIdentifier+".InAppBillingHelper" );
		InAppBillingHelper.CallStatic("requestMarket",index);
	}	
	
	public static void TrackPageView( string page ){
		if( !Property.release ){ return; }
		// Tracking also requires Property.analytics, on top of a release build.
		if( !Property.analytics ){ return; }
		
		AndroidJavaClass AnalyticsHelper = new AndroidJavaClass( Property.BundleIdentifier+".AnalyticsHelper" );
		AnalyticsHelper.CallStatic("trackPageView",page); //android
	}	
	
	public static void TrackLevelCount( int level ){
		// Builds a short path, e.g. level 3 is tracked as /L/3; the dance and prize variants use
		// /D/ and /P/.
		Native.TrackPageView( "/L/" + level );
	}	
	
	public static void TrackDanceCount( int dance ){
		Native.TrackPageView( "/D/" + dance );
	}	
	
	public static void TrackPrizeCount( int prize ){
		Native.TrackPageView( "/P/" + prize );
	}	
	
	public static void goReview(){
		if( !Property.release ){ return; }
		
		AndroidJavaClass AppHelper = new AndroidJavaClass( Property.BundleIdentifier+".AppHelper" );
		if( AppHelper != null ){
			AppHelper.CallStatic("goReview");
		}
	}
	
	public static void goDeveloperSite(){
		if( !Property.release ){ return; }
		
		AndroidJavaClass AppHelper = new AndroidJavaClass( Property.BundleIdentifier+".AppHelper" );
		if( AppHelper != null ){
			AppHelper.CallStatic("goDeveloperSite");
		}
	}

	public static bool getScreenLockMode()
	{
		if( !Property.release ){ return true; }

		bool ret = true;
		AndroidJavaClass AppHelper = new AndroidJavaClass( Property.BundleIdentifier+".AppHelper" );

		if( AppHelper != null ){
			string value = AppHelper.CallStatic<string>("getScreenLockMode");
			// Only the exact reply "true" gives true; any other string gives false.
			ret = value.Equals("true");
		}

		return ret;
	}

	/// <summary>
	/// The flag travels as the text "true" or "false", the same form getScreenLockMode compares
	/// against.
	/// </summary>
	public static void setScreenLockMode( bool flag ){
		if( !Property.release ){ return; }

		AndroidJavaClass AppHelper = new AndroidJavaClass( Property.BundleIdentifier+".AppHelper" );

		if( AppHelper != null ){
			AppHelper.CallStatic("setScreenLockMode", flag?"true":"false");
		}
	}

	public static int getSoundResume()
	{
		if( !Property.release ){ return 0; }
		
		AndroidJavaClass AppHelper = new AndroidJavaClass( Property.BundleIdentifier+".AppHelper" );
		if( AppHelper != null ){
			int ret = AppHelper.CallStatic<int>("getSoundResume");
			return ret;
		}
		
		return 0;
	}

	public static bool IsAdsRemoved(){
		if( !Property.release ){ return true; }

		AndroidJavaClass AppHelper = new AndroidJavaClass( Property.BundleIdentifier+".AppHelper" );

		if( AppHelper != null ){
			int ret = AppHelper.CallStatic<int>("isAdsRemoved");
			// The Java side answers with an int, and only 1 counts as removed.
			return ret == 1;
		}

		return false;
	}

	public static void SetShopMenuButton( bool flag ){
		if( !Property.release ){ return; }
		AndroidJavaClass AppHelper = new AndroidJavaClass( Property.BundleIdentifier+".AppHelper" );
		AppHelper.CallStatic("setShopMode", flag);
	}	

	public static bool IsDailyPresentEnable(){
		if( !Property.release ){ return true; }

		AndroidJavaClass AppHelper = new AndroidJavaClass( Property.BundleIdentifier+".AppHelper" );
		int ret = AppHelper.CallStatic<int>("isDailyPresentEnable");
		return ret == 1;
	}

	/// <summary>
	/// Reports the outcome of the most recent GetApplicationBootTime call, and is false before any
	/// call.
	/// </summary>
	public static bool IsNativeTimeReceived()
	{
		return isNativeTimeReceived;
	}
	/// <summary>
	/// Outside release builds, sets the flag true and returns MinValue. Otherwise the flag is
	/// cleared first and set only when the reply is non-empty and parses; every failure returns
	/// DateTime.MinValue with the flag false.
	/// </summary>
	public static DateTime GetApplicationBootTime(){
		if( !Property.release ){
			isNativeTimeReceived = true;
			return DateTime.MinValue;
		}

		AndroidJavaClass AppHelper = new AndroidJavaClass( Property.BundleIdentifier+".AppHelper" );
		string str = AppHelper.CallStatic<string>("getApplicationBootTime");

		isNativeTimeReceived = false;

		if(str != null && !str.Equals(string.Empty) ){
			try{
				DateTime time = DateTime.Parse(str);
				isNativeTimeReceived = true;

				return time;
			}catch(Exception e){
				return DateTime.MinValue;
			}
		}

		return DateTime.MinValue;
	}
	
	public static void applicationQuit() {
		if( !Property.release ){ return; }
		// Quit and the age check only run when Property.BundleIndex is 2.
		if( Property.BundleIndex != 2 ){ return; }
		AndroidJavaClass AppHelper = new AndroidJavaClass( Property.BundleIdentifier+".AppHelper" );
		AppHelper.CallStatic("quit");
	}	

	public static void agecheck() {
		if( !Property.release ){ return; }
		if( Property.BundleIndex != 2 ){ return; }
		AndroidJavaClass AppHelper = new AndroidJavaClass( Property.BundleIdentifier+".AppHelper" );
		AppHelper.CallStatic("agecheck");
	}

	public static string RequestInviteCreate() {
		if( !Property.release ){ return null; }

		AndroidJavaClass BrinonoApiHelper = new AndroidJavaClass( Property.BundleIdentifier+".BrinonoApiHelper" );
		return BrinonoApiHelper.CallStatic<string>("RequestInviteCreate");
	}

	public static void ShowInviteInput() {
		if( !Property.release ){ return; }

		AndroidJavaClass BrinonoApiHelper = new AndroidJavaClass( Property.BundleIdentifier+".BrinonoApiHelper" );
		BrinonoApiHelper.CallStatic("StartInviteInput");
	}
}
