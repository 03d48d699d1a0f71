/*
 * Guides the player through the build panel one step at a time. Start blocks camera input and
 * pauses the QuestManager, Update turns off the build panel's scroll detection on every frame, and
 * EndTutorial turns scrolling back on and resumes the QuestManager. OnPostNext pulls the Building,
 * House and right-arrow controls along negative z for one step and pushes each back on a later
 * step, while step 10 advances by itself.
 */
using UnityEngine;

public class GUIQuestTutorialStep5 : GUIQuestTutorial
{
		
	public GUIBuildPanel BuildPanel;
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
		BuildPanel.ScrollDetect = true;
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
		
		BuildPanel.ScrollDetect = false;
		
		if (step == 10)
		{
			// Step 10 waits for BuildingUnlock[1] to reach 3 instead of for a button press.
			if (EL_Singleton<UnlockManager>.GetInstance().BuildingUnlock[1] == 3)
			{
				Next();
			}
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
			BuildPanel.House.transform.Translate(Vector3.back * 200);
		}							
		
		if (step == 6)
		{ 
			BuildPanel.ArrowRight.transform.Translate(Vector3.back * 1000);		
			BuildPanel.House.transform.Translate(Vector3.back * -200);
		}			
		
		if (step == 7)
		{
			BuildPanel.ArrowRight.transform.Translate(Vector3.back * -1000);
		}					
						
		if (step == 9)
		{							
			BuildPanel.Building.transform.Translate(Vector3.back * 200);
		}
		
		if (step == 10)
		{							
			BuildPanel.Building.transform.Translate(Vector3.back * -200);
		}
			
		
	}
	
}
