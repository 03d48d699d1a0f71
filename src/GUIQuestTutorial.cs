using UnityEngine;
using System.Collections;

/// <summary>
/// Overlay that walks the player through one quest's tutorial. It shows Steps[step - 1] for the
/// current step and keeps GUIPanelManager's TutorialSequence and TutorialStep up to date; stepping
/// past the last entry ends it.
/// </summary>
public class GUIQuestTutorial : GUIPanel {
    public int Sequence;
    public GameObject[] Steps = new GameObject[0];

    protected int step;

    public override void Start() {
        base.Start();
        GUIPanelManager.sInstance.TutorialPanel = this;
        GUIPanelManager.sInstance.TutorialSequence = Sequence;
        step = 1;
        GUIPanelManager.sInstance.TutorialStep = step;
        ShowStep();
    }

    public void Next() {
        step++;
        GUIPanelManager.sInstance.TutorialStep = step;
        ShowStep();
        OnPostNext();
        if (step > Steps.Length) {
            EndTutorial();
        }
    }

    /// <summary>
    /// Called after each Next, with step already at the new value.
    /// </summary>
    public virtual void OnPostNext() {
    }

    public void CloseAll() {
        EndTutorial();
    }

    public virtual void EndTutorial() {
        GUIPanelManager.sInstance.TutorialSequence = -1;
        GUIPanelManager.sInstance.TutorialStep = -1;
        if (GUIPanelManager.sInstance.TutorialPanel == this) {
            GUIPanelManager.sInstance.TutorialPanel = null;
        }
        Destroy(gameObject);
    }

    public override void OnButtonPressed(Transform iTransform) {
        if (iTransform.name == "NextStep") {
            Next();
        } else if (iTransform.name == "EndTutorial") {
            CloseAll();
        }
    }

    void ShowStep() {
        for (int i = 0; i < Steps.Length; i++) {
            if (Steps[i] != null) {
                Steps[i].SetActiveRecursively(i == step - 1);
            }
        }
    }
}
