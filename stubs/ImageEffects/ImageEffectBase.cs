// Stand-in for Unity Standard Assets' ImageEffectBase: the base of the camera image effects, with the material they draw through.
using UnityEngine;

public class ImageEffectBase : MonoBehaviour
{
    Material _material;

    // A blank material, made on first use.
    protected Material material
    {
        get
        {
            if (_material == null) _material = new Material((Shader)null);
            return _material;
        }
    }
}
