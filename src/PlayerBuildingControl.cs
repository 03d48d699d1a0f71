using System;
using UnityEngine;

/// <summary>
/// This class is responsible for all player buildings.  This includes any tower.
/// </summary>
[Serializable]
public class PlayerBuildingControl : MonoBehaviour{
	
	public int BuildingSetupIndex = -1;
	
	/// <summary>
	/// The type of this PlayerBuilding.
	/// </summary>
	private PlayerBuildings playerBuildingType;
	
	/// <summary>
	/// The rules target.
	/// </summary>
	private GameObject rulesTarget;

	/// <summary>
	/// The processing time.
	/// </summary>
	public float ProcessingTime = 10.0f;
	
	/// <summary>
	/// The city controller rules.
	/// </summary>
	public GameObject cityControllerRules;
	
	/// <summary>
	/// The name of the parent.
	/// </summary>
	public string parentName;
	
	/// <summary>
	/// The is builiding flag.  If true, this player building is under construction.
	/// </summary>
	public bool IsBuiliding;
	
	/// <summary>
	/// The is established flag.  If true, this player building is completed.
	/// </summary>
	public bool IsEstablished;
	
	/// <summary>
	/// The current time in processing location building.
	/// </summary>
	public float CurrentTime;
	
	/// <summary>
	/// The intended building rotation.
	/// </summary>
	public int intendedBuildingRotation;
	
	/// <summary>
	/// The is connected flag.  If true, this player building is connected to a city.
	/// </summary>
	public bool IsConnected;
	
	public SEClips BuildCompleteSound = SEClips.BUILD_HOUSE;
	
	/// <summary>
	/// The m timer.
	/// </summary>
	private float mTimer;
	
	/// <summary>
	/// The m color mesh.
	/// </summary>
	private ColorMesh mColorMesh;
	
	/// <summary>
	/// The m gauge.
	/// </summary>
	private GeneralGauge mGauge;
	
	/// <summary>
	/// The m check interval.  This is a clock tick on when to complete the building.
	/// </summary>
	private float mCheckInterval = 1f;
	
	/// <summary>
	/// The buildingGriddable.
	/// </summary>
	public BuildingGriddable buildingGriddable;
	
	/// <summary>
	/// The lookForCityDistance. this is how close the building must be to a city
	/// to automatically connect.
	/// </summary>
	int lookForCityDistance = 100;
	
	/// <summary>
	/// The is tutorial.
	/// </summary>
	bool IsTutorial = false;
	
	/// <summary>
	/// Disabled from the start, so Update runs only while StartBuild has a build in progress.
	/// </summary>
	void Awake (){
		rulesTarget = EL_Singleton<GlobalObjects>.GetInstance().RulesTarget.gameObject;
		enabled = false;
	}
	
	/// <summary>
	/// Starts the construction of this PlayerBuilding.
	/// </summary>
	public void StartBuild(){
		// Completed sends to cityControllerRules, so that object must be assigned before an
		// established building reaches Completed.
		ConnectToCity();
		
		IsBuiliding = true;
		mTimer = Time.time;
		
		if(IsEstablished){
			enabled = false;
			StartEstablished();
		}else{
			mColorMesh = GetComponent<ColorMesh>();
			mColorMesh.SetMaterialColor(new Color(1.0f, 1.0f, 1.0f, 0.5f));
			
			GameObject gaugeObject = GameObject.Instantiate(Resources.Load("Prefab/Gauge")) as GameObject;
			mGauge = gaugeObject.GetComponent<GeneralGauge>();
			mGauge.SetTraceObject(transform);
			mGauge.SetProgressValue(ProcessingTime, CurrentTime);
			enabled = true;
		}
		
		// tutorial start
		if( GUIPanelManager.GetTutorialSequence() == 3 && GUIPanelManager.GetTutorialStep() == 8 ){
			enabled = false;
		}
		if( GUIPanelManager.GetTutorialSequence() == 4 && GUIPanelManager.GetTutorialStep() == 8 ){
			enabled = false;
		}
	}
			
