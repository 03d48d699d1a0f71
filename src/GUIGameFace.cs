/*
 * Drives the main in-game HUD: the status labels, the sliding submenu and main menu, a map overlay
 * built on demand, the honor level display and a day clock. Awake publishes the instance through
 * sInstance, which other panels use, for example to call RefreshHonor. OnButtonPressed first
 * advances fixed tutorial steps and then dispatches on the pressed element's name to open panels,
 * toggle menus, follow a train or collect station money. Update samples the global time once per
 * second through GlobalTimeReply. That call rotates the sun/moon and adds business profits when
 * the day wraps or passes its half.
 */
using UnityEngine;
using System;

public class GUIGameFace : GUIPanel {

    [SerializeField]
    public exSpriteFont PopulationLabel;
    [SerializeField]
    public exSpriteFont BusinessLabel;
    [SerializeField]
    public exSpriteFont ProductionLabel;
    [SerializeField]
    public exSpriteFont MoneyLabel;
    [SerializeField]
    public exSpriteFont HonorLabel;

    public GameObject Menu;
    public GameObject Top;
    public GameObject SubMenu;
    public GameObject MapGroupPrefab;
    public GameObject MapMenu;
    public GameObject IconPool;

    public exSprite HonorBackground;
    public exSpriteAnimClip HonorBackgroundClip;

    public GameObject IconQuest;
    public GameObject SunMoon;
    public GameObject DollerIcon;
    public float LastDayPercent;
    public exViewportPosition BottomViewportPosition;

    public static GUIGameFace sInstance;

    /// <summary>
    /// True means the submenu is closed. It flips only in CloseOrShowSubMenuComplete, after a slide
    /// has finished.
    /// </summary>
    public bool IsCloseSubmenu = true;

    public int StoreHonorIndex = -1;

    public void CloseOrShowSubMenu()
    {
        // An iTween component on SubMenu means a slide is still running, so the press is ignored
        // rather than starting a second move.
        if (SubMenu.GetComponent<iTween>() != null)
        {
            return;
        }
        if (IsCloseSubmenu)
        {
            // Opening slides the submenu 80 local units left. CloseSubMenu slides it 80 right, so
            // each slide undoes the other.
            iTween.MoveBy(SubMenu, iTween.Hash(
                    "x", -80,
                    "islocal", true,
                    "easetype", iTween.EaseType.easeInOutQuad,
                    "time", 0.2f,
                    "oncompletetarget", gameObject,
                    "oncomplete", "CloseOrShowSubMenuComplete"
            ));
        }
        else
        {
            CloseSubMenu();
        }
    }

    public void CloseSubMenu()
    {
        // As in CloseOrShowSubMenu, a running slide is not doubled.
        if (IsCloseSubmenu || SubMenu.GetComponent<iTween>() != null)
        {
            return;
        }
        iTween.MoveBy(SubMenu, iTween.Hash(
                "x", 80,
                "islocal", true,
                "easetype", iTween.EaseType.easeInOutQuad,
                "time", 0.2f,
                "oncompletetarget", gameObject,
                "oncomplete", "CloseOrShowSubMenuComplete"
        ));
    }

    public void CloseOrShowSubMenuComplete()
    {
        // Each finished slide toggles the state. Closed becomes open after the -80 move, and open
        // becomes closed after the +80 move.
        IsCloseSubmenu = !IsCloseSubmenu;
    }

    public void CloseOrShowMapMenu()
    {
        // A null MapMenu means the map is closed. It is created here and destroyed again in
        // CloseMapMenuComplete.
        if (MapMenu == null)
        {
            MapMenu = (GameObject)GameObject.Instantiate(MapGroupPrefab);
            MapMenu.transform.parent = this.transform;
            MapMenu.transform.localPosition = new Vector3(0,20,-100);
            MapMenu.GetComponent<MapGroup>().Refresh();

            MapCamController.sInstance.Enable(true);
            MapCamController.sInstance.IsMovable = true;

            // The scale starts at zero so that ScaleTo grows the map to full size with an
            // overshoot.
            MapMenu.transform.localScale = Vector3.zero;
            iTween.ScaleTo(MapMenu, iTween.Hash(
                "scale", new Vector3(1, 1, 1),
                "islocal", true,
                "easetype", iTween.EaseType.easeOutBack,
                "time", 0.4f,
                "oncompletetarget", gameObject
            ));

            // Menu moves down 300 here, and CloseMapMenuComplete moves it back up by the same
            // amount.
            iTween.MoveBy(Menu, iTween.Hash( "y", -300 , "time", 0.2f));

            GlobalObjects.CameraInputPrevent();
        }
        else
        {
            CloseMapMenu();
            MapCamController.sInstance.Disable();
            GlobalObjects.CameraInputSetDefault();
        }
    }

