// Stand-in for ex2D's exSpriteAnimation: keeps the clip the game reads frames from; plays nothing.
using UnityEngine;

public class exSpriteAnimation : MonoBehaviour
{
    public exSpriteAnimClip defaultAnimation;
}
