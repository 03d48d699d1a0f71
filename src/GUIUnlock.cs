/*
 * Holds references to the five text labels of one unlock entry and has no behavior.
 */
using UnityEngine;

public class GUIUnlock : MonoBehaviour
{
    public exSpriteFont Title;
    public exSpriteFont Cost;
    public exSpriteFont Time;
    public exSpriteFont PriceLabel;
    public exSpriteFont TimeLabel;
}
