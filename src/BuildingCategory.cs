/*
 * Categories of zone buildings: house, shop, office and production.
 */
using UnityEngine;

public enum BuildingCategory {	
	//ゾーン
	House,
	Shop,
	Office,
	Production,
}
