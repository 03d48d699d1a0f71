/*
 * Tracks unlock progress for four groups (stations, city buildings, trains and routes) as parallel
 * arrays of eUnlockLevel values and remaining seconds. InitializeData builds the arrays from the
 * building setups, train list and route setups, or Deserialize restores them from a Hashtable made
 * by Serialize. One of the two must run before Update, which reads every array each frame. Update
 * counts down entries at New, marks them Complete when their time is spent, opens the next entry
 * in the same group and queues a message, shown one per frame. AppendDeltaTime takes wall-clock
 * time since the last pause off the same countdowns, and the count and rate methods report
 * progress.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class UnlockManager : EL_Singleton<UnlockManager>
{
	public GameObject SaveHandler;
	
	public bool IsBridgeUnlocked
	{
		get{ return RouteUnlock[4] == 3; }
	}
	
	/// <summary>
	/// InitializeData marks seven entries Complete (one station, four buildings, one train, one
	/// route), and this default matches them. The progress methods subtract it so those starting
	/// entries do not count.
	/// </summary>
	public int DefaultUnlockedCount = 7;
	/// <summary>
	/// Subtracted from the progress total only, not from the completed count.
	/// </summary>
	public int BillingTrainCount = 2;
	/// <summary>
	/// Scales the per-frame countdown in Update; at 2 a 60-second unlock finishes after about 30
	/// seconds of play. AppendDeltaTime does not use it.
	/// </summary>
	public float TimeScale = 1f;
	
	/// <summary>
	/// Each group keeps a level array and a time array in the same order: entry i of the level
	/// array is an eUnlockLevel stored as an int, and entry i of the time array is the seconds
	/// still left for it.
	/// </summary>
	public int[] StationUnlock;
	public float[] StationUnlockTime;
	
	public int[] BuildingUnlock;
	public float[] BuildingUnlockTime;
	
	public int[] TrainUnlock;
	public float[] TrainUnlockTime;
	
	public int[] RouteUnlock;
	public float[] RouteUnlockTime;
	
	public float SystemTime = 0;
	
	/// <summary>
	/// Filled by AddUnlockQueue and drained from the front by Update, one message per frame.
	/// </summary>
	public List<string> UnlockMessageQueue = new List<string>();
	
	protected override void Initialize()
	{
	}
	public void Save()
	{
		// Sends only the station level array, by message name, to components on SaveHandler.
		SaveHandler.SendMessage("SaveStationUnlock", StationUnlock);
	}
	public void InitializeData()
	{
		int stationCount = 0;
		int buildingCount = 0;
		List<float> stationTimeList = new List<float>();
		List<float> buildingTimeList = new List<float>();
		// Setups are visited in list order, so the n-th station or city building found becomes
		// index n of its array; other building types are skipped.
		foreach(BuildingSetup setup in BuildingSetups.GetInstance().buildingsToSetup)
		{
			if(setup.buildingType == BuildingTypes.station)
			{
				stationCount++;
				stationTimeList.Add(setup.UnlockTime);
			}
			else if(setup.buildingType == BuildingTypes.cityGeneratedBuilding)
			{
				buildingCount++;
				buildingTimeList.Add(setup.UnlockTime);
			}
		}
		List<float> trainTimeList = new List<float>();
		foreach(TrainGenerator.Train train in TrainGenerator.GetInstance().Trains)
		{
			trainTimeList.Add(train.UnlockTime);
		}
		StationUnlock = new int[stationCount];
		StationUnlockTime = stationTimeList.ToArray();
		StationUnlock[0] = (int)eUnlockLevel.Complete;
		StationUnlock[1] = (int)eUnlockLevel.Open;
		
		BuildingUnlock = new int[buildingCount];
		BuildingUnlockTime = buildingTimeList.ToArray();
		BuildingUnlock[0] = (int)eUnlockLevel.Complete;
		BuildingUnlock[1] = (int)eUnlockLevel.Open;
		
		// Besides indices 0 and 1, three more runs of city buildings start with one entry Complete
		// and the following entry Open.
		BuildingUnlock[17] = (int)eUnlockLevel.Complete;
		BuildingUnlock[18] = (int)eUnlockLevel.Open;
		
		BuildingUnlock[27] = (int)eUnlockLevel.Complete;
		BuildingUnlock[28] = (int)eUnlockLevel.Open;
		
		BuildingUnlock[44] = (int)eUnlockLevel.Complete;
		BuildingUnlock[45] = (int)eUnlockLevel.Open;
		
		TrainUnlock = new int[TrainGenerator.GetInstance().Trains.Length];
		TrainUnlock[0] = (int)eUnlockLevel.Complete;
		TrainUnlock[1] = (int)eUnlockLevel.Open;
		TrainUnlockTime = trainTimeList.ToArray();
		
		List<float> routeTimeList = new List<float>();
		foreach(RouteInfo info in RouteManager.sInstance.RouteSetups)
		{
			routeTimeList.Add(info.UnlockTime);
		}
		// Routes start with only the first entry Complete; none is set Open here.
		RouteUnlock = new int[routeTimeList.Count];
		RouteUnlock[0] = (int)eUnlockLevel.Complete;
		RouteUnlockTime = routeTimeList.ToArray();
	}
	void Update()
    {
		// Shows at most one queued message per frame, and only while the panel manager reports its
		// default state, so later messages wait in the queue.
		if(UnlockMessageQueue.Count > 0 && GUIPanelManager.IsDefaultPanelState())
		{
			GUIUnlockComplete panel = (GUIUnlockComplete)GUIPanelManager.GetPanel("UnlockComplete");
			panel.TextMessage.text = UnlockMessageQueue[0];
			UnlockMessageQueue.RemoveAt(0);
			panel.Show();
		}
		
		float timeCost = Time.deltaTime * TimeScale;
		
		// The four loops below share one rule: only New entries count down, and once the time is
		// at or below zero a later frame marks the entry Complete. It then sets the next entry to
		// Open if that entry's value is below Open. Example: 0.05 s left and a timeCost of 0.1
		// give -0.05 this frame and Complete on the next.
		for(int i = 0; i < StationUnlock.Length; i++)
		{
			if(StationUnlock[i] == (int)eUnlockLevel.New)
			{
				if(StationUnlockTime[i] > 0)
				{
					StationUnlockTime[i] -= timeCost;
				}
				else
				{
					StationUnlock[i] = (int)eUnlockLevel.Complete;
					// The name is read from entry i of the full building setup list.
					AddUnlockQueue(GameString.GetString(BuildingSetups.sBuildingsToSetup[i].Name));
					if(i + 1 < StationUnlock.Length)
					{
						if(StationUnlock[i + 1] < (int)eUnlockLevel.Open)
						{
							StationUnlock[i + 1] = (int) eUnlockLevel.Open;
						}
					}
				}
			}
		}
		for(int i = 0; i < BuildingUnlock.Length; i++)
		{
			if(BuildingUnlock[i] == (int)eUnlockLevel.New)
			{
				if(BuildingUnlockTime[i] > 0)
				{
					BuildingUnlockTime[i] -= timeCost;
				}
				else
				{
					BuildingUnlock[i] = (int)eUnlockLevel.Complete;
					// City building i takes its name from setup entry i+4.
					AddUnlockQueue(GameString.GetString(BuildingSetups.sBuildingsToSetup[i+4].Name));
					if(i + 1 < BuildingUnlock.Length)
					{
						if(BuildingUnlock[i + 1] < (int)eUnlockLevel.Open)
						{
							BuildingUnlock[i + 1] = (int) eUnlockLevel.Open;
						}
					}
				}
			}
		}
		for(int i = 0; i < TrainUnlock.Length; i++)
		{
			if(TrainUnlock[i] == (int)eUnlockLevel.New)
			{
				if(TrainUnlockTime[i] > 0)
				{
					TrainUnlockTime[i] -= timeCost;
				}
				else
				{
					TrainUnlock[i] = (int)eUnlockLevel.Complete;
					AddUnlockQueue(GameString.GetString(TrainGenerator.GetInstance().Trains[i].Prefix));
					if(i + 1 < TrainUnlock.Length)
					{
						if(TrainUnlock[i + 1] < (int)eUnlockLevel.Open)
						{
							TrainUnlock[i + 1] = (int) eUnlockLevel.Open;
						}
					}
				}
			}
		}
		
		for(int i = 0; i < RouteUnlock.Length; i++)
		{
			if(RouteUnlock[i] == (int)eUnlockLevel.New)
			{
				if(RouteUnlockTime[i] > 0)
				{
					RouteUnlockTime[i] -= timeCost;
				}
				else
				{
					// Routes complete with no queued message.
					RouteUnlock[i] = (int)eUnlockLevel.Complete;
					if(i + 1 < RouteUnlock.Length)
					{
						if(RouteUnlock[i + 1] < (int)eUnlockLevel.Open)
						{
							RouteUnlock[i + 1] = (int) eUnlockLevel.Open;
						}
					}
				}
			}
		}
	}
	public void AddUnlockQueue(string message)
	{
		// Messages raised while the Build panel's GameObject is active are dropped, not deferred.
		if(!GUIPanelManager.GetPanel("Build").gameObject.active)
			UnlockMessageQueue.Add(message);
	}
	public void AppendDeltaTime()
	{
		// Whole seconds since Timer's last pause time, truncated. Countdowns may go negative, and
		// Update completes those entries on its next frame.
		int deltaTime = (int)((System.DateTime.Now - Timer.sInstance.LastPausedTime).TotalSeconds);
		// Only the times of New entries are shifted; levels are left for Update to change.
		for(int i = 0; i < BuildingUnlock.Length; i++)
		{
			if(BuildingUnlock[i] == (int)eUnlockLevel.New)
			{
				BuildingUnlockTime[i] -= deltaTime;
			}
		}
		for(int i = 0; i < StationUnlock.Length; i++)
		{
			if(StationUnlock[i] == (int)eUnlockLevel.New)
			{
				StationUnlockTime[i] -= deltaTime;
			}
		}
		for(int i = 0; i < TrainUnlock.Length; i++)
		{
			if(TrainUnlock[i] == (int)eUnlockLevel.New)
			{
				TrainUnlockTime[i] -= deltaTime;
			}
		}
		for(int i = 0; i < RouteUnlock.Length; i++)
		{
			if(RouteUnlock[i] == (int)eUnlockLevel.New)
			{
				RouteUnlockTime[i] -= deltaTime;
			}
		}
	}
	/// <summary>
	/// Counts Complete entries across all four groups, the starting ones included.
	/// </summary>
	public int GetUnlockCount()
	{
		int count = 0;
	    foreach(int i in StationUnlock)
		{
			if(i == (int)eUnlockLevel.Complete)
				count++;
		}
		foreach(int i in BuildingUnlock)
		{
			if(i == (int)eUnlockLevel.Complete)
				count++;
		}
		foreach(int i in TrainUnlock)
		{
			if(i == (int)eUnlockLevel.Complete)
				count++;
		}
		foreach(int i in RouteUnlock)
		{
			if(i == (int)eUnlockLevel.Complete)
				count++;
		}
		return count;
	}
	public string GetUnlockStateText()
	{
		// Example: 12 Complete entries and 60 entries overall give 12-7 = 5 and 60-7-2 = 51, so
		// "5/51".
		int curUnlock = 	GetUnlockCount()- DefaultUnlockedCount;
		int totalUnlock = 	StationUnlock.Length +
							BuildingUnlock.Length +
							TrainUnlock.Length +
							RouteUnlock.Length - DefaultUnlockedCount - BillingTrainCount;

		return curUnlock + "/" + totalUnlock;
	}
	public void UnlockAllBuildings()
	{
		for(int i = 0; i < StationUnlock.Length; i++)
		{
			StationUnlock[i] = (int)eUnlockLevel.Complete;
		}
		for(int i = 0; i < TrainUnlock.Length; i++)
		{
			TrainUnlock[i] = (int)eUnlockLevel.Complete;
		}
		for(int i = 0; i < RouteUnlock.Length; i++)
		{
			RouteUnlock[i] = (int)eUnlockLevel.Complete;
		}
		for(int i = 0; i < BuildingUnlock.Length; i++)
		{
			BuildingUnlock[i] = (int)eUnlockLevel.Complete;
		}
	}
	public void UnlockBuildingByRate(float Rate)
	{
		// The bound is a float, so ceil(Length × Rate) entries from the front are completed. A
		// length of 10 and a Rate of 0.25 give 2.5, so indices 0, 1 and 2. A Rate of 0 completes
		// none, and no following entry is set Open.
		for(int i = 0; i < (StationUnlock.Length * Rate); i++)
		{
			StationUnlock[i] = (int)eUnlockLevel.Complete;
		}
		for(int i = 0; i < (TrainUnlock.Length * Rate); i++)
		{
			TrainUnlock[i] = (int)eUnlockLevel.Complete;
		}
		for(int i = 0; i < (RouteUnlock.Length * Rate); i++)
		{
			RouteUnlock[i] = (int)eUnlockLevel.Complete;
		}
		for(int i = 0; i < (BuildingUnlock.Length  * Rate); i++)
		{
			BuildingUnlock[i] = (int)eUnlockLevel.Complete;
		}
	}
	public float GetUnlockRate()
	{
		// The same fraction as GetUnlockStateText, in float division; a zero denominator gives
		// infinity or NaN instead of throwing.
		return ((float)GetUnlockCount() - (float)DefaultUnlockedCount)/((float)StationUnlock.Length +
							(float)BuildingUnlock.Length +
							(float)TrainUnlock.Length +
							(float)RouteUnlock.Length - (float)DefaultUnlockedCount - (float)BillingTrainCount);
	}
	/// <summary>
	/// The arrays are stored by reference, so later changes to them show through the returned
	/// Hashtable.
	/// </summary>
	public Hashtable Serialize()
	{
        Hashtable d = new Hashtable();
        d["StationUnlock"] = StationUnlock;
		d["BuildingUnlock"] = BuildingUnlock;
		d["TrainUnlock"] = TrainUnlock;
		d["RouteUnlock"] = RouteUnlock;
		d["StationUnlockTime"] = StationUnlockTime;
		d["BuildingUnlockTime"] = BuildingUnlockTime;
		d["TrainUnlockTime"] = TrainUnlockTime;
		d["RouteUnlockTime"] = RouteUnlockTime;
		// Local time as text; Deserialize does not read it back.
		d["OffLineTime"] = System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");

		return d;
	}
	public void Deserialize(Hashtable loadData)
	{
		StationUnlock = ToIntArray(loadData["StationUnlock"]);
		BuildingUnlock = ToIntArray(loadData["BuildingUnlock"]);
		TrainUnlock = ToIntArray(loadData["TrainUnlock"]);
		RouteUnlock = ToIntArray(loadData["RouteUnlock"]);
		StationUnlockTime = ToFloatArray(loadData["StationUnlockTime"]);
		BuildingUnlockTime = ToFloatArray(loadData["BuildingUnlockTime"]);
		TrainUnlockTime = ToFloatArray(loadData["TrainUnlockTime"]);
		RouteUnlockTime = ToFloatArray(loadData["RouteUnlockTime"]);
		// The time away is taken off once, by AppendDeltaTime on the first frame.
	}
	int[] ToIntArray( object data)
	{
		// Elements must be boxed doubles, because Cast<double> unboxes rather than converts; the
		// int cast truncates toward zero.
		return ((ArrayList)data).Cast<double>().ToList<double>().ConvertAll(d => (int)d).ToArray();
	}
	float[] ToFloatArray( object data)
	{
		return ((ArrayList)data).Cast<double>().ToList<double>().ConvertAll(d => (float)d).ToArray();
	}
}
