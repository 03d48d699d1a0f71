/*
 * Drives one train along a queue of station platforms: it builds paths between neighbouring
 * platforms, moves the train's bone sections along the routes every frame, and runs back and forth
 * between the ends of the queue. Update starts the UpdateTrain coroutine each frame. That
 * coroutine runs CheckStart until the way ahead is clear. After that, each frame it updates speed,
 * brakes for occupied zones or the arrival platform, advances every section and leaves placement
 * to PlaceTrain. PlaceTrain carries sections across station and junction boundaries and sets
 * _reachedDestination, which CheckDestination uses to pause, report the trip and pick the next
 * path. The _waiting, _started and _slowing flags are shared by all these steps and decide which
 * of them act in a given frame.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class TrainController : MonoBehaviour
{
	#region members

	/// <summary>
	/// Sections keyed by bone name. "Bone01" is the lead section: its crossings pop the route
	/// stack, and its position sets the speed cap and the braking distances.
	/// </summary>
	Dictionary< string, TrainSection > _trainSections;
	RouteManager _routeManager;
	IRoute _currentRoute;

	/// <summary>
	/// Head distance along the path since departure, set by LoadRoute and compared with the
	/// departure platform's exit distance before that platform is freed.
	/// </summary>
	float _distanceInPath;
	/// <summary>
	/// Sum of bone spacing from the last section load; also the head's starting distance when
	/// _directionStart is set.
	/// </summary>
	float _trainLength;
	public bool _reloadTrainFlag;
	public int _numberOfCarriagesTotal;
	public int _numberOfCarriagesCurrent;
	/// <summary>
	/// Carriage count applied by the next LoadRoute while _reloadTrainFlag is set;
	/// _numberOfCarriagesCurrent only takes this value there.
	/// </summary>
	public int _changeCarriagesTo;
	/// <summary>
	/// When true, the next LoadRoute starts the head one train length into the route rather than
	/// past the departure platform's exit distance; CheckDestination sets it again when a trip
	/// turns back on the same platform key.
	/// </summary>
	public bool _directionStart = true;
	public bool _reachedDestination;
	public bool _waiting;
	public bool _pauseUpdate;
	public bool _slowing;
	public bool _started;
	public bool _arrived;
	public float _audioLevel = 1.0f;
	[SerializeField]
	public float MaxAcceleration = 4.0f;
	[SerializeField]
	public float MaxVelocity = 20.0f;
	[SerializeField]
	private float slowDownFactor = 1.0f;
	[SerializeField]
	private float arrivalSlowDownDistance = 300.0f;
	[SerializeField]
	private float zoneSafeDistance = 30.0f;

	AudioSource _audio;
	AudioSource _brakeSound;
	AudioSource _departSound;


	/// <summary>
	/// Paths keyed by starting platform, built by LoadPath; null until a queue of two or more
	/// platforms has produced a full set.
	/// </summary>
	Dictionary< StationRailNode, PathData> _pathData = null;
	PathData _currentPath;
	/// <summary>
	/// Routes still ahead on the current path, with the next one to enter on top; popped as the
	/// lead section crosses into each route.
	/// </summary>
	Stack< IRoute > _currentRouteStack;
	/// <summary>
	/// Speed cap for the node under the lead section, from GetNodeMaxVelocity.
	/// </summary>
	float _currentMaxVelocity;
	public float _velocity;
	float _acceleration;
	List< StationRailNode > _stationQueue = new List< StationRailNode > ();

	public TrainTypes trainType;

	int daysProfit;
	int daysCost;
	int yesterdaysProfit;
	int yesterdaysCost;
	public int carriageProfits = 100;
	public bool _visible = true;
	int _displayInterval = 1;
	int _maxPossibleCarriageNumber = 6;
	float _lastControllingTime = -1;
	float _tripStartTime = -1;

	float globalTimeTicker = 0.0f;
	float globalTimeThreshold = 1.0f;
	float velocityTimeTicker = 0.0f;
	float velocityTimeThreshold = 1.0f;
	public GameObject TrainIcon;

	#region new GUI elements
	float localTime;
	float dayLength;

	GameObject trainVelocitySubGroup;

	GameObject _targetCamera;
	GameObject deleteHandler;

	/// <summary>
	/// Set on arrival so the arrived platform is freed only once the train has run far enough past
	/// it on the next trip.
	/// </summary>
	bool _shouldFree;
	StationRailNode _shouldFreeStation;
	#endregion

	#endregion
	#region added variables from SAM3
		public String TrainName;
		[SerializeField]
		public int ArtVariety;
		public int viewTypeIndex;
		public int UpgradeLimit = 3; 
		public float bonusRate = 0.0f;
		public SelectableObject selectableObject;
		public bool ResourceTrain = false;
	#endregion
	public TrainController()
	{
		// Field initializers run before the constructor body, so this copies the default 20;
		// UpdateMaxVelocity replaces it per node once the train moves.
		_currentMaxVelocity = MaxVelocity;
	}

	void  Awake ()
	{
		//setup links to certain game objects
		_routeManager = UnityEngine.Object.FindObjectOfType(typeof(RouteManager)) as RouteManager;
		
		_targetCamera = Camera.mainCamera.gameObject;

		deleteHandler = DeleteHandler.sInstance.gameObject;
	}

	// Use this for initialization
	void  Start ()
	{
		enabled = true;
		// _visible is forced true first so that SetVisible sees a true-to-false change and hides
		// TrainIcon.
		_visible = true;
		SetVisible( false );
	}
	
	// SAM3 code
	#region added functions from SAM3
		public void SetArtVariety( int type )
		{
			ArtVariety = type;
		}
		
		public int GetArtVariety()
		{
			return ArtVariety;
		}
	// Sets the train carriage number. 
	// If num is bigger than _numberOfCarriagesTotal, it sets _numberOfCarriagesTotal to num.
		public void setTrainToNewMaxCarriages( int num)
		{
			// The total only ever grows; the intended count becomes the new total and is applied
			// by the next LoadRoute.
			if (num > _numberOfCarriagesTotal) {
				_numberOfCarriagesTotal = num;
			}
			_changeCarriagesTo = _numberOfCarriagesTotal;
			_reloadTrainFlag = true;
			
		}
		
		public int GetDisplayTrainCarriage()
		{
			
			// While a carriage change is pending, the intended count is shown, also after a
			// change down to fewer carriages than the total bought.
			return _changeCarriagesTo;
		}
		public void setNumberCarriagesTotal(int num)
		{
			if (num > _numberOfCarriagesTotal) {
				_numberOfCarriagesTotal = num;
			}			
		}
		
		public int getNumberCarriagesTotal() 
		{
			return _numberOfCarriagesTotal;
		}
		
		public void setNumberCarriagesCurrent(int num){
			// Counts above the bought total are ignored without notice; an accepted count waits
			// for the next LoadRoute.
			if(_numberOfCarriagesTotal>=num){
				_changeCarriagesTo = num;
				_reloadTrainFlag = true;				
			}
		}
		
		public int GetCarriagesIntended{
			get{
				return _changeCarriagesTo;
			}
		}
		
		public int getNumberCarriagesCurrent(){
			return _numberOfCarriagesCurrent;
		}
	#endregion
	
	
	
	
	
	public void  pauseUpdate ()
	{
		_pauseUpdate = true;
	}

	public void  unpauseUpdate ()
	{
		_pauseUpdate = false;
	}

	public void SetSoundObject( GameObject obj )
	{
		// The source plays at once when sound effects are on; UpdateTrain then sets its pitch and
		// volume every frame.
		_audio = (AudioSource)obj.GetComponent( typeof(AudioSource) );
		if(SoundController.sIsSEEnabled)
		{
			_audio.Play();
		}
	}

	public void SetBrakeSoundObject( GameObject obj )
	{
		_brakeSound = (AudioSource)obj.GetComponent( typeof(AudioSource) );
		if(SoundController.sIsSEEnabled)
		{
			_brakeSound.Play();
		}
	}

	public void SetDepartSoundObject( GameObject obj )
	{
		_departSound = (AudioSource)obj.GetComponent( typeof(AudioSource) );
		if(SoundController.sIsSEEnabled)
		{
			_departSound.Play();
		}
	}

	public void StopAllSE ()
	{
		// All three sources must already be set, since each is stopped without a null check.
		_audio.Stop();
		_brakeSound.Stop();
		_departSound.Stop();
	}

	public void ResetSoundObject()
	{
		// Clears the engine and brake sources only; the depart source stays assigned.
		if( _audio != null )
		{
			_audio.Stop();
		}
		_audio = null;
		if( _brakeSound != null )
		{
			_brakeSound.Stop();
		}
		_brakeSound = null;
	}

	/**
	 * 	Initialisation function for trains, called after clicking a spawn point on the map.
	 */
	public void Init()
	{
		LoadSections();
	}
	
	void Update()
	{
		// Before its first departure a waiting train stays hidden and skips the frame. Once
		// started, the icon follows the panel state and is hidden in train or town view.
		if ((_waiting == true) & (_started == false) & (_arrived == false)) {
			SetVisible(false);
			return;
		}
		else if (_started == true) {
			if (GUIPanelManager.IsTrainView || GUIPanelManager.IsTownView) {
				if (TrainIcon.active != false)
				{TrainIcon.active = false;}
			}
			else {
				if (TrainIcon.active != true)
				{TrainIcon.active = true;}
			}
		}
		else {
			// A train that is neither started, waiting nor just arrived keeps its icon hidden.
			if (TrainIcon.active != false & _waiting == false & _arrived == false)
			{TrainIcon.active = false;}			
		}	


		if (_visible == false) {
			// A hidden train's lead bone is parked far off the map every frame.
			_trainSections["Bone01"].gameObject.transform.position = Vector3.one * -10000;
		}

		// A new UpdateTrain instance starts every frame. The _waiting flag raised during each
		// 2-second wait makes the instances started in later frames return at once.
		StartCoroutine("UpdateTrain");

		velocityTimeTicker += Time.deltaTime;
		if (velocityTimeTicker >= velocityTimeThreshold) {
			velocityTimeTicker = 0.0f;
		}
	}

	public void setAudioLevel(float lev) {
		_audioLevel = lev;
	}
	IEnumerator UpdateTrain() {

		// Pausing or a pending wait skips the whole frame, including the start and arrival checks.
		if (_waiting || _pauseUpdate)	{	yield break;	}

		if(_started == false) {
			yield return StartCoroutine("CheckStart");
		}
		else {

			yield return StartCoroutine("CheckDestination");
			if (!_waiting && _started) {
				UpdateMaxVelocity();
				_velocity += _acceleration * Time.deltaTime;

				if ((_currentRouteStack.Count == 0) || (IsRouteClear(_currentRouteStack))) {
					if (!_reachedDestination)
					{
						// Floor of 0.1 units per frame while the way ahead is clear, so a slowed
						// train keeps creeping forward. At 60 frames per second, Time.deltaTime is
						// about 0.0167 and the floor is about 6.
						float minVelocity = 1f / 10f / Time.deltaTime;
						if (_velocity <= minVelocity) _velocity = minVelocity;
					}
				}		

				// Clamping makes _velocity exactly equal to _currentMaxVelocity while cruising,
				// which is the equality CheckZone and CheckArrival wait for before planning a
				// stop.
				if (_velocity > _currentMaxVelocity) {
					_velocity = _currentMaxVelocity;
				}
				
				if (_velocity < 0.0f) {
					_velocity = 0.0f;
				}
				

				CheckZone();
				CheckArrival();

				// Speed was already integrated above, so a deceleration chosen by CheckZone or
				// CheckArrival takes effect from the next frame.
				_distanceInPath += Time.deltaTime*_velocity;
				if( _shouldFree )
				{
					// Frees the platform left behind once the head is past twice its exit distance
					// plus the whole train length.
					if( _distanceInPath > _shouldFreeStation.Station.ExitDistance*2+_trainLength )
					{
						_shouldFreeStation.Free(this);
						_shouldFree = false;
					}
				}

				// Every section advances every frame, while PlaceTrain may run only every
				// _displayInterval frames. PlaceTrain reads these distances, so skipped frames
				// lose no travel.
				foreach(KeyValuePair<string,TrainSection> entry in _trainSections) {
					TrainSection section = entry.Value;
					section.distanceInRoute += Time.deltaTime*_velocity;
					section.distanceInLookRoute += Time.deltaTime*_velocity;
				}
				if (Time.frameCount % _displayInterval == 0) {
					PlaceTrain();
				}
				
				// pitch is speed as a fraction of MaxVelocity. The engine pitch becomes (1 +
				// pitch) / 2, which is 0.5 at rest and 1 at full speed. Volume follows speed up to
				// 0.95 of the maximum, then holds at _audioLevel.
				float pitch = _velocity/MaxVelocity;
				if( _audio != null )
				{					
				    _audio.pitch = _velocity/MaxVelocity+(1.0f-pitch)/2;
					if( pitch < 0.95 ) {
						_audio.volume = pitch * _audioLevel;
					} else {
						_audio.volume = _audioLevel;
					}
					if( _brakeSound != null )
					{
						// Hard braking below -4 sets volume to the excess deceleration, so -5
						// gives 1. Below speed 4 the formula reduces to _velocity / 4, so the
						// sound fades out toward a stop.
						if( _acceleration < -4.0f )
						{
							if(SoundController.sIsSEEnabled)
							{
								_brakeSound.Play();
							}
							_brakeSound.volume = -_acceleration - 4.0f;
							if( _velocity < 4.0f )
							{
								_brakeSound.volume = (4.0f - (4.0f - _velocity))/4.0f;
							}
						}
						else if( _velocity < 8.0f && _acceleration < -1.0f )
						{
							if(SoundController.sIsSEEnabled)
							{
								_brakeSound.Play();
							}
							// Gentle braking under speed 8 peaks at speed 4: speed 6 gives (4 - 2)
							// / 4 = 0.5, and speed 2 gives 2 / 4 = 0.5.
							if( _velocity > 4.0f )
							{
								_brakeSound.volume = (4.0f - (_velocity - 4.0f))/4.0f;
							}
							else 
							{
								_brakeSound.volume = (4.0f - (4.0f - _velocity))/4.0f;
							}
						}
						else if( _brakeSound.isPlaying ) {
							_brakeSound.Stop();
						}
					}

					// _arrived is set by CheckDestination. The depart sound plays on the first
					// moving frame after that, and clearing the flag limits it to once per
					// departure.
					if( _arrived ) {

						if(SoundController.sIsSEEnabled)
						{
							_departSound.Play();
						}
						_arrived = false;
					}
				}
			}
		}
	}
	
	/**
	 * 	Calculates the maximum velocity around the the bends.
	 */
	void UpdateMaxVelocity()
	{
		// The cap comes from the node under the lead bone. If the train is slowing and is already
		// above a new, lower cap, the planned stop is dropped so that a stop can be planned again
		// from the clamped speed. Otherwise a changed cap restores full acceleration.
		IRailNode node = _trainSections["Bone01"].currentRoute.GetCurrentNode(_trainSections["Bone01"].gameObject);
		float maxVelocity = GetNodeMaxVelocity(node);
		
		if (maxVelocity != _currentMaxVelocity) {
			_currentMaxVelocity = maxVelocity;
			if (_slowing) {
				if (_velocity > _currentMaxVelocity) {
					_slowing = false;
				}
			}
			else {
				_acceleration = MaxAcceleration;
			}
		}
	}
	
	/**
	 * 	Checks the zone ahead and slows down if a train is present. 
	 */
	void CheckZone()
	{
		// Only a cruising train, at exactly the cap, plans a stop, and only once until the zone
		// clears.
		if (_currentRouteStack.Count > 0) {
			if (!IsRouteClear(_currentRouteStack)) {
				if (!_slowing) {
					if (_velocity == _currentMaxVelocity) {
						float headDistance = _trainSections["Bone01"].distanceInRoute;
						float distance = _trainSections["Bone01"].currentRoute.Length - headDistance - zoneSafeDistance;
						if (distance < 1.0f) {
							distance = 1.0f;
						}
						
						// Constant deceleration from v² = 2ad stops the train the safe distance
						// short of the route's end: speed 20 with 100 units left gives -2. The
						// 1-unit floor keeps the divisor positive.
						_acceleration = -(_velocity * _velocity) / (2 * distance);
						_slowing = true;
					}
				}
			}
			else if (_slowing) {
				// A zone that has cleared brings back full acceleration.
				_acceleration = MaxAcceleration;
				_slowing = false;
			}
		}
	}
	
	void CheckArrival()
	{
		// With no routes left the head is on the final route. Braking starts once the remaining
		// distance plus 2 is within arrivalSlowDownDistance: speed 20 with 198 left gives d = 200
		// and a deceleration of -1. The added 2 puts the planned stop just past the route's end.
		if (_currentRouteStack.Count == 0 && !_slowing) {
			if (_velocity == _currentMaxVelocity) {
				
				float headDistance = _trainSections["Bone01"].distanceInRoute;
				float distance = _trainSections["Bone01"].currentRoute.Length - headDistance + 2f;
				if (distance <= arrivalSlowDownDistance) {
					_acceleration = -(_velocity * _velocity) / (2 * distance);
					_slowing = true;
				}
			}
		}
	}
	
	bool IsRouteClear(Stack<IRoute> routeStack) {
		bool isClear = true;
		// Reversing and then pushing gives a copy with the same top, so the caller's stack is
		// untouched and routes are checked nearest first. The stack must not be empty, because
		// Peek throws on an empty Stack.
		Stack< IRoute > tempStack = new Stack< IRoute > (routeStack.Reverse());
		
		bool crossTrack = false;
		IRoute lastRoute = tempStack.Peek();

		// Checking continues past any route whose node, picked by the path's direction (FirstNode
		// when true, LastNode when false), is an EndToEnd junction. It stops after the first
		// occupied route or the first route ending in anything else.
		while (isClear && !crossTrack && tempStack.Count > 0) {
			IRoute route = tempStack.Pop();
			
			// Each route decides whether it is clear, given the lead section's current route and
			// this train.
			isClear = route.IsClear(_trainSections["Bone01"].currentRoute, this);
			if(_currentPath.Directions[route])
			{
				if(route.FirstNode.Value.Type == "Junction" && ((JunctionRailNode)route.FirstNode.Value).Junction.Type == JunctionType.EndToEnd)
				{
					crossTrack = false;
				}
				else
				{
					crossTrack = true;
				}
			}
			else
			{
				if(route.LastNode.Value.Type == "Junction" && ((JunctionRailNode)route.LastNode.Value).Junction.Type == JunctionType.EndToEnd)
				{
					crossTrack = false;
				}
				else
				{
					crossTrack = true;
				}
			}
		}
		return isClear;
	}

	IEnumerator CheckStart() {

		// Nothing starts until LoadPath has built paths for a queue of at least two platforms;
		// until then the train waits and retries every 2 seconds.
		if (_pathData != null && _stationQueue.Count > 1) {
			if (_currentPath == null) {
				// The first trip uses the path keyed by the first queued platform.
				_currentPath = _pathData[_stationQueue[0]];
			}
			// If the lead section already sits on the path's first route, it departs in place;
			// otherwise it must first leave its current route.
			if ((_trainSections["Bone01"].currentRoute != null) && (_trainSections["Bone01"].currentRoute == _currentPath.PathFirstNode.Route)) {
				if (IsRouteClear(_currentPath.Routes)) {
					Debug.Log ("IsRouteClear");
					// The copy keeps the same pop order, and LoadRoute then pops the first route
					// into _currentRoute.
					_currentRouteStack = new Stack< IRoute > (_currentPath.Routes.Reverse());
					LoadRoute(false);
					
					_acceleration = MaxAcceleration;
					_started = true;
					_waiting = false;

					SetVisible(true);
				}
				else {
					// A blocked start holds _waiting for 2 seconds, so the clearance test runs at
					// most once per wait.
					_waiting = true;
					yield return new WaitForSeconds(2.0f);
					_waiting = false;
				}
			}
			else if (IsRouteClear(_currentPath.Routes)) {
				LeaveCurrentRoute();
				_currentRouteStack = new Stack< IRoute > (_currentPath.Routes.Reverse());
				LoadRoute(false);
				
				_acceleration = MaxAcceleration;
				_started = true;

				SetVisible(true);
				
				_waiting = false;
			}
			else {
				_waiting = true;
				yield return new WaitForSeconds(2.0f);
				_waiting = false;
			}
		}
		else {
			_waiting = true;
			yield return new WaitForSeconds(2.0f);
			_waiting = false;
		}
	}

	public void SetVisible(bool visible) {
		// The icon changes only on a real transition, and becoming visible shows it only in the
		// default panel state.
		if (!_visible && visible) {
			if (GUIPanelManager.IsDefaultPanelState())
			{TrainIcon.active = true;}
		}
		else if (_visible && !visible) {
			TrainIcon.active = false;
		}
		_visible = visible;
	}
	
	IEnumerator CheckDestination() {
		// PlaceTrain sets this when the lead section runs off the destination platform's route.
		if (_reachedDestination) {
			_waiting = true;
			// The engine and brake sources must be assigned by now, since both are used without
			// null checks.
			_audio.volume = 0.0f;
			_velocity = 0.0f;
			_brakeSound.Stop();

			yield return new WaitForSeconds(2.0f);

			// The trip time includes the 2-second dwell just waited.
			float timeForTrip = Time.time - _tripStartTime;

			_currentPath.ToStation.Station.ArrivedStation(this, timeForTrip);
			_tripStartTime = Time.time;

			_arrived = true;
			_started = false;
			_reachedDestination = false;
			_acceleration = MaxAcceleration;
			_slowing = false;
			
			_waiting = false;
			_shouldFree = true;
			// UpdateTrain frees this platform later, once the train has run past it.
			_shouldFreeStation = _currentPath.ToStation;

			// Paths are keyed by starting platform. For a queue A, B, C, LoadPath keys A (to B), B
			// (back to A), B's opposite (to C) and C (back to B's opposite). Arriving at B
			// continues from its opposite toward C. Arriving at C, when its opposite has no path,
			// the train turns back on the path keyed C with _directionStart set.
			if (_pathData.ContainsKey(_currentPath.ToStation.Opposite)) {
				_currentPath = _pathData[_currentPath.ToStation.Opposite];
			}
			else if (_pathData.ContainsKey(_currentPath.ToStation)) {
				_currentPath = _pathData[_currentPath.ToStation];
				_directionStart = true;
			}
			
			// If neither key exists, the previous path stays current and its routes are loaded
			// again.
			_currentRouteStack = new Stack< IRoute > (_currentPath.Routes.Reverse());
		}
	}
	
	
	
	
	
	#region save
	
	public Hashtable Serialize()
	{
		// Every value is stored as a string. The station queue is stored as station name and
		// platform index pairs, which Deserialize looks up again through RouteManager.
		Hashtable trainHash = new Hashtable();
		
		trainHash["Name"] = gameObject.name;
		trainHash["Waiting"] = _waiting.ToString();
		trainHash["Slowing"] = _slowing.ToString();
		trainHash["Started"] = _started.ToString();
		trainHash["Visible"] = _started.ToString();
		trainHash["CurrentMaxVelocity"] = _currentMaxVelocity.ToString();
		trainHash["Velocity"] = _velocity.ToString();
		trainHash["Acceleration"] = _acceleration.ToString();
		trainHash["TripStartTime"] = _tripStartTime.ToString();
		
		trainHash["TrainType"] = ((int)this.trainType).ToString();
		
		trainHash["ChangeCarriagesTo"] = _changeCarriagesTo.ToString();
		trainHash["CurrentTrainLength"] = _numberOfCarriagesCurrent.ToString();
		trainHash["UpgradeLimit"] = UpgradeLimit.ToString();
		
		ArrayList stationList = new ArrayList();
		
		foreach (StationRailNode platform in _stationQueue) {
			Hashtable stationHash = new Hashtable();
			
			stationHash["StationName"] = platform.Station.Name;
			stationHash["Platform"] = platform.Platform.ToString();
			
			stationList.Add(stationHash);
		}
		
		trainHash["StationQueue"] = stationList;
		
		return trainHash;
	}
	
	public void Deserialize(Hashtable data)
	{
		// Platforms are added to whatever the queue already holds, using _routeManager as set in
		// Awake.
		ArrayList stationQueue = (ArrayList)data["StationQueue"];
		
		foreach (Hashtable stationHash in stationQueue) {
			StationRailNode platform = _routeManager.GetStation((string)stationHash["StationName"]).GetPlatform(int.Parse((string)stationHash["Platform"]));
			_stationQueue.Add(platform);
		}
		
		
		// Paths are rebuilt from the restored queue; if LoadPath fails, _pathData stays as it was.
		LoadPath();
		
		if (data.ContainsKey("Visible")) {
			SetVisible(bool.Parse((string)data["Visible"]));
		}
		else {
			SetVisible(true);
		}
		// A loaded train does not resume mid-trip: with _started false, CheckStart sends it off
		// again as on a fresh start.
		_slowing = false;
		_started = false;


		
			// A saved carriage count is applied by the next LoadRoute through the reload flag.
			if (data.ContainsKey("ChangeCarriagesTo")) {
			_changeCarriagesTo = int.Parse((string)data["ChangeCarriagesTo"]);
			_reloadTrainFlag = true;
		}
		
		_tripStartTime = float.Parse((string)data["TripStartTime"]);
		UpgradeLimit = int.Parse((string)data["UpgradeLimit"]);
	}
	#endregion
	
	/**
	 * 	Places train on the map, calculates train position based on train distance on map and aligns
	 * 	train to rail.
	 */
	void PlaceTrain()
	{
		// Each section is placed on its route. If it has run past the route's end, it moves onto
		// the next route with its overshoot carried over. It is then turned toward its look point.
		foreach(KeyValuePair<string,TrainSection> entry in _trainSections) {
			TrainSection section = entry.Value;
			
			float height;
			// A null position means the section's distance lies beyond the end of its current
			// route.
			Vector3? position = section.currentRoute.PointOnRoute(section.gameObject, section.distanceInRoute, false, out height);
			if (position != null) {
				Vector3 dest = (Vector3)position;

		// The same height step is applied at every placement: terrain height at the point, plus
		// the rail's raised height, plus the sleeper offset, never below the surface height.
		dest = GridArithmetic.GetMapHeightAtLocation(dest);

				dest.y += height;
				dest.y += 0.63f;		//to account for train's height above peak of sleeper
				
				if (dest.y < _routeManager.surfaceHeight) {
					dest.y = _routeManager.surfaceHeight;
				}
				

				section.gameObject.transform.position = dest;
				
			}
			else {
				IRailNode node = section.currentRoute.GetCurrentNode(section.gameObject);

				if (node.Type == "Station") {
					StationRailNode pNode = (StationRailNode)node;

					// Reaching the destination platform ends placement for the rest of this pass,
					// and CheckDestination handles the stop.
					if (pNode == _currentPath.ToStation) {
						_reachedDestination = true;
						return;
					}
					else {
						StationRailNode opp = pNode.Opposite;

						if (opp.Route != null) {
							// A section passing any other platform continues on the route beyond
							// that platform's opposite.
							opp.Route.EnterRoute(section.gameObject, opp.GetLink());
							
							if (_currentRouteStack.Count > 0) {
								// Only the lead section pops the route stack, so the stack follows
								// the head; the other sections just change route.
								if (entry.Key == "Bone01") {
									PopRoute();
								}
								
							}
							

							// The overshoot past the platform node's start is carried onto the new
							// route; the station node's length is not subtracted here.
							float distance = section.distanceInRoute - section.currentRoute.LastNode.Value.Distance;
							section.distanceInRoute = distance;
							
							section.currentRoute = opp.Route;
							
							position = section.currentRoute.PointOnRoute(section.gameObject, section.distanceInRoute, false, out height);

							if (position != null) {
								Vector3 dest = (Vector3)position;

		dest = GridArithmetic.GetMapHeightAtLocation(dest);

								dest.y += height;
								dest.y += 0.63f;		//to account for train's height above peak of sleeper
								
								if (dest.y < _routeManager.surfaceHeight) {
									dest.y = _routeManager.surfaceHeight;
								}
								
								section.gameObject.transform.position = dest;
							}
						}
					}
				}
				else if (node.Type == "Junction") {
					// The overshoot is measured past the end of the last node, including its
					// length: a distance of 105 with a last node at 90 and length 10 carries 5
					// onto the next route.
					float distance = section.distanceInRoute - section.currentRoute.LastNode.Value.Distance - section.currentRoute.LastNode.Value.Length;
					
					JunctionRailNode jNode = (JunctionRailNode)node;
					
					LinkedListNode< IRailNode > link;
					// && binds tighter than ||. The path's own choice for this junction is used
					// when entering at the origin node of any junction type other than
					// ConnectToFollowing, EndToEnd and CrossConnectFollowing, or when entering a
					// ConnectToFollowing or CrossConnectFollowing junction at its following node.
					if ((jNode == jNode.Junction.OriginNode) 
					    && (jNode.Junction.Type != JunctionType.ConnectToFollowing) 
					    && (jNode.Junction.Type != JunctionType.EndToEnd)
					    && (jNode.Junction.Type != JunctionType.CrossConnectFollowing)
					    || (jNode == jNode.Junction.FollowingNode)
					    && (jNode.Junction.Type == JunctionType.ConnectToFollowing
					    || jNode.Junction.Type == JunctionType.CrossConnectFollowing)) {
						link = _currentPath.Path[jNode.Junction].GetLink();
					}
					else {
						// Otherwise, a ConnectToFollowing, CrossConnectFollowing or EndToEnd
						// junction entered away from its following node leads to the following
						// node, and every other case leads to the origin node.
						if ((jNode != jNode.Junction.FollowingNode)
						    && ((jNode.Junction.Type == JunctionType.ConnectToFollowing) || (jNode.Junction.Type == JunctionType.CrossConnectFollowing) || (jNode.Junction.Type == JunctionType.EndToEnd))) {
							link = jNode.Junction.FollowingNode.GetLink();
						}
						else {
							link = jNode.Junction.OriginNode.GetLink();
						}
					}
					
					link.Value.Route.EnterRoute(section.gameObject, link);
					
					if (_currentRouteStack.Count > 0) {
						if (entry.Key == "Bone01") {
							PopRoute();
						}
					}

					section.currentRoute = link.Value.Route;
					section.distanceInRoute = distance;
					
					position = section.currentRoute.PointOnRoute(section.gameObject, section.distanceInRoute, false, out height);

					if (position != null) {
						Vector3 dest = (Vector3)position;

						dest = GridArithmetic.GetMapHeightAtLocation(dest);
						

						dest.y += height;
						dest.y += 0.63f;		//to account for train's height above peak of sleeper

						if (dest.y < _routeManager.surfaceHeight) {
							dest.y = _routeManager.surfaceHeight;
						}
						
						section.gameObject.transform.position = dest;
					}
				}
			}
			
			// The look point trails the section's own point by the section's length. The section
			// faces it, and the fixed rotation then turns the model onto the rail.
			Vector3? lookPosition = section.currentLookRoute.PointOnRoute(section.gameObject, section.distanceInLookRoute, true, out height);
			if (lookPosition != null) {
				Vector3 pos = (Vector3)lookPosition;

		pos = GridArithmetic.GetMapHeightAtLocation(pos);

				pos.y += height;
				pos.y += 0.63f;		//to account for train's height above peak of sleeper

				if (pos.y < _routeManager.surfaceHeight) {
					pos.y = _routeManager.surfaceHeight;
				}

				
				section.gameObject.transform.LookAt(pos, Vector3.up);
				section.gameObject.transform.Rotate(-90, 90, 0);
			}
			else if (section.currentLookRoute != section.currentRoute) {
				IRailNode node = section.currentLookRoute.GetCurrentNode(section.gameObject);
				
				float distance;
				
				if (node.Type == "Station") {
					distance = section.distanceInLookRoute - section.currentLookRoute.LastNode.Value.Distance;
				}
				else {
					distance = section.distanceInLookRoute - section.currentLookRoute.LastNode.Value.Distance - section.currentLookRoute.LastNode.Value.Length;
				}
				
				section.currentLookRoute.LeaveRoute(section.gameObject);
				
				section.currentLookRoute = section.currentRoute;
				section.distanceInLookRoute = distance;
				
				lookPosition = section.currentLookRoute.PointOnRoute(section.gameObject, section.distanceInLookRoute, true, out height);
				if (lookPosition != null) {
					Vector3 pos = (Vector3)lookPosition;

		pos = GridArithmetic.GetMapHeightAtLocation(pos);

					pos.y += height;
					pos.y += 0.63f;		//to account for train's height above peak of sleeper

					if (pos.y < _routeManager.surfaceHeight) {
						pos.y = _routeManager.surfaceHeight;
					}
					
					section.gameObject.transform.LookAt(pos, Vector3.up);
					section.gameObject.transform.Rotate(-90, 90, 0);
				}
			}
		}
	}
	
	void PopRoute()
	{
		// Once the last route is popped the head is on the final route, and the destination
		// platform is reserved for this train.
		_currentRoute = _currentRouteStack.Pop();
		if (_currentRouteStack.Count == 0) {
			_currentPath.ToStation.Reserve(this);
		}
	}
	
	void LoadSections()
	{
		_trainSections = new Dictionary< string, TrainSection>();
		
		float distance = 0.0f;
		TrainSection lastSection = null;;
		string lastName = string.Empty;
		string lastBoneName = string.Empty;
		// GetComponentsInChildren returns every component, so a bone carrying several components
		// appears more than once; the ContainsKey test keeps only the first.
		foreach(Component child in gameObject.GetComponentsInChildren< Component >()) {
			
			if (child.name.StartsWith("Bone") && !_trainSections.ContainsKey(child.name)) {
				lastBoneName = child.name;
				
				TrainSection nextSection = new TrainSection();
				// Offsets build up from negated local x: bones at x 0, -10 and -10 give distances
				// 0, 10 and 20, lengths 10 and 10, and a train length of 20.
				distance += child.transform.localPosition.x * -1;
				nextSection.distance = distance;
				nextSection.gameObject = child.gameObject;
				_trainSections.Add(child.name, nextSection);
				
				if (lastSection != null) {
					_trainSections[lastName].length = nextSection.distance - lastSection.distance;
				}
				
				lastSection = nextSection;
				lastName = child.name;
			}
		}
		_trainLength = distance;

		// The last bone only marks the tail end and has no length to a following bone, so it is
		// dropped.
		_trainSections.Remove(lastBoneName);
	}

	public void ReLoadTrainBones()
	{
		float distance = 0.0f;
		TrainSection lastSection = null;;
		string lastName = string.Empty;
		string lastBoneName = string.Empty;

		// Only the keys Bone01 to Bone09 are cleared before the rebuild.
		for (int i = 1; i < 10; i++)
		{
			if (_trainSections.ContainsKey("Bone0" + i.ToString()))
				_trainSections.Remove("Bone0" + i.ToString());
		}

		foreach(Component child in gameObject.GetComponentsInChildren< Component >())
		{
			if (child.name.StartsWith("Bone")) {
				lastBoneName = child.name;

				TrainSection nextSection = new TrainSection();
				distance += child.transform.localPosition.x * -1;
				nextSection.distance = distance;
				nextSection.gameObject = child.gameObject;
				_trainSections.Add(child.name, nextSection);
				
				if (lastSection != null) {
					_trainSections[lastName].length = nextSection.distance - lastSection.distance;
				}
				
				lastSection = nextSection;
				lastName = child.name;
			}
		}

		_trainLength = distance;
		_trainSections.Remove(lastBoneName);

		// The rebuilt sections are put back on the route from the start of the current path.
		LoadRoute(false);
	}
	
	void LoadRoute(bool fromSave) 
	{
		if (_visible == false) {
			SetVisible(true);
		}
		// A pending carriage change is applied here: the generator resizes the model, and the
		// sections are read again so their lengths match.
		if(_reloadTrainFlag)
		{
			TrainGenerator generator = TrainGenerator.GetInstance();
			_numberOfCarriagesCurrent = _changeCarriagesTo;
			generator.ModifyTrainLength(this.gameObject, _numberOfCarriagesCurrent);

			LoadSections();
			_reloadTrainFlag = false;
		}
		// A first or turned-back trip starts with the head one train length in; every other trip
		// starts past twice the departure platform's exit distance.
		if (_directionStart) {
			_distanceInPath = _trainLength;
			_directionStart = false;
		}
		else {
			_distanceInPath = _currentPath.FromStation.Station.ExitDistance*2;
		}
		// Takes the first route from the stack the caller just built.
		PopRoute();
		
		if (!fromSave) {
			foreach(KeyValuePair<string,TrainSection> entry in _trainSections) {
				TrainSection section = entry.Value;
				
				_currentRoute.EnterRoute(section.gameObject, _currentPath.PathFirstNode.GetLink());
				
				section.currentRoute = _currentRoute;
				section.currentLookRoute = _currentRoute;
				// Each section trails the head by its offset: head 20, section distance 10 and
				// length 10 give a route distance of 10 and a look distance of 0.
				section.distanceInRoute = _distanceInPath - section.distance;
				section.distanceInLookRoute = _distanceInPath - section.distance - section.length;
			}
		}
	}
	
	bool LoadPath() {


		// Builds a forward path and a return path for each pair of neighbouring platforms. They
		// are installed only if every path exists and no other train uses either platform of any
		// pair; any failure returns false and leaves _pathData unchanged.
		Dictionary< StationRailNode, PathData> paths = new Dictionary< StationRailNode, PathData>();
		for (int i = 0; i < _stationQueue.Count - 1; ++i) {
			PathData data;

			StationRailNode from;
			
			// After the first pair, trips leave from the opposite platform of the station just
			// reached, which matches how CheckDestination continues from the opposite.
			if (i == 0) {
				from = _stationQueue[i];
			}
			else {
				from = _stationQueue[i].Opposite;
			}

			data = new PathData();
			data.FromStation = from;
			data.ToStation = _stationQueue[i + 1];
			data.Path = _routeManager.GetPathFromTo(data.FromStation, data.ToStation, out data.PathFirstNode, out data.Routes, out data.Directions);

			
				if (data.Path == null) {
					return false;
				}
			
			// A later pair with the same starting platform overwrites the earlier entry.
			paths[data.FromStation] = data;


			data = new PathData();
			data.FromStation = _stationQueue[i + 1];
			data.ToStation = from;
			data.Path = _routeManager.GetPathFromTo(data.FromStation, data.ToStation, out data.PathFirstNode, out data.Routes, out data.Directions);
			
			
				if (data.Path == null) {
					return false;
				}
			
			paths[data.FromStation] = data;

			if (_routeManager.IsOtherTrainUsingRail(data.FromStation, this.name) || _routeManager.IsOtherTrainUsingRail(from, this.name)) {
                return false;
			}
		}
		_pathData = paths;


			_routeManager.RemoveTrainStationNode(this);

			// Every station node along every new route is then added to _UsingStationRails under
			// this train's name, unless that node is already listed.
			foreach (KeyValuePair< StationRailNode, PathData> pathdata in _pathData) {
				foreach (IRoute route in pathdata.Value.Routes) {
					for (LinkedListNode< IRailNode > node = route.FirstNode; node != null; node = node.Next) {
						IRailNode rNode = node.Value;
						if (rNode.Type == "Station") {
							StationRailNode sNode = (StationRailNode)rNode;

							if (!_routeManager._UsingStationRails.ContainsKey(sNode)) {
								_routeManager._UsingStationRails.Add(sNode, this.name);
							}
						}
					}
				}
			}


		return true;
	}
	
	public bool AddStation(StationRailNode station)
	{
		// Duplicates are refused, and a new platform is kept only if paths for the whole queue can
		// be built.
		if (_stationQueue.Contains(station)) {
			return false;
		}
		_stationQueue.Add(station);
		if (_stationQueue.Count > 1) {
			if (!LoadPath()) {
				_stationQueue.RemoveAt(_stationQueue.Count-1);
				return false;
			}
		}
		return true;
	}

	public bool LoadStationQueue(List<StationRailNode> queue)
	{
		List<StationRailNode> oldQueue = new List<StationRailNode>();
		oldQueue.AddRange(_stationQueue);
		// If the new queue fails LoadPath, the old one is restored. With fewer than two platforms
		// no paths are built, and _pathData keeps its previous value.
		_stationQueue.Clear();
		_stationQueue.AddRange(queue);
		if (_stationQueue.Count > 1) {
			if (!LoadPath()) {
				_stationQueue.Clear();
				_stationQueue.AddRange(oldQueue);
				return false;
			}
		}
		return true;
	}
	
	public bool RemoveStation(StationRailNode station)
	{
		if (!_stationQueue.Contains(station)) {
			return false;
		}
		// On failure the platform goes back in at its old index; if one platform or none remains,
		// the paths are left as they were.
		int index = _stationQueue.LastIndexOf(station);
		_stationQueue.Remove(station);
		if (_stationQueue.Count > 1) {
			if (!LoadPath()) {
				_stationQueue.Insert(index, station);
				return false;
			}
		}
		return true;
	}
	
	float GetNodeMaxVelocity(IRailNode node)
	{
		return MaxVelocity - ((node.Angle / node.Length) * slowDownFactor);
	}

	public List<StationRailNode> StationQueue {
		get {
			return _stationQueue;
		}
	}
	
	public void SetTrainInfoDialog(){

		bool resourceTrain = this.IsResourceTrain();
		// Yesterday's net result is profit minus cost, passed along with the carriage counts and
		// limits.
		TrainInfoDailogPackage pack = new TrainInfoDailogPackage( _changeCarriagesTo, _numberOfCarriagesCurrent, _numberOfCarriagesTotal,
		                                                             ArtVariety, yesterdaysProfit, yesterdaysCost,
		                                                             yesterdaysProfit - yesterdaysCost, this.gameObject,
		                                                             -1 ,UpgradeLimit, resourceTrain, 0,_maxPossibleCarriageNumber, 0.0f, 0.0f, dayLength);
	}
	
	void UpdateDisplayInterval()
	{
		// Set display interval, so when there is distance there is less rendering
		Vector3 p1 = _trainSections["Bone01"].gameObject.transform.position;
		Vector3 p2 = _targetCamera.transform.position;
		float sqrD = (p2 - p1).sqrMagnitude;
		
		// Squared distances avoid a square root: within 350 units placement runs every frame,
		// within 1000 every 5th frame, and beyond that every 15th.
		if( sqrD <= 350*350 )
		{
			_displayInterval = 1;
		}
		else if( sqrD <= 1000*1000 ) {
			_displayInterval = 5;
		}
		else
		{
			_displayInterval = 15;
		}
	}

	public void SetTrainType(int i) {
		trainType = (TrainTypes)i;
	}

	/***
	 * Removes every section of this train from the route it is on.
	 * 
	 * */
	public void LeaveCurrentRoute()
	{
		foreach(KeyValuePair<string,TrainSection> entry in _trainSections) {
			TrainSection section = entry.Value;
			
			if (section.currentRoute != null) {
				section.currentRoute.LeaveRoute(section.gameObject);
			}
		}
	}

	public void DestroyTrain()
	{
		// The train is removed from every registry before its object is destroyed. Unity destroys
		// the object at the end of the frame, so the coroutine stops that follow still run.
		TrainHandler.RemoveFromList( this );
		_routeManager.Trains.Remove(this);
		_routeManager.RemoveTrainStationNode(this);
		_routeManager.CurrentStationQueue.Clear();

		LeaveCurrentRoute();

		EL_Singleton<TrainGenerator>.GetInstance().GeneratedTrainList.Remove(this);
		Destroy( this.gameObject );
		StopCoroutine("UpdateTrain");
		StopCoroutine("CheckStart");
		StopCoroutine("CheckDestination");

	}

	public bool IsResourceTrain(){
		return ResourceTrain;
	}
	//--
	
		public Dictionary<StationRailNode, PathData> TrainPathData
		{
			get{return _pathData;}
		}
	
	//--
	public void FollowTrainIfVisible()
	{
		if (_visible) {
			// BroadcastMessage reaches this object and all of its children.
			this.gameObject.BroadcastMessage("FollowThisGameObject");
		}
	}


	public void FollowTrainIfVisibleMenuClick()
	{
		if (_visible) {
			this.gameObject.BroadcastMessage("NormalFollowObject");
		}
	}

	public void SendTrainToDeleteHandler()
	{
		// SendMessage calls AddTrainToDeleteList on the handler object found in Awake.
		deleteHandler.SendMessage("AddTrainToDeleteList", this);
	}

}