    public void CloseMapMenu(){
        // MapMenu stays non-null until the 0.4 s shrink completes and CloseMapMenuComplete
        // destroys it.
        iTween.ScaleTo(MapMenu, iTween.Hash(
                "scale", new Vector3(0, 0, 0),
                "islocal", true,
                "easetype", iTween.EaseType.easeInBack,
                "time", 0.4f,
                "oncompletetarget", gameObject,
                "oncomplete", "CloseMapMenuComplete"
            ));
        GlobalObjects.CameraInputSetDefault();
    }

    public void CloseMapMenuComplete()
    {
        // The null check means Menu is moved back up and MapMenu destroyed only once, even if
        // several shrink tweens finish.
        if(MapMenu != null){
            iTween.MoveBy(Menu, iTween.Hash( "y", 300 , "time", 0.2f));
            Destroy(MapMenu);
            MapMenu = null;
        }
    }

    public void RefreshHonor()
    {
        int currentPlayerLevelIndex = PlayerLevels.sInstance.GetPlayerLevelIndex();
        // -1 marks that no level has been shown yet, so the first call from Start does no punch.
        // If the stored value is 3 and the current one is 4, the label's parent gets a punch scale
        // before the new value is stored.
        if (StoreHonorIndex != -1 && currentPlayerLevelIndex != StoreHonorIndex)
        {
            iTween.PunchScale(HonorLabel.transform.parent.gameObject, Vector3.one * 1.5f, 0.5f);
        }

        int honorBackgroundIndex = PlayerLevels.sInstance.GetHonorBackgroundIndex();
        // The background frame comes from the animation clip's frame list. The index returned must
        // lie within frameInfos.
        HonorBackground.SetSprite(HonorBackgroundClip.frameInfos[honorBackgroundIndex].atlas, HonorBackgroundClip.frameInfos[honorBackgroundIndex].index,false);

        StoreHonorIndex = currentPlayerLevelIndex;
        HonorLabel.text = "Lv" + currentPlayerLevelIndex + ". " + GameString.GetString("HONOR_" + currentPlayerLevelIndex);
    }

    public void CloseOrShowMenu(){
        // Menu toggles between local y -8 and -109. Any position below -8, including one partway
        // through a move, sends it up to -8.
        if (Menu.transform.localPosition.y < -8.0f)
        {
            iTween.MoveTo(Menu, iTween.Hash("y", -8 , "islocal", true, "easetype", iTween.EaseType.linear, "time", 0.5));
        }
        else
        {
            iTween.MoveTo(Menu, iTween.Hash("y", -109, "islocal", true, "easetype", iTween.EaseType.linear, "time", 0.5));
        }
    }

    public void HideMap2DObject(){
        // GetComponentsInChildren includes IconPool's own Transform, so the pool root is switched
        // off too. Update switches the pool back on once the panel state is default again.
        Transform[] trans = IconPool.GetComponentsInChildren<Transform>();
        for(int i=0; i<trans.Length; i++){
            trans[i].gameObject.SetActiveRecursively(false);
        }
    }

    public void ShowMap2DObject(){
        Transform[] trans = IconPool.GetComponentsInChildren<Transform>();
        for(int i=0; i<trans.Length; i++){
            trans[i].gameObject.SetActiveRecursively(true);
        }
    }

    public void Awake()
    {
        sInstance = this;
    }

