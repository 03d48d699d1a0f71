/*
 * Shows one train's state: SetRun(true) activates the run sprite and hides the wait sprite and the
 * text group, and SetRun(false) does the reverse.
 */
using UnityEngine;

//---------------------------
// Class GUITrainStatePlate
//---------------------------
public class GUITrainStatePlate : MonoBehaviour
{
    public exSprite SpriteRun;
    public exSprite SpriteWait;
    public GameObject SpriteFont;
    public Transform TrainPreview;
    public exSpriteFont TrainName;
    public exSpriteFont TrainStateMessage;

    public void SetRun(bool run)
    {
        SpriteRun.gameObject.SetActiveRecursively(run);
        SpriteWait.gameObject.SetActiveRecursively(!run);
        SpriteFont.gameObject.SetActiveRecursively(!run);
    }
}
