/*
 * Runs a scripted tutorial. Start stages a fixed scene: it moves the camera, places a station,
 * places and establishes three buildings with sound effects muted, resets funds and messages, and
 * saves. Step objects are then shown one at a time through StartStep, advanced by button presses
 * or delays, and some step numbers also move the camera or block input. An iTween chain grows the
 * Loop frame and then fades in its two children. EndTutorial restores the game UI and input and
 * moves on to the next quest.
 */
using UnityEngine;
using System.Collections;

public class GUITutorialPanel : GUIPanel
{
    public static GUITutorialPanel sInstance;
    public SaveHandler saveHandler;
    public float WaitTime;
    public GameObject Step00Message;
    /// <summary>
    /// Target of the InnerNext button, which advances that object's own steps without changing
    /// CurrentStep.
    /// </summary>
    public TutorialStep02 TutorialStep02;

    /// <summary>
    /// Index into Steps; StartTutorial sets it to -1 so that the first StartStep shows entry 0.
    /// </summary>
    public int CurrentStep;
    /// <summary>
    /// Counts NextMessage presses; the field starts at 0, so the first press shows Messages[1] and
    /// the second press leaves the message phase.
    /// </summary>
    public int CurrentMessage;
    public GameObject[] Steps;
    public string[] Messages;
    public exSpriteFont Message;
    public CameraControl cameraControl;
    public GameObject Loop;

    private void InnerNext()
    {
        TutorialStep02.NextStep();
    }

    private void Awake()
    {
        sInstance = this;
        saveHandler = (SaveHandler)FindObjectOfType(typeof(SaveHandler));
        DisableAllStep();
    }

    private void Start()
    {
        CameraHeightController.sInstance.transform.position = new Vector3(0, 300, 0);
        GUIGameFace.sInstance.gameObject.SetActiveRecursively(false);
        DisableAllStep();        
        cameraControl = Camera.mainCamera.GetComponent<CameraControl>();
        cameraControl.transform.position = new Vector3(-230, 300, -500);
                
        // (object): a bare 0 would choose the SendMessageOptions overload and send no value.
        GlobalObjects.GetInstance().RulesTarget.SendMessage("SetStationReference", (object)0);
        // The station is placed through the same sequence a player would use: enter placement mode
        // with camera dragging, run the allowed check, then confirm.
        GlobalObjects.GetInstance().RulesTarget.SendMessage("PlaceStationMode");
        Camera.main.SendMessage("SetActionToTake", "dragCamera");
		GlobalObjects.SetObjectFieldValue(GlobalObjects.GetInstance ().GameInputManagerTarget, "inputReciever", InputRecievers.camera);
        GlobalObjects.GetInstance().RouteManagerTarget.SendMessage("SetActionToTake", "doNothing");
        // The out parameter is passed to the check and disposed when the block ends; its result is
        // not read here.
        using(MessageOutParam outParam = new MessageOutParam())
        {
            GlobalObjects.GetInstance().RulesTarget.gameObject.SendMessage("CheckIfAllowedStation2", outParam);
        }
        GlobalObjects.GetInstance().RulesTarget.SendMessage("ConfirmCancelReply", true);
        Loop.gameObject.SetActiveRecursively(false);        
        GlobalObjects.GetInstance().GameInputManagerTarget.SendMessage("SetInputReceiver", InputRecievers.nothing);
        // Sound effects stay off while the three buildings are placed and established, and are
        // switched back on afterward.
        SoundController.sIsSEClipEnabled = false;

        // Indices 4, 5 and 21 select entries of BuildingSetups.sBuildingsToSetup, so that list
        // needs at least 22 entries.
        CreateBuilding(4, new Vector3(-230, 300, -550), false);
        CreateBuilding(5, new Vector3(-250, 300, -550), false);
        CreateBuilding(21, new Vector3(-200, 300, -450), true);

        // Make sure they are all established.
        foreach (GameObject building in BuildingsManager.sInstance.Buildings)
        {
            building.GetComponent<PlayerBuildingControl>().Established();
        }

        SoundController.sIsSEClipEnabled = true;        

        MessageArea.sInstance.ConsumeMessageList.Clear();
        Level01GlobalRules.sInstance.playerFinancesTarget.SetFunds(Level01GlobalRules.sInstance.playerFinancesTarget.DefaultFunds);
        SaveHandler.sInstance.SaveTutorial(0);
        Level01GlobalRules.sInstance.SaveSlot(1);
        // Marks the first tutorial sequence and step; EndTutorial sets both back to -1.
        GUIPanelManager.sInstance.TutorialSequence = 1;
        GUIPanelManager.sInstance.TutorialStep = 1;
    }

