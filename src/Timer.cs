using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// On the scene object "Timer". Keeps the real time of the last pause (the offline catch-up in
/// Level01GlobalRules, BuildingsManager and UnlockManager counts from it), the total play time the
/// save stores, and runs the day clock ArtGlobals.CURRENT_TIME.
/// </summary>
public class Timer : MonoBehaviour
{
	public static Timer sInstance;

	// Set when the component is made, so a load message that comes before Awake is not undone.
	// DateTime.MinValue would make the offline seconds overflow.
	private DateTime mLastPausedTime = DateTime.Now;
	private float mPlayTimeOffset;
	private float mPlayTime;

	void Awake()
	{
		sInstance = this;
	}

	public DateTime LastPausedTime
	{
		get { return mLastPausedTime; }
	}

	/// <summary>
	/// Seconds played in all sessions: the loaded offset plus the frames run since.
	/// </summary>
	public float PlayTime
	{
		get { return mPlayTimeOffset + mPlayTime; }
	}

	public void SetLastPauesedTime(DateTime aTime)
	{
		mLastPausedTime = aTime;
	}

	/// <summary>
	/// The saved "_RealTime" string (LoadHandlerJS). One that does not parse keeps the old value.
	/// </summary>
	public void SetLastPauesedTime(string aTime)
	{
		DateTime parsed;
		if (DateTime.TryParse(aTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed))
		{
			mLastPausedTime = parsed;
		}
	}

	public void SetLoadedPlayTimeOffset(float aOffset)
	{
		mPlayTimeOffset = aOffset;
	}

	void Update()
	{
		mPlayTime += Time.deltaTime;

		// One clock unit a second of game time; past DAY_LENGTH a new day begins.
		ArtGlobals.CURRENT_TIME += Time.deltaTime;
		if (ArtGlobals.CURRENT_TIME >= ArtGlobals.DAY_LENGTH)
		{
			ArtGlobals.CURRENT_TIME = ArtGlobals.CURRENT_TIME % ArtGlobals.DAY_LENGTH;
		}
	}
}
