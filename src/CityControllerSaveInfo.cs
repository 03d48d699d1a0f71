/*
 * Holds a city's saved state: its size, station grid cell and station, controller position, six
 * traffic counts and its name. It is filled either straight from values or by parsing one
 * underscore-separated string. Every member is a read-only getter, so values are fixed after
 * construction.
 */
using UnityEngine;

public class CityControllerSaveInfo
{
    private Vector3 _cityControllerPosition;
    private int _citySize;
    private Vector3 _stationGridLocation;
    private Station _station;
    private int _peopleIn;
    private int _peopleOut;
    private int _raw;
    private int _tourismOut;
    private int _businessIn;
    private int _businessOut;
    private string _cityName;

    /// <summary>
    /// Stores every value as given, with no checks.
    /// </summary>
    public CityControllerSaveInfo(int citySize, Vector3 stationGridLocation, Station station, Vector3 cityControllerPosition, int peopleIn, int peopleOut, int raw, int tourismOut, int businessIn, int businessOut, string cityName)
    {
        _citySize = citySize;
        _stationGridLocation = stationGridLocation;
        _station = station;
        _cityControllerPosition = cityControllerPosition;
        _peopleIn = peopleIn;
        _peopleOut = peopleOut;
        _raw = raw;
        _tourismOut = tourismOut;
        _businessIn = businessIn;
        _businessOut = businessOut;
        _cityName = cityName;
    }

    /// <summary>
    /// Reads parts by position after splitting on '_': 0 is the size, 1 the station grid location,
    /// 2 the six counts, 4 the controller position and 5 the name. Part 3 is not read and Station
    /// stays null on this path. The string needs at least six parts or indexing throws, and a name
    /// containing '_' keeps only its text up to the first underscore.
    /// </summary>
    public CityControllerSaveInfo(string saveString)
    {
        string[] split = saveString.Split(new char[] { '_' });
        int parsed;
        // Text that fails int.TryParse leaves its field at 0 instead of throwing.
        bool willParse = int.TryParse(split[0], out parsed);
        if(willParse)_citySize = parsed;
        _stationGridLocation = StringParser.ParseVector3(split[1]);
        // Counts are ';'-separated in the order peopleIn, peopleOut, raw, tourismOut, businessIn,
        // businessOut. For example, "5;6;x;1;2;3" leaves raw at 0 and sets the rest as written.
        // Fewer than six entries makes indexing throw.
        string[] counts = split[2].Split(new char[] { ';' });
        willParse = int.TryParse(counts[0], out parsed);
        if (willParse) _peopleIn = parsed;
        willParse = int.TryParse(counts[1], out parsed);
        if (willParse) _peopleOut = parsed;
        willParse = int.TryParse(counts[2], out parsed);
        if (willParse) _raw = parsed;
        willParse = int.TryParse(counts[3], out parsed);
        if (willParse) _tourismOut = parsed;
        willParse = int.TryParse(counts[4], out parsed);
        if (willParse) _businessIn = parsed;
        willParse = int.TryParse(counts[5], out parsed);
        if (willParse) _businessOut = parsed;
        _cityControllerPosition = StringParser.ParseVector3(split[4]);
        _cityName = split[5];
    }

    public int PeopleIn
    {
        get
        {
            return _peopleIn;
        }
    }

    public int PeopleOut
    {
        get
        {
            return _peopleOut;
        }
    }

    public int Raw
    {
        get
        {
            return _raw;
        }
    }

    public int TourismOut
    {
        get
        {
            return _tourismOut;
        }
    }

    public int BusinessIn
    {
        get
        {
            return _businessIn;
        }
    }

    public int BusinessOut
    {
        get
        {
            return _businessOut;
        }
    }

    public Vector3 Position 
    { 
        get 
        { 
            return _cityControllerPosition; 
        } 
    }

    public int CitySize 
    { 
        get 
        { 
            return _citySize; 
        } 
    }

    public Vector3 StationGridLocation 
    { 
        get 
        { 
            return _stationGridLocation; 
        } 
    }

    public Station Station 
    {
         get 
        { 
            return _station; 
        } 
    }

    public string CityName 
    { 
        get 
        { 
            return _cityName; 
        } 
    }
}
