/*
 * Runs the ending scene. Start takes over the main camera in free mode, hides the game face,
 * tweens the camera to EndPoint over five seconds and loads the first END text, while both closing
 * messages start at zero scale. FinishedMove, called by iTween when the camera arrives, shows the
 * dialog. NextMessage presses step through the texts; after the last one the closing messages
 * scale in, and ToDestroy restores the game face and camera after 20 seconds.
 */
using UnityEngine;
using System.Collections;

public class EndingController : GUIPanel
{
    public Camera OpeningCamera;
    public GameObject EndPoint;
    public GameObject MessageDialog;
    public GameObject MessageConguratulation;
    public GameObject MessageThankyou;

    public int MessageCount = 1;

    void Start()
    {
        OpeningCamera = Camera.mainCamera;
        OpeningCamera.near = 10;
        OpeningCamera.GetComponent<CameraControl>().SetFreeCameraMode(true);
        GUIGameFace.sInstance.gameObject.SetActiveRecursively(false);

        iTween.MoveTo(OpeningCamera.gameObject, iTween.Hash(
            "position", EndPoint.transform.position,
            "time", 5.0f,
            "easetype", iTween.EaseType.linear,
            "oncompletetarget", gameObject,
            "oncomplete", "FinishedMove"));
        MessageConguratulation.transform.localScale = Vector3.zero;
        MessageThankyou.transform.localScale = Vector3.zero;
        MessageDialog.GetComponent<InnerDialog>().SetText(GameString.GetString("END_" + MessageCount.ToString()));
    }

    public void FinishedMove()
    {
        MessageDialog.SetActiveRecursively(true);
    }

    public override void OnButtonPressed(Transform iTransform)
    {
        if (iTransform.name == "NextMessage")
        {
            // With MessageCount at 1, two presses show END_2 and END_3, and the third press,
            // reaching 4, closes the dialog.
            MessageCount++;
            if(MessageCount<=3) MessageDialog.GetComponent<InnerDialog>().SetText(GameString.GetString("END_" + MessageCount.ToString()));
            else
            {
                iTween.ScaleTo(MessageThankyou, iTween.Hash("scale", Vector3.one,
                    "time", 0.5f,
                    "easetype", iTween.EaseType.easeOutBack));
                iTween.ScaleTo(MessageConguratulation, iTween.Hash("scale", Vector3.one,
                    "time", 0.5f,
                    "easetype", iTween.EaseType.easeOutBack));
                MessageDialog.SetActiveRecursively(false);

                StartCoroutine(ToDestroy());
            }
        }
    }

    public IEnumerator ToDestroy()
    {
        // The closing messages stay on screen for these 20 seconds before the normal view returns.
        yield return new WaitForSeconds(20.0f);
        OpeningCamera.GetComponent<CameraControl>().SetFreeCameraMode(false);
        GUIGameFace.sInstance.gameObject.SetActiveRecursively(true);
        GUIGameFace.sInstance.RefreshHonor();
        Destroy(gameObject);
    }
}
