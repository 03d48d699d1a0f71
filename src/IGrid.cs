using UnityEngine;
using UnityEngine.Rendering;
using System.Collections.Generic;

public interface IGrid
{
    bool IsCellOccupied(Vector3 point);
    bool IsGridCellOccupied(Vector3 point);
    bool IsGridCellRangeOccupied(Vector3 rootPos, Vector3 gridSize);
    bool AreCellsOccupied(List<Vector3> vector3List);
    bool AreCellsOccupied(List<Vector3> vector3List, List<IGriddable> filter);
    bool AreCellsOccupied(IGriddable caller, List<Vector3> vector3List, List<IGriddable> filter);
    void OccupyCells(IGriddable griddable, List<Vector3> points);
    /// <summary>
    /// This overload takes no griddable, so points can be freed without naming their occupier.
    /// </summary>
    void DeoccupyCells(List<Vector3> points);
    void DeoccupyCells(IGriddable griddable, List<Vector3> points);

    IGriddable GetOccupier(Vector3 point);

    /*
    Returns a generic XZ cell occupier found in the grid, or null if none was found.
    Works by attempting to find desired selection. If it does not find one, it will 
    check raised and then regular track.
    */
    IGriddable GetOccupierXZ(Vector3 point, DesiredSelections desiredSelection);
    IGriddable GetOccupierYSensitive(Vector3 point, DesiredSelections desiredSelection);

    IGriddable GetOccupierFromGrid(Vector3 point);

    int CellSizeX { get; }
    int CellSizeY { get; }
    int CellSizeZ { get; }
    /// <summary>
    /// Keys are Vector3, and Dictionary uses Vector3.Equals, which compares each component exactly.
    /// A lookup point must therefore match a stored key to the last float bit, not just
    /// approximately.
    /// </summary>
    Dictionary<Vector3, IGriddable> Dictionary();
    void ClearGrid();
    void DrawGrid();
}
