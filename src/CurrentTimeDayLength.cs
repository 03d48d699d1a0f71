/*
 * Holds a current time and a day length, set once in the constructor and exposed through read-only
 * properties.
 */
using UnityEngine;

public class CurrentTimeDayLength
{


    private float _currentTime;
    private float _dayLength;

    public CurrentTimeDayLength(float currentTime, float dayLength)
    {
        _currentTime = currentTime;
        _dayLength = dayLength;
    }

    public float CurrentTime
    {
        get { return _currentTime; }
    }

    public float DayLength
    {
        get { return _dayLength; }
    }
}
