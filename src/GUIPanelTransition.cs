using UnityEngine;

/// <summary>
/// NONE is 0, so an unassigned transition means no movement direction.
/// </summary>
public enum GUIPanelTransition // your other enums
    {
    NONE,
    LEFT,
    RIGHT,
    UP,
    DOWN
}
