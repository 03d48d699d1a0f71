/*
 * Every timeTickerThreshold seconds, pushes the shared ArtGlobals.CURRENT_TIME to the SaveHandler
 * found at Awake, and exposes that time and the day length to other code.
 */
using UnityEngine;

public class GlobalTimeHelper : MonoBehaviour
{
    public static GlobalTimeHelper sInstance;

    // Use this for initialization
    private void Awake()
    {
        sInstance = this;
        saveHandler = (SaveHandler)FindObjectOfType(typeof(SaveHandler));
    }

    public SaveHandler saveHandler;

    public float timeTicker;
    public float timeTickerThreshold;
    // Update is called once per frame
    private void Update()
    {
        timeTicker += Time.deltaTime;
        if (timeTicker > timeTickerThreshold)
        {
            // Resetting to zero drops any overshoot past the threshold, so each interval is
            // slightly longer than the threshold.
            timeTicker = 0;
            saveHandler.SetCurrentTime(ArtGlobals.CURRENT_TIME);
        }
    }

    public float GetGlobalTime()
    {
        return ArtGlobals.CURRENT_TIME;
    }

    public CurrentTimeDayLength GetGlobalTimeAndDayLength()
    {
        return new CurrentTimeDayLength(ArtGlobals.CURRENT_TIME, ArtGlobals.DAY_LENGTH);
    }

    private void SetCurrentTime(float time)
    {
        ArtGlobals.CURRENT_TIME = time;
    }
}
