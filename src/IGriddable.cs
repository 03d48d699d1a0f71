/*
 * Anything stored in a grid exposes a type string.
 */
using UnityEngine;

public interface IGriddable
{
    string GriddableType { get; }
}
