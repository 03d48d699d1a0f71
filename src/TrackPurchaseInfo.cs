/*
 * Plain data: a track length and its list of points.
 */
using System.Collections.Generic;
using UnityEngine;

public class TrackPurchaseInfo
{
    public float length;
    public List<Vector3> points;
}