    /// <summary>
    /// Places one building the way a player would: select the setup, enter placement mode with the
    /// camera at CameraPosition, optionally call RotateBuilding twice, run the allowed check and
    /// confirm, then block input again.
    /// </summary>
    public void CreateBuilding(int BuildingIndex, Vector3 CameraPosition, bool Rotate)
    {
        Level01GlobalRules.sInstance.playerBuildingToCreate = BuildingSetups.sBuildingsToSetup[BuildingIndex];
        Level01GlobalRules.sInstance.PlacePlayerBuildingMode();
        cameraControl.transform.position = CameraPosition;
        Camera.main.SendMessage("SetActionToTake", "dragCamera");
		GlobalObjects.SetObjectFieldValue(GlobalObjects.GetInstance ().GameInputManagerTarget, "inputReciever", InputRecievers.camera);
        GlobalObjects.GetInstance().RouteManagerTarget.SendMessage("SetActionToTake", "doNothing");
        if (Rotate)
        {
            Level01GlobalRules.sInstance.RotateBuilding();
            Level01GlobalRules.sInstance.RotateBuilding();
        }
        using (MessageOutParam outParam = new MessageOutParam())
        {
            Level01GlobalRules.sInstance.CheckIfAllowedBuilding2(outParam);
        }
        Level01GlobalRules.sInstance.ConfirmCancelReply(true);
        GlobalObjects.GetInstance().GameInputManagerTarget.SendMessage("SetInputReceiver", InputRecievers.nothing);
    }

    public void StartTutorial()
    {
        CurrentStep = -1;
        StartCoroutine(StartStep(1));
    }

    public void StartAnimation()
    {
        exSprite[] sprites = Loop.GetComponentsInChildren<exSprite>();
        // Both children start fully transparent and the frame grows first; OnComplete fades them
        // in once the height tween ends.
        Loop.transform.GetChild(0).GetComponent<exSprite>().color = new Color(1f, 1f, 1f, 0f);
        Loop.transform.GetChild(1).GetComponent<exSprite>().color = new Color(1f, 1f, 1f, 0f);
        // Calls OnUpdate with values from 32 to 350 over half a second, so the Loop border grows
        // linearly to a height of 350.
        iTween.ValueTo(this.gameObject, iTween.Hash(
            "from", 32, 
            "to", 350,
            "time", 0.5, 
            "easetype", iTween.EaseType.linear,
            "onupdate", "OnUpdate",
            "onComplete", "OnComplete"));
        Loop.gameObject.SetActiveRecursively(true);

    }

    public void OnUpdate(float value)
    {
        exSpriteBorder sprite = Loop.GetComponent<exSpriteBorder>();
        sprite.height = value;
    }

    public void OnComplete()
    {
        iTween.ValueTo(this.gameObject, iTween.Hash(
            "from", new Color(1f, 1f, 1f, 0f), 
            "to", Color.white,
            "time", 1, 
            "onupdate", "OnColorUpdate"));
    }

    public void OnColorUpdate(Color value)
    {
        exSprite[] sprites = Loop.GetComponentsInChildren<exSprite>();
        Loop.transform.GetChild(0).GetComponent<exSprite>().color = value;
        Loop.transform.GetChild(1).GetComponent<exSprite>().color = value;
    }

	public void NextStep(int time)
    {
		// Even with a time of 0 the coroutine yields once, so the step changes on a later frame
		// rather than during this call.
		StartCoroutine (StartStep (time)); 
    }

	IEnumerator StartStep(int time) 
    {
		yield return new WaitForSeconds (time);

		StartStep ();
    }

