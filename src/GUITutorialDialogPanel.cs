/*
 * Keeps the last awakened instance in a static field. On StartTutorial it clones the step prefab
 * chosen by the quest level as its own child, then forwards NextStep calls to that clone.
 */
using UnityEngine;

public class GUITutorialDialogPanel : MonoBehaviour
{
    public static GUITutorialDialogPanel sInstance;
    public static bool House = false;
    public static bool Business = false;
    public static bool Product = false;
    public static bool Research = false;
    private GUITutorialDialogStep step;
    public GameObject[] Steps;

    private void Awake()
    {
        sInstance = this;
    }

    public void StartTutorial(QuestInfo info)
    {
        step = ((GameObject)Instantiate(Steps[info.QuestLevel])).GetComponent<GUITutorialDialogStep>();
        step.transform.parent = transform;
    }

    public void NextStep()
    {
        // Unity treats a destroyed step as null, so calls made after its last step do nothing.
        if (step != null)
        {
            step.NextStep();
        }
    }
}
