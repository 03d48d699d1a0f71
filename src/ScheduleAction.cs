/*
 * Pairs a target station node with an index and an added flag.
 */
using UnityEngine;

public class ScheduleAction
{
    public StationRailNode Target = null;
    public int Index = 0;
    public bool Added = false;
}
