using UnityEngine;

public class LevelInitiator : MonoBehaviour {

	GameObject _rulesTarget;
	GameObject _introGUI;
	GameObject _startMenuGUI;
	GameObject _mainGui;
	string _startType;
	GameObject _mainCamera;

    [SerializeField]
    private Transform bloomEffect;

	void Awake(){

		// Level01 receives the LoadStart and LoadFromIntroSlot messages.
		_rulesTarget = GameObject.Find("Level01");
		_introGUI = GameObject.Find("IntroGUI");
		_startMenuGUI = GameObject.Find("StartMenuGUI");
		_mainGui = GameObject.Find("MainGUI");
		
		//check why we have been loaded (intro start or not)
		//default of IntroStart (in case this is the main starting level and no-one set it accordingly.. it's a failsafe only)
		_startType = AccountManagerCS.getKeyString("StartType","nothingFound"); //default
		
		// Start sends camera messages through this object, so a camera tagged MainCamera must
		// exist at Awake.
		_mainCamera = Camera.mainCamera.gameObject;
	}
	// Use this for initialization
	void Start () {
        switch (_startType)
        {
            case "LoadStart":
                int loadSlot = AccountManagerCS.getKeyInt("LoadStartSlot", -1); //default + failsafe
                // -1 means no slot was stored, so the level loads from the intro slot instead.
                if (loadSlot != -1)
                {
                    _rulesTarget.SendMessage("LoadStart", loadSlot);

                    //failsafe, where start type must be reset for user to be able to use file menu, but this must be level restart, not from new level start, so
                    //intro is triggered next time
                    AccountManagerCS.setKeyString("StartType", "IntroStart");
                }
                else
                {
                    //failsafe: set starttype to intro again
                    AccountManagerCS.setKeyString("StartType", "IntroStart");
                    _rulesTarget.SendMessage("LoadFromIntroSlot");
                    _mainGui.SendMessage("PanelDeactivate");
                }
                break;
            case "MenuStart":
                MenuStartIsGo();
                break;
            case "TutorialStart":
                Destroy(_mainCamera.GetComponent("AudioSource"));//for mobile
                _mainCamera.SendMessage("unfollowObject");
                _mainCamera.SendMessage("setToWorldView");
                _mainCamera.SendMessage("unsetToWorldView");
                _introGUI.SendMessage("PanelDeactivate");
                // These panels are found by name here, while MenuStartIsGo uses the fields.
                GameObject.Find("StartMenuGUI").SendMessage("PanelDeactivate");
                GameObject.Find("MainGUI").SendMessage("PanelActivate");
                GameObject.Find("TutorialHandler").SendMessage("InitialiseTutorialMode");
                AccountManagerCS.setKeyString("StartType", "IntroStart");
                break;
            default:
                IntroStartIsGo();
                break;
        }
	}
	
	void IntroStartIsGo(){
		// The null checks let the intro run even when a panel reference is not set.
		if (_introGUI != null) {_introGUI.SendMessage("PanelActivate");}
		if (_startMenuGUI != null) {_startMenuGUI.SendMessage("PanelDeactivate");}
		if (_mainGui != null) {_mainGui.SendMessage("PanelDeactivate");}
	}

	void MenuStartIsGo(){
        Destroy(_mainCamera.GetComponent("AudioSource"));//for mobile
		_mainCamera.SendMessage("unfollowObject");
		_mainCamera.SendMessage("setToWorldView");
		AccountManagerCS.setKeyString("StartType","IntroStart");
		_introGUI.SendMessage("PanelDeactivate");
		_startMenuGUI.SendMessage("PanelActivate");
		_mainGui.SendMessage("PanelDeactivate");
	}
}