    public override void OnButtonPressed(Transform iTransform) {
        GameInputManager2.sInstance.IgnoreInput = true;//ImageButton イベント入力取得回避処理

        // チュートリアル1
        if (GUIPanelManager.GetTutorialSequence() == 1)
        {
            // The tutorial advances on these steps whatever element was pressed. That means
            // sequence 1 at steps 2, 6 and 12, and sequences 2 to 5 at step 3.
            if (GUIPanelManager.GetTutorialStep() == 2 || GUIPanelManager.GetTutorialStep() == 6 || GUIPanelManager.GetTutorialStep() == 12)
            {
                GUIPanelManager.sInstance.TutorialPanel.Next();
            }
        }
        // チュートリアル2
        else if (GUIPanelManager.GetTutorialSequence() == 2)
        {
            if (GUIPanelManager.GetTutorialStep() == 3)
            {
                GUIPanelManager.sInstance.TutorialPanel.Next();
            }
        }
        else if (GUIPanelManager.GetTutorialSequence() == 3)
        {
            if (GUIPanelManager.GetTutorialStep() == 3)
            {
                GUIPanelManager.sInstance.TutorialPanel.Next();
            }
        }
        else if (GUIPanelManager.GetTutorialSequence() == 4)
        {
            if (GUIPanelManager.GetTutorialStep() == 3)
            {
                GUIPanelManager.sInstance.TutorialPanel.Next();
            }
        }
        else if (GUIPanelManager.GetTutorialSequence() == 5)
        {
            if (GUIPanelManager.GetTutorialStep() == 3)
            {
                GUIPanelManager.sInstance.TutorialPanel.Next();
            }
        }

        // Train icons are matched by name prefix, before the exact-name switch.
        if (iTransform.name.StartsWith("TrainIcon")) {
            if (GUIPanelManager.GetTutorialSequence() == 6 && GUIPanelManager.GetTutorialStep() == 2)
            {
                GUIPanelManager.sInstance.TutorialPanel.Next();
            }
            OnButtonPressedTrainIcon(iTransform);
        }
        else
        {
            // Names that match no case do nothing here.
            switch (iTransform.name) {
            case "TrainState":
                OnButtonPanelPressed(iTransform);
                break;
            case "Build":
                if(GUITutorialPanel.sInstance != null)
                {
                    GUITutorialPanel.sInstance.NextStep(0);//新規チュートリアル[前提建設建物][中間報酬建物]
                }
                if (GUITutorialDialogPanel.sInstance != null)
                {
                    GUITutorialDialogPanel.sInstance.NextStep();//初期チュートリアル[店頭演出][列車購入]
                }
                OnButtonPanelPressed(iTransform);
                break;
            case "Train":
            case "Town":
            case "Item":
                // Map icons are hidden before a full panel opens over the HUD.
                HideMap2DObject();
                OnButtonPanelPressed(iTransform);
                break;
            case "Help":
                OnButtonPanelPressed(iTransform);
                CloseSubMenu();
                break;

            case "System":
                // Unused assets are unloaded and memory collected before the System panel opens.
                Utils.GCAndResourceUnload();
                OnButtonPanelPressed(iTransform);
                CloseSubMenu();
                break;
            case "Quest":
                OnButtonQuestPressed(iTransform);
                break;
            case "Menu":
                CloseOrShowMenu();
                break;
            case "SubMenu":
                CloseOrShowSubMenu();
                break;
            case "MapClose":
            case "MapButton":
                CloseOrShowMapMenu();
                break;
            case "Kuma":
                Native.goDeveloperSite();
                break;
            }
        }
        // This check runs after the branch above and apart from it. An IconStation name matches no
        // switch case, so only this handler acts for it.
        if (iTransform.name.StartsWith("IconStation"))
        {
            OnButtonPressIconMoney(iTransform);
        }
    }

    public void OnButtonPressedTrainIcon(Transform iTrainIcon) {
        GUITrainPanel trainPanel = (GUITrainPanel)GUIPanelManager.GetPanel("Train");
        // The train is the grandparent of the icon's traced object. SendMessage with default
        // options requires the camera to have a followObject receiver.
        trainPanel.TargetTrain = iTrainIcon.GetComponent<IconStationMoney>().traceObject.transform.parent.parent.gameObject;
        trainPanel.Show();
        Camera.mainCamera.gameObject.SendMessage("followObject", trainPanel.TargetTrain.GetComponent<TrainController>().selectableObject.gameObject);
    }

    public void OnButtonPressIconMoney(Transform iconMoney){
        SoundController.PlaySE(SEClips.MONEY_GET);
        Transform traceObject = iconMoney.GetComponent<IconStationMoney>().traceObject;
        iconMoney.GetComponent<IconStationMoney>().Pressed();

        GameObject label = (GameObject)(GameObject.Instantiate( (GameObject)Resources.Load("Prefab/IconStationMoneyLabel") ));
        // The label reads Profits before it is reset. With 1200 pending, it shows "+1200", funds
        // rise by 1200 and Profits becomes 0.
        label.GetComponent<exSpriteFont>().text = "+" + traceObject.GetComponent<StationRules>().connectedStation.Profits;
        label.GetComponent<IconStationMoney>().SetTraceObject(traceObject);
        label.GetComponent<IconStationMoney>().ShowLabel();

        //一旦ガワで受け取る
        GlobalObjects.GetInstance().PlayerFinances.AddFunds(traceObject.GetComponent<StationRules>().connectedStation.Profits);
        traceObject.GetComponent<StationRules>().connectedStation.Profits = 0;
    }


