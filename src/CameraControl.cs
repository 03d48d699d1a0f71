/*
 * Drives the main camera through three modes: free panning over the map, following a selectable
 * object's view points, and a top-down orthographic build view. When free, the rigidbody is pushed
 * by mouse drags. Update then pins its height to the map surface plus the height from
 * camHeightObject, and it pulls the camera back when it leaves valid terrain. Following parents
 * the camera to a view point from the object's SelectableObject. followingObject_ and the stored
 * original pose let unfollowObject return the camera to where it was. Build view keeps its own
 * stored pose, and so does free camera mode.
 */
using UnityEngine;

public class CameraControl : MonoBehaviour {

  public bool tempDragOn = false;
  public float cameraHeight = 50f;
  public Vector3 originalOffset = Vector3.zero;
  public float cameraSpeed = 50f;
  public Vector3 lastMousePos = Vector3.zero;
    
  public float terrainHeight = 185.6882f;
    public PossibleActions actionToTake = PossibleActions.doNothing;


    /// <summary>
    /// Set in Awake and read by other components to reach the camera.
    /// </summary>
    public static CameraControl sInstance;

    public Vector3 gameStartPosition;
    public Quaternion gameStartRotation;

    public Vector3 preBuildViewPosition;
    public Quaternion preBuildViewRotation;
    public Vector3 originalPosition_;
    public Quaternion originalRotation_;
    public GameObject camHeightObject;
    public Vector3 offset_ = new Vector3(0,4f,-8f);
    public bool followingObject_ = false;
    public GameObject followObject_ = null;
    public Vector3 lastCameraPosition = Vector3.zero;
    public GameObject buildViewTarget;
    public Vector3 setToBuildViewInitialPos;
    public bool inBuildView = false;
    public GameObject guiGroup = null;
    public int currentFollowObject = 0;
    public GameObject trainGuiGroup = null;
    public GameObject genericTweenPlayer = null;

    /// <summary>
    /// Frame counter for the periodic terrain-zone check in Update.
    /// </summary>
    public int thirdUpdate = 0;

    public float OrthoSizeHeightMultiply;
    public float MaxMass;
    public float MultiplyMaxMass;
    public float MaxDrag;
    public float MultiplyMaxDrag;
    private float mMaxHeight;
    private float mMinHeight;
    private Vector3 mStoredCameraPosition;
    private Quaternion mStoredCameraRotation;

    public Light DirectionalLight;

    public RotateAroundObject selectedRotateAroundObject;

    /// <summary>
    /// Takes the scene pose as the start pose unless one was set beforehand. For rotation, "unset"
    /// means still equal to the quaternion literal below.
    /// </summary>
    void Awake(){
        sInstance = this;
        
        if (gameStartPosition == Vector3.zero)
        {
            gameStartPosition = gameObject.transform.position;   
        }

        if (gameStartRotation == new Quaternion(-0.5f, -0.5f, -0.5f, -0.5f))
        {
            gameStartRotation = gameObject.transform.rotation;   
        }
        
    }

    void OnDrawGizmos() {
        Gizmos.color = Color.red;
        Gizmos.DrawSphere(transform.position,5f);
   }

    /// <summary>
    /// Passing true stores the pose, freezes the rigidbody and disables this component and the
    /// height controller. Passing false restores them all. The stored pose is only meaningful after
    /// a true call.
    /// </summary>
    public void SetFreeCameraMode(bool freeMode)
    {
        if (freeMode)
        {
            mStoredCameraPosition = transform.position;
            mStoredCameraRotation = transform.rotation; ;
            CameraHeightController.sInstance.enabled = false;
            camera.near = 20f;
            rigidbody.constraints = RigidbodyConstraints.FreezeAll;
            this.enabled = false;
        }
        else
        {
            transform.position = mStoredCameraPosition;
            transform.rotation = mStoredCameraRotation;
            CameraHeightController.sInstance.enabled = true;
            rigidbody.constraints = RigidbodyConstraints.None;
            this.enabled = true;
        }
    }