		void Update(){
			// Progress moves in steps of a little over mCheckInterval of real time. CurrentTime
			// adds up, so a saved value continues where it stopped. With ProcessingTime 10,
			// completion comes on the check where the sum first passes 10, which is about ten
			// checks.
			if (!IsEstablished && Time.time - mTimer > mCheckInterval){
				CurrentTime += (Time.time - mTimer);
				
				if (mGauge != null){
					mGauge.SetProgressValue(ProcessingTime, CurrentTime);
				}
				
				if (CurrentTime > ProcessingTime){
					Established();
				}
				
				mTimer = Time.time;
			}
		}
		
		
		/// <summary>
		/// Established this instance.
		/// </summary>
		public void Established()
		{
			SoundController.PlaySE( BuildCompleteSound );
			
			mColorMesh = GetComponent<ColorMesh>();
			mColorMesh.ResetMaterial();
			
			IsEstablished = true;
			enabled = false;
			
			if (mGauge != null){
				Destroy(mGauge.gameObject);
				mGauge = null;
			}
			
			string msg = GameString.GetString("MSG_BUILD_COMPLETE");
			// BuildingSetupIndex must be a valid index into sBuildingsToSetup by now. The default
			// -1 would throw.
			string title = GameString.GetString( BuildingSetups.sBuildingsToSetup[ BuildingSetupIndex ].Name );
			MessageArea.AddConsumeMessage( string.Format(msg,title) );
			
			Completed();

			// tutorial auto increment
			if( GUIPanelManager.GetTutorialSequence() == 3 && GUIPanelManager.GetTutorialStep() == 9 ){
				GUIPanelManager.sInstance.TutorialPanel.Next();
			}
			if( GUIPanelManager.GetTutorialSequence() == 4 && GUIPanelManager.GetTutorialStep() == 9 ){
				GUIPanelManager.sInstance.TutorialPanel.Next();
			}
		}
		
		public PlayerBuildings Type
		{
			get { return this.playerBuildingType; }
			set { this.playerBuildingType = value; }
		}
		
		
		/// <summary>
		/// Starts the established.
		/// </summary>
		public void StartEstablished(){
			IsEstablished = true;
			enabled = false;
			Completed();
		}
		
		
		/// <summary>
		/// Connects to city.
		/// </summary>
		public void ConnectToCity(){
			if (IsConnected){
				return;
			}
			
			// The flag is set before the message, so repeated calls send only one connect request.
			IsConnected = true;
			
			rulesTarget.SendMessage("ConnectPlayerBuildingToClosestCity", this);
		}
		
		/// <summary>
		/// Disconnects to city.
		/// </summary>
		public void DisconnectToCity(){
			cityControllerRules.SendMessage("DisconnectBuilding", this);
		}
		
		/// <summary>
		/// Completed this instance.
		/// </summary>
		public void Completed(){
			cityControllerRules.SendMessage("CompletePlayerBuilding", this);
		}
				
		/// <summary>
		/// Serialize this instance.
		/// </summary>
		public string Serialize(){
			// Field order is fixed and read back by position in Deserialize. parentName must not
			// contain '|', or the fields after it would shift.
			return BuildingSetupIndex 							+ "|" +												// 0
				IsBuiliding 									+ "|" +												// 1
				IsEstablished 									+ "|" + 											// 2
				ProcessingTime 									+ "|" +												// 3
				CurrentTime 									+ "|" +												// 4
				parentName 										+ "|" +												// 5
				intendedBuildingRotation;																			// 6
		}
		
		/// <summary>
		/// Deserialize the specified data.
		/// </summary>
		public void Deserialize( string data ){
			
			char[] delineation = new char[]{'|'};
			// At least seven fields are required, or indexing throws. The booleans, written as
			// "True" or "False", parse back through bool.Parse.
			string[] splitArray = data.Split(delineation);
			
			BuildingSetupIndex = int.Parse(splitArray[0]);
			IsBuiliding = bool.Parse( splitArray[1] );
			IsEstablished = bool.Parse( splitArray[2] );
			ProcessingTime = float.Parse( splitArray[3] );
			CurrentTime = float.Parse( splitArray[4] );
			parentName = splitArray[5];
			intendedBuildingRotation = int.Parse( splitArray[6] );
		}	
}
