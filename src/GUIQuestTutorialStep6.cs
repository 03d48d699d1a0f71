/*
 * Walks the player through a train and its panel. Start pauses the QuestManager but leaves camera
 * input alone until step 9 blocks it, and EndTutorial restores the QuestManager, default camera
 * input and build-panel scroll detection. At step 2, Update points the finger icon at whatever the
 * first generated train's icon traces, and any advance to step 3 or later destroys the finger.
 * Steps 5 to 9 each pull one train-panel button along negative z and push the previous one back by
 * the same amount.
 */
using UnityEngine;

public class GUIQuestTutorialStep6 : GUIQuestTutorial
{
		
	public GUIBuildPanel BuildPanel;	
	public IconStationMoney FingerMove;	
	private bool mIsShowingCloud = false;
	
	// Use this for initialization
	public void Start() 
	{
		base.Start();
		
		EL_Singleton<QuestManager>.GetInstance().enabled = false;
		BuildPanel = (GUIBuildPanel)GUIPanelManager.GetPanel("Build");
			
	}
	
	public override void EndTutorial()
	{
		BuildPanel.ScrollDetect = true;
		EL_Singleton<QuestManager>.GetInstance().enabled = true;
		GlobalObjects.CameraInputSetDefault();
		base.EndTutorial();
	}
	
	public override void OnButtonPressed(Transform iTransform)
	{
		base.OnButtonPressed(iTransform);
	}
	
	public override void Update()
	{
		base.Update();
		
		BuildPanel.ScrollDetect = false;
		
		if (step == 2)
		{ 
			if (FingerMove.traceObject == null)
			{			
				// Expects GeneratedTrainList to hold at least one train by step 2; the finger
				// copies the trace target of that train's icon.
				Transform trainIcon = EL_Singleton<TrainGenerator>.GetInstance().GeneratedTrainList[0].TrainIcon.transform;
				FingerMove.SetTraceObject(trainIcon.GetComponent<IconStationMoney>().traceObject);			
				FingerMove.enabled = true;
			}
		}		
	}	
	
	public override void OnPostNext()
	{		
		
		if (step >= 3 && FingerMove != null)
		{
			Destroy(FingerMove.gameObject );
		}
		
		if (step == 5)
		{
			GUITrainPanel.sInstance.TrainCarrigeButtonList[1].transform.Translate(Vector3.back * 200);
		}	
		
		if (step == 6)
		{
			GUITrainPanel.sInstance.TrainCarrigeButtonList[1].transform.Translate(Vector3.back * -200);	
			GUITrainPanel.sInstance.SwitchViewCloseButton.transform.Translate(Vector3.back * 200);
		}
		
		if (step == 7)
		{
			GUITrainPanel.sInstance.SwitchViewCloseButton.transform.Translate(Vector3.back * -200);
			GUITrainPanel.sInstance.SwitchViewButton.transform.Translate(Vector3.back * 400);
		}
		
		if (step == 8)
		{						
			GUITrainPanel.sInstance.SwitchViewButton.transform.Translate(Vector3.back * -400);			
			GUITrainPanel.sInstance.CloseButton.transform.Translate(Vector3.back * 500);	
		}
		
		if (step == 9)
		{						
			GUITrainPanel.sInstance.CloseButton.transform.Translate(Vector3.back * -500);			
			GlobalObjects.CameraInputPrevent();
		}
		
	}
	
}