   /// <summary>
   /// On any camera other than the main one, the component removes itself. Destroy takes effect at
   /// the end of the frame, so the rest of Start still runs. The height limits read here scale mass
   /// and drag in Update.
   /// </summary>
   void Start () {
       LightCameraEnabled(false);
       if (Camera.main.gameObject != gameObject)
       {
           Destroy(this);
       }
      BroadcastMessage ("DisableRangeMask", SendMessageOptions.DontRequireReceiver);

      mMaxHeight = camHeightObject.GetComponent<CameraHeightController>().MaxHeight;
      mMinHeight = camHeightObject.GetComponent<CameraHeightController>().MinHeight;
   }

    public void LightCameraEnabled(bool lightOn)
    {
        DirectionalLight.enabled = lightOn;
    }

   /// <summary>
   /// The orthographic size follows the camera height. A y of 200 with a multiplier of 0.5 gives a
   /// size of 100. Update calls this every frame while orthographic, so zooming resizes the view.
   /// </summary>
   public void SetOrthographicCamera(){
    camera.isOrthoGraphic = true;
    camera.orthographicSize = transform.position.y * OrthoSizeHeightMultiply;
    camera.near = -300f;
   }

    public void SetPerspectiveCamera(){
      camera.isOrthoGraphic = false;
      camera.fieldOfView = 80;
   }

  public void DefaultToFirstTrain(){
    if(!followingObject_){
        TrainHandler.EmulateFirstTrainButtonClick();
    }
  }

   /// <summary>
   /// Picks the menu path when nothing is followed yet, otherwise the info/select path.
   /// </summary>
   public void DetermineAppropriateFollow(GameObject selectableGO) {
      if(followingObject_){
         InfoOrSelectButtonFollowObject(selectableGO);
      }else{
       mainMenuFollowObject(selectableGO);
      }
   }
  
   /// <summary>
   /// The pose before the first follow is stored only once, so chained follows still return to it.
   /// Resetting the index to -1 lets cycleFollowCamera step to view 0.
   /// </summary>
   public void InfoOrSelectButtonFollowObject (GameObject selectableGO) {
      followObject_ = selectableGO;
      SelectableObject _selectable = selectableGO.GetComponent<SelectableObject>();
      SelectableObjectType _selectableObjectType = _selectable.type;
      if (!followingObject_) {
         originalRotation_ = this.transform.rotation;
         originalPosition_ = this.transform.position;
         followingObject_ = true;
      }


      currentFollowObject = -1;
      cycleFollowCamera();
    
    
      if(!guiGroup){
       guiGroup = GameObject.Find("Button(bInfo)");
      }
      guiGroup.SendMessage("SetInfoTarget",selectableGO, SendMessageOptions.DontRequireReceiver);
      guiGroup.SendMessage("SetInfoType",_selectableObjectType, SendMessageOptions.DontRequireReceiver);

      followingObject_ = true;
   }

    /// <summary>
    /// When a follow is already active, only the target changes. The camera stays parented to the
    /// old view point and the info panel is not told.
    /// </summary>
    public void mainMenuFollowObject(GameObject ob){
      followObject_ = ob;
      SelectableObject _selectable = ob.GetComponent<SelectableObject>();
      SelectableObjectType _selectableObjectType = _selectable.type;
      if(!guiGroup){
       guiGroup = GameObject.Find("Button(bInfo)");
      }

      if(!followingObject_){
       currentFollowObject = -1;  
       originalRotation_ = this.transform.rotation;
       originalPosition_ = this.transform.position;
       followingObject_ = true;
       cycleFollowCamera();
       guiGroup.SendMessage("SetInfoTarget",ob, SendMessageOptions.DontRequireReceiver);
       guiGroup.SendMessage("SetInfoType",_selectableObjectType, SendMessageOptions.DontRequireReceiver);
      }
      followingObject_ = true;
   }


   public void getCurrentFollowObject(GameObject obCallback){
    obCallback.SendMessage("setCurrentFollowObject_Callback",followObject_);
   }

    /// <summary>
    /// Shows the drive-train button only when the new target is a Train.
    /// </summary>
    public void followObject(GameObject ob) {
        SelectableObject _selectable = ob.GetComponent<SelectableObject>();
        // Objects without SelectableObject are ignored; the current target stays.
        if (_selectable != null)
        {
            followObject_ = ob;
            SelectableObjectType _selectableObjectType = _selectable.type;

            if (!followingObject_)
            {
                currentFollowObject = -1;
                originalRotation_ = this.transform.rotation;
                originalPosition_ = this.transform.position;

                followingObject_ = true;
                cycleFollowCamera();

            }

            if (trainGuiGroup != null)
            {
                if (_selectableObjectType != SelectableObjectType.Train)
                {
                    trainGuiGroup.SendMessage("DisableDriveTrainButton");
                }
                else
                {
                    trainGuiGroup.SendMessage("EnableDriveTrainButton");
                }
            }
            followingObject_ = true;
        }
   }

