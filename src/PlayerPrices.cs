/*
 * Keeps inspector-set prices for track types and player buildings, and receives station prices at
 * runtime through SetupStationCosts. The getters map a numeric index to a price and return -1 for
 * any index outside their table.
 */
using UnityEngine;

public class PlayerPrices : MonoBehaviour {
	[SerializeField]
	public int _singleTrackPrice;
	[SerializeField]
	public int _doubleTrackPrice;
	[SerializeField]
	public int _raisedSingleTrackPrice;
	[SerializeField]
	public int _raisedDoubleTrackPrice;
	[SerializeField]
	public int _crossJunctionPrice = 250;
	[SerializeField]
	public int _singleTrackRefundPrice;
	[SerializeField]
	public int _doubleTrackRefundPrice;
	[SerializeField]
	public int _raisedSingleTrackRefundPrice;
	[SerializeField]
	public int _raisedDoubleTrackRefundPrice;

	[SerializeField]
	private int playerApartmentCost = 1000;
	[SerializeField]
	private int playerSuperMarketCost = 1100;
	[SerializeField]
	private int playerOfficeCost = 1200;
	[SerializeField]
	private int playerMansionCost = 1300;
	[SerializeField]
	private int playerMegaOfficeCost = 1400;
	[SerializeField]
	private int playerFactoryCost = 1500;

	private int singleStationCost;
	private int doubleStationOuterCost;
	private int doubleStationInnerCost;
	private int raisedStationOuterCost;
	private int raisedStationInnerCost;

	private GameObject buildingSetups;
	
	private void Awake () {
		buildingSetups = GameObject.Find("CS_BuildingSetups");
		// Needs an object named CS_BuildingSetups in the scene; GameObject.Find returns null
		// otherwise, and the SendMessage call then throws.
		buildingSetups.SendMessage("ReturnStationPricesToPlayerPrices", gameObject);
	}
	
	private void Start() {
	}
	/// <summary>
	/// Indexes 0–3 are single, double, raised single and raised double track; index 4 is the cross
	/// junction.
	/// </summary>
	public int GetTrackCost(int trackNum)
	{
		switch(trackNum)
		{
		case 0:
			return _singleTrackPrice;
		case 1:
			return _doubleTrackPrice;
		case 2:
			return _raisedSingleTrackPrice;
		case 3:
			return _raisedDoubleTrackPrice;
		case 4:
			return _crossJunctionPrice;
		default:
			return -1;
		}
	}
	public int GetStationCost(int stationNum)
	{
		switch(stationNum)
		{
		case 0:
			return singleStationCost;
		case 1:
			return doubleStationOuterCost;
		case 2:
			return doubleStationInnerCost;
		case 3:
			return raisedStationOuterCost;
		case 4:
			return raisedStationInnerCost;
		default:
			return -1;
		}
	}
	public int GetBuildingCost(int buildingNum)
	{
		switch (buildingNum)
		{
		case 0:	// Apartment
			return playerApartmentCost;
		case 1:	// Super market
			return playerSuperMarketCost;
		case 2	:	// Office
			return playerOfficeCost;
		case 3	:	// Mansion
			return playerMansionCost;
		case 4	:	// Mega Office
			return playerMegaOfficeCost;
		case 5	:	// Factory
			return playerFactoryCost;
		default:
			return -1;
		}
	}
		/// <summary>
		/// Reads exactly the first five entries in this order; a shorter array throws, and any
		/// extra entries are ignored.
		/// </summary>
		public void SetupStationCosts(int [] costs)
		{
			singleStationCost = costs[0];
			doubleStationOuterCost = costs[1];
			doubleStationInnerCost = costs[2];
			raisedStationOuterCost = costs[3];
			raisedStationInnerCost = costs[4];
		}

}
