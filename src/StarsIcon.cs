/*
 * Sets the first count of five star sprites to clip frame 0 and the rest to frame 1; Start applies
 * a preset count when it is 0 or more.
 */
using UnityEngine;

public class StarsIcon : MonoBehaviour
{
    public exSprite[] Stars;
    public exSpriteAnimClip StarClips;

    public int DefaultStarCount = -1;

    void Start()
    {
        if (DefaultStarCount > -1)
        {
            SetStars(DefaultStarCount);
        }
    }

    public void SetStars(int count)
    {
        // Example: a count of 3 gives starCount 2, so stars 0 to 2 take frame 0 and stars 3 and 4
        // take frame 1.
        int starCount = count - 1;
        for (int i = 0; i < 5; i++)
        {
            if (i > starCount)
            {
                Stars[i].SetSprite(StarClips.frameInfos[1].atlas, StarClips.frameInfos[1].index);
            }
            else
            {
                Stars[i].SetSprite(StarClips.frameInfos[0].atlas, StarClips.frameInfos[0].index);
            }
        }
    }
}