    /// <summary>
    /// Jumps straight to view point pt when it exists. Parenting makes the camera move with that
    /// point.
    /// </summary>
    public void setFollowCameraToArrayPoint(int pt)
    {
        GameObject[] _cameraViewObjects = followObject_.GetComponent<SelectableObject>().getCameraViewObjects();

        if (followingObject_ && _cameraViewObjects != null && _cameraViewObjects.Length > pt)
        {
            currentFollowObject = pt;
            transform.position = _cameraViewObjects[currentFollowObject].transform.position;
            transform.rotation = _cameraViewObjects[currentFollowObject].transform.rotation;
            transform.parent = _cameraViewObjects[currentFollowObject].transform;
        }
    }


    /// <summary>
    /// Steps to the next view point and wraps around: with 3 points, index 2 becomes 3 and then 0.
    /// It also switches any RotateAroundObject found on the view point's grandparent, disabling the
    /// one used before.
    /// </summary>
    public void cycleFollowCamera() {
     GameObject[] _cameraViewObjects = followObject_.GetComponent<SelectableObject>().getCameraViewObjects();

     if(followingObject_ && _cameraViewObjects!=null && _cameraViewObjects.Length > 0){
        
        currentFollowObject++;

        if(currentFollowObject>=_cameraViewObjects.Length){
          currentFollowObject = 0;
        }

        transform.position = _cameraViewObjects[currentFollowObject].transform.position;
        transform.rotation = _cameraViewObjects[currentFollowObject].transform.rotation;
        transform.parent = _cameraViewObjects[currentFollowObject].transform;
        
        if(selectedRotateAroundObject != null){
        selectedRotateAroundObject.enabled = false;   
        selectedRotateAroundObject = null;
        }
        selectedRotateAroundObject = transform.parent.parent.GetComponent<RotateAroundObject>();
        if(selectedRotateAroundObject != null){
            selectedRotateAroundObject.enabled = true;
        }

      }
   }

  /// <summary>
  /// Decrementing before the cycle keeps the same view index for the new target. Index 1 goes to 0
  /// and back to 1. If the new target has fewer points, it wraps to 0.
  /// </summary>
  public void ResetFollowCamera(GameObject ob) {
   followObject_ = ob;   
   SelectableObject _selectable = ob.GetComponent<SelectableObject>();
   SelectableObjectType _selectableObjectType = _selectable.type;
   
    if (guiGroup == null)
    {
        guiGroup = GameObject.Find("Button(bInfo)");
    }    
      
    if (guiGroup != null)
    {
        guiGroup.SendMessage("SetInfoTarget",ob, SendMessageOptions.DontRequireReceiver);
        guiGroup.SendMessage("SetInfoType",_selectableObjectType, SendMessageOptions.DontRequireReceiver);
    }

    currentFollowObject--;
    cycleFollowCamera();
   

  }

   /// <summary>
   /// Returns to the pose stored when following began and detaches from the view point.
   /// </summary>
   public void unfollowObject() {
     if (followingObject_) {
      followingObject_ = false;      
      transform.parent = null;
      transform.rotation = originalRotation_;
      transform.position = originalPosition_;
     }
   }

   /// <summary>
   /// Reuses the follow flag, so unfollowObject would also leave world view. unsetToWorldView goes
   /// to the game-start pose instead.
   /// </summary>
   public void setToWorldView() {
       GameObject _cameraTargetGO = GameObject.Find("WorldViewCameraPosition");
     if (!followingObject_) {
      originalRotation_ = this.transform.rotation;
      originalPosition_ = this.transform.position;

      transform.position = _cameraTargetGO.transform.position;
      transform.rotation = _cameraTargetGO.transform.rotation;
      transform.parent = _cameraTargetGO.transform;
      followingObject_ = true;
     }
   }
   
   public void unsetToWorldView() {
      this.transform.parent = null;
      this.transform.rotation = gameStartRotation;
      this.transform.position = gameStartPosition;
      followingObject_ = false;
   }

