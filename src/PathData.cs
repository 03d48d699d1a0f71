/*
 * Holds a computed path between two station nodes: a junction-to-node map, first node, route
 * stack, per-route direction flags and travel time.
 */
using System.Collections.Generic;

public class PathData
{
    public StationRailNode FromStation = null;
    public StationRailNode ToStation = null;

    public Dictionary<Junction, IRailNode> Path = null;
    public IRailNode PathFirstNode = null;
    public Stack<IRoute> Routes = null;
    public Dictionary<IRoute, bool> Directions = null;
    public float travelTime = 0.0f;
}
