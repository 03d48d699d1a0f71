// Stand-in for the FingerGestures plug-in's GestureRecognizer: the base of the game's recognizers.
using UnityEngine;

/// <summary>
/// The plug-in derives this from FGComponent, but FGComponent is the game's own (src), which this
/// assembly cannot see, so it derives from MonoBehaviour; src only overrides the two members below.
/// </summary>
public abstract class GestureRecognizer : MonoBehaviour
{
    /// <summary>How many fingers the gesture needs.</summary>
    protected abstract int GetRequiredFingerCount();

    protected virtual void Start()
    {
    }
}
