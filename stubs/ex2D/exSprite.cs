// Stand-in for ex2D's exSprite: keeps the values the game sets; draws nothing.
using UnityEngine;

public class exSprite : exPlane
{
    public Color color = Color.white;
    public Vector2 scale = Vector2.one;
    public exAtlas atlas;
    public int index = -1;

    public void SetSprite(exAtlas newAtlas, int newIndex)
    {
        SetSprite(newAtlas, newIndex, true);
    }

    public void SetSprite(exAtlas newAtlas, int newIndex, bool useTextureOffset)
    {
        atlas = newAtlas;
        index = newIndex;
    }
}
