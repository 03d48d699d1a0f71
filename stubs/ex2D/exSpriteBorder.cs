// Stand-in for ex2D's exSpriteBorder (a stretchable framed sprite): keeps the values the game sets; draws nothing.
using UnityEngine;

public class exSpriteBorder : exPlane
{
    public Color color = Color.white;
    public Vector2 scale = Vector2.one;
    public float width;
    public float height;
}