   public void SetToBuildView(){
    // Entering is skipped while following or already in build view.
    if(!followingObject_ && !inBuildView){
      SetOrthographicCamera();
      preBuildViewRotation = transform.rotation;
      preBuildViewPosition = transform.position;
      
      // Places the camera straight above the map point at screen centre, as far away as it was
      // before, looking down. A camera 100 units from that point ends up 100 units above it.
      Vector3 _currentPos = GridArithmetic.CentreScreenMapCoords();

      buildViewTarget = new GameObject();
      buildViewTarget.transform.position = _currentPos;
      
      float _currentDistance = Vector3.Distance(this.transform.position,_currentPos);
      this.transform.position = _currentPos + new Vector3(0,_currentDistance,0);
      setToBuildViewInitialPos = this.transform.position;
      transform.LookAt(buildViewTarget.transform);
      
      // Shows every station's city range beacon and switches train icons to the build-view pool
      // while building.
      foreach(GameObject _currentStation in StationManager.sInstance.StationList){
        _currentStation.GetComponent<StationRules>().connectedCity.SendMessage ("EnableRangeMask");
      }

      foreach(TrainController _currentTrainController in EL_Singleton<TrainGenerator>.GetInstance().GeneratedTrainList){
          _currentTrainController.TrainIcon.GetComponent<IconStationMoney>().SetPoolObject(Level01GlobalRules.sInstance.BuildIconPool.transform);
          _currentTrainController.TrainIcon.active = true;
      }
     inBuildView = true;
   }
   }
  
  /// <summary>
  /// Restores perspective and rotation, then moves the camera back along -z by the current height.
  /// Train icons go back to the face-icon pool.
  /// </summary>
  public void UnSetToBuildView(){
    if(inBuildView){
     SetPerspectiveCamera();
     Camera.mainCamera.near = 10f;
      
     Vector3 _currentMovement = transform.position - setToBuildViewInitialPos;
      
     transform.position += Vector3.back * cameraHeight;
     transform.rotation = preBuildViewRotation;
     Destroy(buildViewTarget);
    
     foreach(GameObject _currentStation in StationManager.sInstance.StationList){
        _currentStation.GetComponent<StationRules>().connectedCity.SendMessage ("DisableRangeMask"); 
     }
   }
    foreach(TrainController _currentTrainController in EL_Singleton<TrainGenerator>.GetInstance().GeneratedTrainList){
        _currentTrainController.TrainIcon.GetComponent<IconStationMoney>().SetPoolObject(Level01GlobalRules.sInstance.FaceIconPool.transform);
        _currentTrainController.TrainIcon.active = true;
    }
    inBuildView = false;
  }