    public void OnButtonPanelPressed(Transform button) {
        // With no trains, a dialog is shown and the Train panel stays closed.
        if (button.name == "Train" && RouteManager.sInstance.Trains.Count == 0)
        {
            GUIDialog.Show(GameString.GetString("DIALOG_NO_TRAIN"), GUIDialog.GUIDialogButton.OK);
            return;
        }
        GUIPanelManager.Show(button.name);
    }

    public void OnButtonBuildPressed(Transform button) {
        GUIPanelManager.Show(button.name);
    }

    public void OnButtonTrainPressed(Transform button) {
        GUIPanelManager.Show(button.name);
    }

    public void OnButtonItemPressed(Transform button) {
        GUIPanelManager.Show(button.name);
    }

    public void OnButtonQuestPressed(Transform button)
    {
        GUIPanelManager.Show(button.name);
    }

    /// <summary>
    /// When the map is open, Escape performs the same three closing steps as the map button's close
    /// branch.
    /// </summary>
    public override void OnEscape() {
        base.OnEscape();
        if (MapMenu != null)
        {
            CloseMapMenu();
            MapCamController.sInstance.Disable();
            GlobalObjects.CameraInputSetDefault();
        }
    }

    void Start() {
        RefreshHonor();

        // When the AdsRemover item is owned and the quest ID is 7 or higher, the bottom anchor is
        // moved to 0.055 of the viewport.
        if (ItemController.GetInstance().GetItemCount("AdsRemover") > 0 && QuestManager.GetInstance().CurrentQuestID >= 7)
        {
            BottomViewportPosition.y = 0.055f;
        }
    }
    
    /// <summary>
    /// The ticker adds up scaled frame time and resets to 0 when it passes 1. With 0.3 s frames it
    /// fires on the fourth frame at 1.2, and the extra 0.2 is dropped.
    /// </summary>
    float timeTicker = 0;
    float timeTickerThreshold = 1.0f;
    
    void Update() {
        base.Update();

        timeTicker += Time.deltaTime;
        if (timeTicker > timeTickerThreshold) {
            timeTicker = 0;
            RequestTimeUpdate();
            if (GUIPanelManager.IsDefaultPanelState()) {
                sInstance.IconPool.SetActiveRecursively(true);
            }
        }
    }

    void RequestTimeUpdate() {
        GlobalTimeReply(GlobalTimeHelper.sInstance.GetGlobalTimeAndDayLength());
    }

    public void GlobalTimeReply(CurrentTimeDayLength currentTimeDayLength) {
        float currentTime = currentTimeDayLength.CurrentTime;
        float dayLength = currentTimeDayLength.DayLength;


        // For example, time 300 in a 1200-long day gives 0.25. That is 6 in the 24-hour scale and
        // 21600 day-seconds, so minute is 21600 % 3600 / 60 = 0.
        float dayPercent = currentTime / dayLength;
        
        float dayTime = 24 * dayPercent;

        float daySec = 86400 * dayPercent;

        float hour = daySec / (60 * 60);
        float minute = (daySec) % (60 * 60) / 60;
        
        int ihour = (int)Mathf.Floor(dayTime);
        
        int iminute = (int)Mathf.Floor(minute);

        // The angle is the day fraction times 360 plus 180. At 0.25 the sun/moon is turned 270
        // degrees about the back axis.
        SunMoon.transform.localRotation = Quaternion.AngleAxis(dayPercent * 360 + 180, Vector3.back);
       
        // A stored value of zero counts as having no earlier sample, so the first reply only
        // records the fraction.
        if (LastDayPercent != 0.0f)
        {
            //一日が回ったとき
            if (LastDayPercent > dayPercent) {
                StationManager.sInstance.AddBusinessProfits();
            }
            //真夜中0時を通ったとき
            if (LastDayPercent < 0.5f && 0.5f <= dayPercent)
            {
                StationManager.sInstance.AddBusinessProfits();
            }
        }
        LastDayPercent = dayPercent;
    }
}