	void StartStep()
	{
        // Each call advances by one and shows only that step; a call past the last entry of Steps
        // throws.
        CurrentStep++;
        DisableAllStep();
        Steps[CurrentStep].gameObject.SetActiveRecursively(true);
        Step00Message.SetActiveRecursively(false);
        // On step 5 the camera is raised to 560 and panned for three seconds after a half-second
        // delay, with input blocked; OnStep3Complete then advances to the next step by itself.
        if (CurrentStep == 5)
        {
            cameraControl.SetCameraHeight(560);
            cameraControl.transform.position = new Vector3(-200, 560, 0);
            GlobalObjects.GetInstance().GameInputManagerTarget.SendMessage("SetInputReceiver", InputRecievers.nothing);
            iTween.MoveTo(cameraControl.gameObject, iTween.Hash(
                "position", new Vector3(500, 560, -210), 
                "delay", 0.5,
                "time", 3, 
                "easetype", iTween.EaseType.linear,
                "oncomplete", "OnStep3Complete",
                "oncompletetarget", gameObject));
        }
        else if (CurrentStep == 7 || CurrentStep == 12 || CurrentStep == 11 || CurrentStep == 16)
        {
            // Steps 7, 11, 12 and 16 start with input blocked; other steps keep the current
            // receiver.
            GlobalObjects.GetInstance().GameInputManagerTarget.SendMessage("SetInputReceiver", InputRecievers.nothing);
        }
        if (CurrentStep == 10)
        {
            cameraControl.transform.position = new Vector3(50, 560, 0);
        }
	}

	void OnStep3Complete()
	{
        // Hands input back to the camera, sends one scripted drag of (200, 100, 0), and moves on
        // to step 6 on a later frame.
        GlobalObjects.GetInstance().GameInputManagerTarget.SendMessage("SetInputReceiver", InputRecievers.camera);
        GlobalObjects.GetInstance().GameInputManagerTarget.SendMessage("OnDragV3", new Vector3(200, 100, 0));
        NextStep(0);
    }

    void DisableAllStep()
    {
        foreach (GameObject step in Steps)
        {
            if (step != null)
            {
                step.SetActiveRecursively(false);
            }
        }
    }

	public void EndTutorial()
	{
		GUIGameFace.sInstance.gameObject.SetActiveRecursively (true);
		GlobalObjects.CameraInputSetDefault ();
		QuestManager.GetInstance ().NextQuest ();
		GUIPanelManager.sInstance.TutorialSequence = -1;
		GUIPanelManager.sInstance.TutorialStep = -1;
		// sInstance is cleared here rather than when the object is gone, so it is null from this
		// call on.
		sInstance = null;
		Destroy (gameObject);
	}

    public override void OnButtonPressed(Transform iTransform)
    {
        if(iTransform.name == "NextMessage")
        {
            CurrentMessage++;
            // Reaching 2 ends the message phase: the next step is queued, and the Loop frame is
            // collapsed to height 32 and then regrown after half a second.
            if (CurrentMessage == 2)
            {
                NextStep(0);
                Loop.gameObject.SetActiveRecursively(false);
                exSpriteBorder sprite = Loop.GetComponent<exSpriteBorder>();
                sprite.height = 32;
                Invoke("StartAnimation", 0.5f);
            }
            else
            {
                Message.text = GameString.GetString(Messages[CurrentMessage]);
            }
        }
        else if (iTransform.name == "EndTutorial")
        {
            saveHandler.SaveTutorial(0);
			EndTutorial();
        }
        else if(iTransform.name == "NextStep")
        {
            NextStep(0);
		}
		else if(iTransform.name == "ShowMessage")
		{
			Step00Message.SetActiveRecursively(false);
			Loop.gameObject.SetActiveRecursively(false);
            NextStep(0);
		}
        else if (iTransform.name == "InnerNext")
        {
            InnerNext();
        }
    }

    /// <summary>
    /// Performs the same Loop restart as the second NextMessage press, but with input blocked and
    /// no step change.
    /// </summary>
    public void StartMain()
    {
		GlobalObjects.GetInstance().GameInputManagerTarget.SendMessage("SetInputReceiver", InputRecievers.nothing);
        Loop.gameObject.SetActiveRecursively(false);
        exSpriteBorder sprite = Loop.GetComponent<exSpriteBorder>();
        sprite.height = 32;
        Invoke("StartAnimation", 0.5f);
    }
}