   /// <summary>
   /// Camera control pauses while a message box or the first child of the tutorial panel is
   /// showing.
   /// </summary>
   void Update() {
    if(GUIDialog.MessageBoxes.Count>0 
           || (GUITutorialDialogPanel.sInstance != null 
           && GUITutorialDialogPanel.sInstance.transform.childCount>0
           && GUITutorialDialogPanel.sInstance.transform.GetChild(0).gameObject.active)
       ){
    return;
    }

    if (Camera.mainCamera.isOrthoGraphic)
    {
        SetOrthographicCamera();
    }

     if (!followingObject_) {
       if (!Camera.mainCamera.isOrthoGraphic)
       {
           camera.near = 10f;
       }

       cameraHeight = camHeightObject.transform.position.y;
       // Mass and drag fall linearly with height. With MaxMass 10, a multiplier of 0.5 and half
       // the maximum height, mass is 10 - 0.5*10*0.5 = 7.5.
       rigidbody.mass = MaxMass - (cameraHeight / mMaxHeight) * MaxMass * MultiplyMaxMass;
       rigidbody.drag = MaxDrag - (cameraHeight / mMaxHeight) * MaxDrag * MultiplyMaxDrag;

       if (Input.GetMouseButtonDown (0)) {
         lastMousePos = new Vector3 (Input.mousePosition.x, Input.mousePosition.y, 0.0f);
       }

       //Zero-out Y velocity
       Vector3 _vel = rigidbody.velocity;
       _vel.y = 0;
       rigidbody.velocity = _vel;       

       // Snaps to the map surface, or to terrainHeight when the lookup returns (-1,-1,-1), and
       // never lower than terrainHeight. The height offset is then added on top.
       Vector3 _clampVec = GridArithmetic.GetMapHeightAtLocation(transform.position);
       if (_clampVec != new Vector3(-1, -1, -1))
       {
           transform.position = _clampVec;
       }
       else
       {
           Vector3 _p = transform.position;
           _p.y = terrainHeight;
           transform.position = _p;
       }
       
       if (transform.position.y < terrainHeight)
       {
           Vector3 _p = transform.position;
           _p.y = terrainHeight;
           transform.position = _p;
       }


       Vector3 _currentTrans = transform.position;
       _currentTrans.y += cameraHeight;
       transform.position = _currentTrans;

     // Runs once every four frames, first on the fifth frame. If the zone at the new position
     // casts to 0, the camera goes back to the last checked position and stops.
     if(thirdUpdate >3){
      if((byte)TerrainGrid.GetTerrainZone(transform.position)<1){
        rigidbody.velocity = Vector3.zero;
        transform.position = lastCameraPosition;
      }
      lastCameraPosition = transform.position;
      thirdUpdate = 0;
     }
     thirdUpdate ++;
     } else {
       // While following, the camera sits exactly on its view point. A point named
       // "FollowCameraPos" gets a closer near plane.
       rigidbody.velocity = Vector3.zero;
       if (followObject_ != null) {
         transform.localPosition = Vector3.zero;
          GameObject[] _cameraViewObjects = followObject_.GetComponent<SelectableObject>().getCameraViewObjects();
        
         if(_cameraViewObjects[currentFollowObject].name == "FollowCameraPos"){
           camera.near = 1f;
         }else{
           camera.near = 10f;
         }
         
       } else {
          camera.near = 10f;
       }
     }
   }
    public void SetVelocityToZero()
    {
        rigidbody.velocity = Vector3.zero;
    }
  /// <summary>
  /// Pushes the camera against the mouse motion, with screen x mapped to world x and screen y to
  /// world z. A move from (100,100) to (110,90) applies (-10,0,10) times cameraSpeed. The first
  /// call after ResetDrag only records the position.
  /// </summary>
  public void CameraDrag(Vector3 mouseLocation){
   if(lastMousePos == new Vector3(0,0,0)){
    lastMousePos = mouseLocation;
   }
   rigidbody.AddForce(new Vector3(lastMousePos.x-mouseLocation.x, 0f, lastMousePos.y-mouseLocation.y)*cameraSpeed);
   lastMousePos = mouseLocation;
  }

   public void ResetDrag(){
    lastMousePos = new Vector3(0,0,0);
   }

  /// <summary>
  /// With both actionToTake set to dragCamera and tempDragOn true, the drag is applied twice per
  /// call.
  /// </summary>
  public void AcceptInput(Vector3 mouseLocation){
   switch (actionToTake){
    case PossibleActions.dragCamera:
     CameraDrag(mouseLocation);
     break;
    case PossibleActions.doNothing:
     break;
    default:
     break;
   }
   if(tempDragOn){
    CameraDrag(mouseLocation);
   }
  }

   /// <summary>
   /// Unrecognised strings fall back to doNothing.
   /// </summary>
   public void SetActionToTake(string actionString) {
         switch (actionString) {
             case "dragCamera":
                 actionToTake = PossibleActions.dragCamera;
                 break;
             case "doNothing":
                 actionToTake = PossibleActions.doNothing;
                 break;
             default:
                 actionToTake = PossibleActions.doNothing;
                 break;
         }
   }

    /// <summary>
    /// Sends the height and slot to the object named SaveHandler, which must have a
    /// SaveCameraHeightReply receiver.
    /// </summary>
    public void SaveCameraHeight(int saveSlot)
    {
        FloatAndInt _TempCamFloatAndInt = new FloatAndInt(cameraHeight,saveSlot);

        GameObject.Find("SaveHandler").SendMessage("SaveCameraHeightReply", _TempCamFloatAndInt);
    }

    /// <summary>
    /// Moves the height object. Update then reads its y into cameraHeight on the next free-camera
    /// frame.
    /// </summary>
    public void SetCameraHeight(float height)
    {
        Vector3 _p = camHeightObject.transform.position;
        _p.y = height;
        camHeightObject.transform.position = _p;
    }
}
