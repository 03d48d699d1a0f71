// Stand-in for iTween's iTweenPath component: a named list of points placed in the scene, looked up by name.
using System;
using System.Collections.Generic;
using UnityEngine;

public class iTweenPath : MonoBehaviour
{
    public string pathName = "";
    public Vector3[] nodes = new Vector3[0];

    // Every live path, newest last; looked up by its current name, so a name set after Awake still counts.
    static readonly List<iTweenPath> paths = new List<iTweenPath>();

    void Awake() { Register(); }
    void OnEnable() { Register(); }
    void OnDestroy() { paths.Remove(this); }

    void Register()
    {
        paths.Remove(this);
        paths.Add(this);
    }

    /// <summary>The nodes of the path with that name (case ignored), or null when there is none.</summary>
    public static Vector3[] GetPath(string requestedName)
    {
        for (int i = paths.Count - 1; i >= 0; i--)
        {
            iTweenPath path = paths[i];
            if (path == null || path.nodes == null) continue;
            if (string.Equals(path.pathName, requestedName, StringComparison.OrdinalIgnoreCase))
                return (Vector3[])path.nodes.Clone();
        }
        return null;
    }
}
