/*
 * Bezier waypoints expose a position plus left and right control points, each tagged with a side.
 */
using UnityEngine;

public enum BezierControlPointSide { None, Left, Right }
public interface IBezierControlPoint
{
    BezierControlPointSide Side { get; }
    Vector3 CurrentPosition { get; set; }
}

public interface IBezierWaypoint
{
    IBezierControlPoint LeftPoint { get; }
    IBezierControlPoint RightPoint { get; }

    Vector3 CurrentPosition { get; }
}
