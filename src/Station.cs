/*
 * Represents a placed station on the city grid and builds the rail exit nodes trains connect to.
 * The full constructor stores offsets and spacing, then Init fetches the grid and
 * GenerateExitNodes makes two opposed StationRailNode objects per exit, registers their gizmos
 * with the RouteManager and marks their cells occupied. ArrivedStation and EarnBusinessProfits add
 * to Profits, clamp it and raise a money icon.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

[System.Serializable]
public class Station : IGriddable
{
	Vector3
		_botLeftSquare;
	
	int _buildingsToSetupReference;
	
	Vector3
		_buildingGridSize;

	Vector3 _centreLocation;

	int _costToDelete;
			
	string _name;
	Transform _transform;
	int _exits;//exits per platform, not global
	
	public List<StationRailNode> _exitNodes = null;
	
	float _exitDistance;
	float _trackSpacing;
	public float _routeOffset;
	float _height;//in the case of a underground station, this is neg.
	
	GameObject mIconMoney;
	
	GameObject _attachedGameObject;
	
	PossibleStationAttachments _attachedTo;
	
	IGrid _grid;
	
	public int CityPop;
	public int CityProd;
	public int CityBusiness;
	
	int _citySize;
	
	public int Profits;
	
	public bool _isResourceStation;
	
	public int buildingRotation = 0;
	
	/// <summary>
	/// Init is not run here, so _exitNodes stays null, the grid is not fetched and no exit nodes
	/// exist.
	/// </summary>
	public Station(Transform transform) //called before the Init, basic constructor
	{
		_transform = transform;
	}
	
	/// <summary>
	/// The offsets and distances must be set before Init, since GenerateExitNodes reads them.
	/// </summary>
	public Station(Transform transform, float height, int exits, float routeOffset, float trackSpacing, float exitDistance)
	{
		_routeOffset = routeOffset;
		_exitDistance = exitDistance;
		_trackSpacing = trackSpacing;
		_height = height;
		
		Init(transform, exits);
	}
	
	#region IGriddable
	/// <summary>
	/// GetSelectionOptimised compares against this name when a station is wanted.
	/// </summary>
	string IGriddable.GriddableType{
		get {
			return "Station";
		}
	}
	#endregion
	
	public Transform buildTransform
	{
		get{
			return _transform;
		}
	}
	
	/*returns 0 

	 */
	public int GetStationType()
	{
		
		return 0;
	}
	
	void Init(Transform transform, int exits)
	{
		_exitNodes = new List<StationRailNode>();
		
		_transform = transform;
		_exits = exits;
		
		_grid = CityGrid.GetInstance();
		
		this.GenerateExitNodes();
	}
	
	public bool IsResourceStation()
	{
		return _isResourceStation;
	}
	
	void GenerateExitNodes()
	{	
		
		//setup some vars
		Vector3 tPerp = new Vector3(_transform.right.z,0,((_transform.right.x) * -1));
		// tPerp is transform.right turned a quarter turn in the XZ plane, (right.z, 0, -right.x),
		// so it points across the track line.
		tPerp.Normalize();
		
		Vector3 tDirection = _transform.right;
		tDirection.Normalize();
		
		// Odd exits go to the negative side of tPerp and even ones to the positive side, each
		// pushed out by routeOffset plus half the track spacing. Example: with 2 exits, exit 1
		// makes platforms 1 and 3 and exit 2 makes platforms 2 and 4.
		for (int k = 1; k <= _exits; k++)
		{
			float mult = -1;
			if (k%2 == 0)
			{
				mult = 1;
			}
			
			Vector3 tExitPos = _transform.position + (tPerp * _routeOffset * mult);
			// Exit nodes sit at a fixed height of 50 whatever the station's own height.
			tExitPos.y = 50;
			tExitPos += (((tPerp) * mult) * _trackSpacing/2); //sorts out 1 track off 
			
			
			Vector3 tKnotOffset = Vector3.zero;
			
			
			// A GameObject named RouteManager holding a RouteManager component must exist in the
			// scene.
			RouteManager rm = GameObject.Find("RouteManager").GetComponent<RouteManager>();
			// One node lies ahead along the station's right axis and one behind facing the other
			// way, each twice the exit distance long.
			StationRailNode railNode1 = new StationRailNode(this,k,tExitPos + (tDirection * _exitDistance),_height, tDirection,_exitDistance * 2);
			StationRailNode railNode2 = new StationRailNode(this,k + 2,tExitPos - (tDirection * _exitDistance),_height, tDirection * -1,_exitDistance * 2);
			
			rm.addStationNodeGizmo(railNode1, tKnotOffset);
			rm.addStationNodeGizmo(railNode2, tKnotOffset);
			
			railNode1.Opposite = railNode2;
			railNode2.Opposite = railNode1;
			
			_exitNodes.Add(railNode1);
			_exitNodes.Add(railNode2);
			
			// Points is read by OccupyCells only after UpdatePoints has been called on each node.
			railNode1.UpdatePoints(false,false);
			railNode2.UpdatePoints(false,false);
			
			_grid.OccupyCells(railNode1,railNode1.Points);
			_grid.OccupyCells(railNode2,railNode2.Points);
			
			railNode1.IsOccupying = true;
			railNode2.IsOccupying = true;
		}
	}
	
	/// <summary>
	/// Returns the first exit node with that platform number, or null when none has it.
	/// </summary>
	public StationRailNode GetPlatform(int platform)
	{
		foreach(StationRailNode node in _exitNodes)
		{
			if (node.Platform == platform)
			{
				return node;
			}
		}
		
		return null;
	}
	
	public List<StationRailNode> ExitNodes
	{
		get{
			return _exitNodes;
		}
	}
	
	public float ExitDistance
	{
		get{
			return _exitDistance;
		}
	}
	
	public Transform Transform
	{
		get{
			return _transform;
		}
	}
	
	public string Name
	{
		get{
			return _name;
		}
		set{
			_name = value;
		}
	}
	
	public GameObject AttachedGameObject
	{
		get{
			return _attachedGameObject;
		}
		set{
			this._attachedGameObject = value;
		}
	}
	
	public PossibleStationAttachments AttachedTo
	{
		get{
			return _attachedTo;
		}
		
		set{
			this._attachedTo = value;
		}
	}
	
	public Vector3 BotLeftSquare
	{
		get{
			return this._botLeftSquare;
		}
		set{
			this._botLeftSquare = value;
		}
	}
	
	//used to add to the profits to the station
	//used by the station to alert that the train has arrived
	public void ArrivedStation(TrainController aTrain, float aTimeForTrip){
		
		int money = 0;
		
		// Example: a 12.7 trip gives 12; 3 carriages at 5 carriage profit add 15; an Effect of 2
		// adds 6; a non-resource train with bonusRate 0.5 at CityPop 100 adds 50 and CityProd 30
		// adds 6, totalling 89.
		money += (int)aTimeForTrip;
		money += (aTrain.carriageProfits * aTrain.getNumberCarriagesCurrent());
		money += (aTrain.getNumberCarriagesCurrent() * EL_Singleton<TrainGenerator>.GetInstance().Trains[aTrain.ArtVariety].Effect);
		// Non-resource trains scale population by the bonus and take a fifth of production;
		// resource trains take full population and scale production by the bonus.
		if (!aTrain.IsResourceTrain()) {
			money += (int)((float)CityPop * aTrain.bonusRate);
			
			money += (int)((float)CityProd * 0.2f);
			
		}
		else{
			money += CityPop;
			
			money += (int)((float)CityProd * aTrain.bonusRate);
		}
		
		Profits += money;
		
		// Profits stays within 0 to 999999, so a negative total becomes 0.
		Profits = Mathf.Clamp(Profits,0,999999);
		
		this.ShowMoneyIcon();
	}
	
	public void EarnBusinessProfits(){
		this.Profits += this.CityBusiness;
		this.Profits = Mathf.Clamp(this.Profits,0,999999);
		
		this.ShowMoneyIcon();
	}
	
	public void ShowMoneyIcon(){
		// Only one icon is made, and only once there is profit; it follows the build transform and
		// is hidden while the GUI panel is not in its default state.
		if (mIconMoney == null && Profits > 0)
		{
			mIconMoney = (GameObject)GameObject.Instantiate(Resources.Load("Prefab/IconStation"));
			mIconMoney.transform.parent = buildTransform;
			mIconMoney.transform.localPosition = Vector3.back;
			mIconMoney.GetComponent<IconStationMoney>().SetTraceObject(this.buildTransform);
			if (!GUIPanelManager.IsDefaultPanelState())
			{
				mIconMoney.SetActiveRecursively(false);
			}
		}
	}
	
	public Vector3 BuildingGridSize
	{
		set{
			_buildingGridSize = value;
		}
		get{
			return _buildingGridSize;
		}
	}
	
	public Vector3 CentreLocation{
		get{
			return this._centreLocation;
		}
		set{
			this._centreLocation = value;
		}
	}
	
	public int BuildingsToSetupReference{
		get{
			return _buildingsToSetupReference;
		}
		set{
			_buildingsToSetupReference = value;
		}
	}
	
	
	//needed for interface, useless in this scenario
	public int CostToDelete{
		get{
			return this._costToDelete;
		}
	}
	
	public int CitySize{
		get
		{
			return _citySize;
		}
		set{
			_citySize = value;
		}
	}
	
	public int BuildingRotation
	{
		get{
			return this.buildingRotation;
		}
		set{
			this.buildingRotation = value;
		}
	}
	
	/// <summary>
	/// Only three values are written, under the keys Rotation, StationReference and Profit.
	/// </summary>
	public Hashtable Serialize(){
		Hashtable buildHash = new Hashtable();
		
		buildHash["Rotation"] = this.buildingRotation;
		buildHash["StationReference"] = _buildingsToSetupReference;
		buildHash["Profit"] = Profits;
		
		return buildHash;
	}
	
	public void Deserialize(Hashtable loadData){
		
	}
}
