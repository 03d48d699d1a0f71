// Stand-in for Unity Standard Assets' ImageEffects helper: the distortion pass draws nothing.
using UnityEngine;

public static class ImageEffects
{
    public static void RenderDistortion(Material material, RenderTexture source, RenderTexture destination, float angle, Vector2 center, Vector2 radius)
    {
    }
}
