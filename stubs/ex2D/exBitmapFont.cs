// Stand-in for ex2D's exBitmapFont (a font asset): an empty marker, only used as a field type.
public class exBitmapFont : UnityEngine.Object
{
}
