/*
 * Activates its step objects one at a time, leaving earlier ones active, and destroys itself on
 * the call after the last one; with three steps, the third NextStep destroys it.
 */
using UnityEngine;

public class GUITutorialDialogStep : GUIPanel
{
    public int CurrentStep;
    public int CurrentMessage;
    public GameObject[] Steps;

    public void Start()
    {
        CurrentStep = 0;
        Steps[CurrentStep].SetActiveRecursively(true);
    }

    public void NextStep()
    {
        CurrentStep++;
        if (CurrentStep >= Steps.Length)
        {
            Destroy(gameObject);
            return;
        }

        Steps[CurrentStep].SetActiveRecursively(true);
    }
}
