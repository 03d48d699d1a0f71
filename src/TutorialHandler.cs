using UnityEngine;

/// <summary>
/// On the scene object "TutorialHandler". Takes the tutorial messages of the level start and of the
/// station check to the first-run tutorial.
/// </summary>
public class TutorialHandler : MonoBehaviour
{
	// LevelInitiator's TutorialStart: the first-run tutorial, as a new save starts it.
	void InitialiseTutorialMode()
	{
		Level01GlobalRules.sInstance.StartTutorial();
	}

	// Level01GlobalRules.CheckIfAllowedStation in tutorial mode: the tutorial's next step.
	void GoToNextTutorialStep()
	{
		GUITutorialPanel.sInstance.NextStep(0);
	}
}
