/*
 * Names the background music clips: main, solitaire and mine.
 */
using UnityEngine;

public enum BGMClips
{
    MAIN,
    SOLITAIRE,
    MINE
,}
