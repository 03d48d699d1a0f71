/// <summary>
/// Build settings. They are constants, so no code path can change them while the game runs.
/// </summary>
public static class Property
{
	// Release build: Native calls reach the app's helpers, and shop purchases go through the store
	// (Native.RequestPurchase) instead of being granted by the game.
	public const bool release = true;

	// Page views are sent to the analytics helper.
	public const bool analytics = true;

	// Package name under which Native looks up the Java helper classes ("<id>.AppHelper", ...).
	public const string BundleIdentifier = "com.example.game";

	// Which store build this is. Native.applicationQuit and agecheck act only in build 2.
	public const int BundleIndex = 0;

	// A new save plays the opening, then the tutorial; the tutorial dialogs are shown.
	public const bool Tutorial = true;
	public const bool Opening = true;
	public const bool TutorialDialog = true;
}
