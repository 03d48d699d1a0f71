// Stand-in for ex2D's exAtlas (a sprite sheet asset): an empty marker that sprites keep a reference to.
public class exAtlas : UnityEngine.Object
{
}
