/*
 * Plays an unlock announcement. OnPreShow saves the current input receiver and blocks input, plays
 * the intro sound and queues the quest-clear sound for three seconds later. Update hides the panel
 * and sets input to its default state on the first frame the animation is not playing.
 */
using UnityEngine;
using System.Collections;

//----------------------------
// Class GUIUnlockComplete
//----------------------------
public class GUIUnlockComplete : GUIPanel
{
    // Attributes
    public exSpriteFont TextMessage;

    // Operations
    public override void Start()
    {
        base.Start();
    }

    public override void OnPreShow()
    {
        GlobalObjects.CameraInputPrevent();
        SoundController.PlaySE(SEClips.UNLOCK_INTRO);
        StartCoroutine(PlayQuestClearSound());
    }

    public override void Update()
    {
        base.Update();
        if (!animation.isPlaying)
        {
            Hide();
            GlobalObjects.CameraInputSetDefault();
        }
    }

    private System.Collections.IEnumerator PlayQuestClearSound()
    {
        yield return new WaitForSeconds(3f);
        SoundController.PlaySE(SEClips.QUEST_CLEAR);
    }
}
