/*
 * Serializable settings for a placeable route type, covering name, key, unlock and placement
 * costs, and a preview object with default position and scale.
 */
using System;
using UnityEngine;

[Serializable]
public class RouteInfo
{
    public string Name;
    public string Key;
    public int UnlockCost = 0;
    public int UnlockTime = 0;
    public GameObject Preview = null;
    public int CostToPlace = 0;
    public Vector3 PreviewPosition = new Vector3(-100.0f, 0.0f, 0.0f);
    public Vector3 PreviewScale = new Vector3(7.0f, 7.0f, 7.0f);
}
