using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Caches, per exact x and z, whether the map below is flat enough to count as valid.
/// </summary>
public class MapNormalCache
{
    Dictionary<Vector2, bool> mapNormalCache;
    List<Vector2> mapNormalCacheOrder;
    Vector3 rayOrigin;
    RaycastHit hit;
    int layerMask = (1 << 8);

    public MapNormalCache()
    {
        mapNormalCache = new Dictionary<Vector2, bool>();
        mapNormalCacheOrder = new List<Vector2>();
    }

    //NB returns if this is a valid map, not the normal
    public bool Check(Vector3 location)
    {

        //this method is an optimisation attempt, as the following operations (of checking all squares) are optimised in both sorting order and this cache

            //optimise so that bottom-left squares are computed first.. if we check above or below we don't need to re-compute

            //main benefit comes from the way this cache is accessed. So if this is called by (0,0) then (0,1) then (0,2) then (0,3) we cache best. and the same
            //when calling (1,0) then (2,0) etc. Also FIFO cache so if we are going up a hill will stay accurate (then prune back from the bottom).

        Vector2 xz = new Vector2(location.x, location.z);
        if (mapNormalCache.ContainsKey(xz)){
           
            return mapNormalCache[xz];
        }
        // Past 1000 entries the oldest key is evicted; the order list follows insertion, so
        // eviction is first in, first out.
        if (mapNormalCache.Keys.Count > 1000){
            mapNormalCache.Remove(mapNormalCacheOrder[0]);
            mapNormalCacheOrder.RemoveAt(0);
        }

        rayOrigin = location;
        // The ray starts 1600 above the given location, so casting 2000 down reaches 400 below it.
        rayOrigin.y += 1600;
        if (Physics.Raycast(rayOrigin, -Vector3.up, out hit, 2000, layerMask))
        {
            // A normal y above 0.98 means a slope under about 11.5 degrees.
            if (hit.normal.y > 0.98)
            {
                mapNormalCache[xz] = true;
                mapNormalCacheOrder.Add(xz);
                return true;
            }
            else
            {
                mapNormalCache[xz] = false;
                mapNormalCacheOrder.Add(xz);
                return false;
            }
        }
        else
        {
            // A miss is cached as false, so a spot with no map below counts as invalid.
            mapNormalCache[xz] = false;
            mapNormalCacheOrder.Add(xz);
            return false;
        }
    }
}
