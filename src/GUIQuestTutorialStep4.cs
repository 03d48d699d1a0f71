/*
 * Runs a step-numbered build tutorial on top of GUIQuestTutorial. Start blocks camera input and
 * pauses the QuestManager, and EndTutorial turns the QuestManager back on before the base ending
 * runs. After each advance, OnPostNext shifts the build panel's Building and Factory controls
 * along negative z and reverses each shift one step later, raises the camera at step 7, and
 * destroys the arrow at step 9. Update attaches a pulsing arrow to the newest building at step 8.
 */
using UnityEngine;

public class GUIQuestTutorialStep4 : GUIQuestTutorial
{
		
	
	public GUIBuildPanel BuildPanel;
	public IconStationMoney ArrowIcon;
	
	private bool mIsShowingCloud = false;
	
	// Use this for initialization
	public void Start() 
	{
		base.Start();
		
		GlobalObjects.CameraInputPrevent();	
		EL_Singleton<QuestManager>.GetInstance().enabled = false;
		BuildPanel = (GUIBuildPanel)GUIPanelManager.GetPanel("Build");
			
	}
	
	public override void EndTutorial()
	{
		EL_Singleton<QuestManager>.GetInstance().enabled = true;	
		base.EndTutorial();
	}
	
	public override void OnButtonPressed(Transform iTransform)
	{
		base.OnButtonPressed(iTransform);
	}
	
	
	public override void Update()
	{
		base.Update();
		
		if (step == 8 && ArrowIcon.traceObject == null)
		{
			ArrowIcon.SetTraceObject(BuildingsManager.sInstance.GetLast().transform);
			iTween.ScaleBy(
				ArrowIcon.gameObject, 
				iTween.Hash(
					"time", 1.0f,
					"looptype", iTween.LoopType.loop,
					"amount", 1.05f * Vector3.one
					)
				);
		}
	
	}
		
		
	public override void OnPostNext()
	{
		if (step == 4)
		{
			BuildPanel.Building.transform.Translate(Vector3.back * 100);
		}							
		
		if (step == 5)
		{
			BuildPanel.Building.transform.Translate(Vector3.back * -100);
			BuildPanel.Factory.transform.Translate(Vector3.back * 200);
		}							
		
		if (step == 6)
		{ 
			BuildPanel.Factory.transform.Translate(Vector3.back * -200);
		}			
		
		if (step == 7)
		{
			CameraControl.sInstance.SetCameraHeight(300);
		}			
						
		if (step == 9)
		{							
			if (ArrowIcon != null)
				Destroy(ArrowIcon.gameObject);
		}		
		
	}
	
	
}
