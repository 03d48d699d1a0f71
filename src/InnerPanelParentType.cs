/*
 * Kinds of object an inner panel can belong to, or nothing.
 */
using UnityEngine;

public enum InnerPanelParentType
{
    Nothing,
    Building,
    Station,
    Train,
    Track
}
