/*
 * Runs a tutorial step that hides the main game UI and shows one inner step at a time. NextStep
 * advances the index; reaching 2 or 4 gives input to the camera and moves on again after 5
 * seconds, while 3 and 5 take input away. MainNextStep hides this step and starts the main
 * tutorial.
 */
using UnityEngine;

public class TutorialStep02 : MonoBehaviour{
	public GameObject Background;
	public GameObject[] InnerSteps;
	public int current = 0 ;
	
	void Start(){
		GUIGameFace.sInstance.gameObject.SetActiveRecursively(false);
		Background.SetActiveRecursively(true);
		DisableAll();
		InnerSteps[0].SetActiveRecursively(true);
		current = 0;
	}
	
	public void NextStep()
	{
		DisableAll();
		current ++;
		// InnerSteps needs an entry for every index NextStep reaches.
		InnerSteps[current].SetActiveRecursively(true);
		switch(current)
		{
			case 2:
				EL_Singleton<GlobalObjects>.GetInstance().GameInputManagerTarget.SendMessage("SetInputReceiver", InputRecievers.camera);
				Invoke("NextStep", 5);
				break;
			case 3:
				EL_Singleton<GlobalObjects>.GetInstance().GameInputManagerTarget.SendMessage("SetInputReceiver", InputRecievers.nothing);
				break;
			case 4:
				EL_Singleton<GlobalObjects>.GetInstance().GameInputManagerTarget.SendMessage("SetInputReceiver", InputRecievers.camera);
				Invoke("NextStep", 5);
				break;
			case 5:
				EL_Singleton<GlobalObjects>.GetInstance().GameInputManagerTarget.SendMessage("SetInputReceiver", InputRecievers.nothing);
				break;
			default:
				break;
		}
	}
	
	public void MainNextStep()
	{
		this.gameObject.SetActiveRecursively(false);
		GUITutorialPanel.sInstance.NextStep(0);
		GUITutorialPanel.sInstance.StartMain();
	}
	
	public void DisableAll()
	{
		foreach(GameObject step in InnerSteps)
		{
			step.SetActiveRecursively(false);
		}
	}
}
