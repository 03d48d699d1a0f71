// Stand-in for ex2D's exSpriteAnimClip (an animation clip asset): the list of frames, each an atlas and an index in it.
using System.Collections.Generic;

public class exSpriteAnimClip : UnityEngine.Object
{
    public class FrameInfo
    {
        public exAtlas atlas;
        public int index;
    }

    public List<FrameInfo> frameInfos = new List<FrameInfo>();
}
