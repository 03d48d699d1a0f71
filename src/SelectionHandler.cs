/*
 * Finds grid occupants near a clicked world position by walking square rings of cells outward from
 * it. The search reaches as far as 40 screen pixels span in the world at the click's distance from
 * the main camera. GetSelection collects every distinct occupier, GetFirstSelection takes the
 * first of that list, and GetSelectionOptimised stops at the first occupier whose type name
 * matches. _grid is filled in Start when unset, so searches need Start to have run.
 */
using UnityEngine;
using System.Collections.Generic;

public class SelectionHandler : MonoBehaviour
{
	
	/// <summary>
	/// Grid asked for the occupier at each sampled position; Start fills it from CityGrid only when
	/// it is still null.
	/// </summary>
	IGrid _grid;
	
	// Use this for initialization
	void Start ()
	{
		if (_grid == null)
		{
			_grid = CityGrid.GetInstance();
		}
	}
	
	/*
	 * RETURNS: List of IGriddable 
	 * 
	 * Checks around @location where the 'cell' in the center is 1 'cell' in size, thereafter, checks so that it forms a large square around the @center
	 * Adds the items found to a list and returns the list
	 * 
	 * @param location; a Vector of Coords for the select click
	 * 
	 * @param desiredSelection; used as a method of filtering the results, if needed
	 * 
	 * @return List<IGriddable>; the list of IGriddable's found, in a square, around @location.
	 * */
	public List<IGriddable> GetSelection(Vector3 location, DesiredSelections desiredSelection)
	{
		int cellSizeX = _grid.CellSizeX;
		
		List<IGriddable> returnVal = new List<IGriddable>();
		
		float distToCam = Vector3.Distance(location,Camera.main.transform.position);
		
		// Reach in world units, from world units per pixel at the click's depth times 40 pixels.
		// Example: a ratio of 0.5 gives a radius of 20, so with cells of 10 two rings are walked.
		float ratio = PixelToWorldRatio(distToCam) * 40;
		float radius = ratio;
		
		Vector3 estimatedPos = location;
		
		// The centre cell is checked first, so an occupier there is always at index 0, and no
		// duplicate check is needed because the list is still empty.
		IGriddable occupier = _grid.GetOccupierYSensitive(estimatedPos,desiredSelection);
		if (occupier != null)
		{
			returnVal.Add(occupier);
		}
		
		// Ring n starts n cells along +x at the click's z, then walks n cells up z, 2n down x, 2n
		// down z, 2n up x and n up z. That visits 8n cells and ends back at the click's z, which
		// is why z is never reset. Ring 1 covers the 8 neighbours of the centre.
		for (int circleLevel = 1; circleLevel <= radius/cellSizeX; circleLevel++)
		{
			estimatedPos.x = location.x + circleLevel*cellSizeX;
			
			for (int k = 0; k < circleLevel; k++)
			{
				estimatedPos.z = estimatedPos.z + cellSizeX;
				occupier = _grid.GetOccupierYSensitive(estimatedPos ,desiredSelection);
				// An occupier spanning several cells is met more than once; Contains keeps it in
				// the list once, at the place it was first met.
				if (occupier != null && !returnVal.Contains(occupier))
				{
					returnVal.Add(occupier);
				}
			}
			
			for (int k = 0; k < circleLevel*2; k++)
			{
				estimatedPos.x = estimatedPos.x - cellSizeX;
				occupier = _grid.GetOccupierYSensitive(estimatedPos,desiredSelection);
				if (occupier != null && !returnVal.Contains(occupier))
				{
					returnVal.Add(occupier);
				}
			}
			
			for (int k = 0; k < circleLevel*2; k++)
			{
				estimatedPos.z = estimatedPos.z - cellSizeX;
				occupier = _grid.GetOccupierYSensitive(estimatedPos,desiredSelection);
				if (occupier != null && !returnVal.Contains(occupier))
				{
					returnVal.Add(occupier);
				}
			}
			
			for (int k = 0; k < circleLevel*2; k++)
			{
				estimatedPos.x = estimatedPos.x + cellSizeX;
				occupier = _grid.GetOccupierYSensitive(estimatedPos,desiredSelection);
				if (occupier != null && !returnVal.Contains(occupier))
				{
					returnVal.Add(occupier);
				}
			}
			
			for (int k = 0; k < circleLevel; k++)
			{
				estimatedPos.z = estimatedPos.z + cellSizeX;
				occupier = _grid.GetOccupierYSensitive(estimatedPos,desiredSelection);
				if (occupier != null && !returnVal.Contains(occupier))
				{
					returnVal.Add(occupier);
				}
			}
		}
		
		return returnVal;
	}
	
	/// <summary>
	/// Projects the bottom screen edge into the world at the given depth and divides its world
	/// length by the screen width in pixels, giving world units per pixel.
	/// </summary>
	private float PixelToWorldRatio (float distFromCam)
	{
		Vector3 A = Camera.main.gameObject.camera.ScreenToWorldPoint(new Vector3(0,0,distFromCam));
		Vector3 B = Camera.main.gameObject.camera.ScreenToWorldPoint(new Vector3(Screen.width,0,distFromCam));
		
		Vector3 C = B - A;
		
		float pixelVal = Screen.width;
		
		return C.magnitude / pixelVal;
	}
	
	public IGriddable GetFirstSelection(Vector3 location, DesiredSelections desiredSelection)
	{
		// The full ring search runs, so this is the centre occupier when there is one, otherwise
		// the first one met walking outward.
		List<IGriddable> selection = this.GetSelection(location,desiredSelection);
		if (selection.Count > 0)
		{
			return selection[0];
		}
		else
		{
			return null;
		}
	}
	
	public IGriddable GetSelectionOptimised(Vector3 location, DesiredSelections desiredSelection)
	{
		int cellSizeX = _grid.CellSizeX;
		
		float distToCam = Vector3.Distance(location,Camera.main.transform.position);
		float ratio = PixelToWorldRatio(distToCam) * 40;
		// The reach is floored at 60 world units, so a close-up click still searches at least that
		// far.
		if (ratio < 60)
		{
			ratio = 60;
		}
		
		float radius = ratio;
		
		Vector3 estimatedPos = location;
		
		// Only track, station and playerBuilding map to a type name; other DesiredSelections
		// values keep the string it started with.
		string desiredSelStrEst = string.Empty;
		switch (desiredSelection)
		{
		case DesiredSelections.track:
			desiredSelStrEst = "RouteNode";
			break;
		case DesiredSelections.station:
			desiredSelStrEst = "Station";
			break;
		case DesiredSelections.playerBuilding:
			desiredSelStrEst = "PlayerBuilding";
			break;
		default:
			break;
		}
			
		
		// Uses GetOccupier rather than GetOccupierYSensitive, and filters by comparing
		// GriddableType with the name picked above.
		IGriddable occupier = _grid.GetOccupier(estimatedPos);
		if (occupier != null && occupier.GriddableType == desiredSelStrEst)
		{
			return occupier;
		}
		
		// Same ring walk as GetSelection, but it returns at the first match, so the nearest ring
		// holding one wins and later cells are never sampled.
		for (int circleLevel = 1; circleLevel <= radius/cellSizeX; circleLevel++)
		{
			estimatedPos.x = location.x + circleLevel*cellSizeX;
			
			for (int k = 0; k < circleLevel; k++)
			{
				estimatedPos.z = estimatedPos.z + cellSizeX;
				occupier = _grid.GetOccupier(estimatedPos);
				if (occupier != null && occupier.GriddableType == desiredSelStrEst)
				{
					return occupier;
				}
			}
			
			for (int k = 0; k < circleLevel*2; k++)
			{
				estimatedPos.x = estimatedPos.x - cellSizeX;
				occupier = _grid.GetOccupier(estimatedPos);
				if (occupier != null && occupier.GriddableType == desiredSelStrEst)
				{
					return occupier;
				}
			}
			
			for (int k = 0; k < circleLevel*2; k++)
			{
				estimatedPos.z = estimatedPos.z - cellSizeX;
				occupier = _grid.GetOccupier(estimatedPos);
				if (occupier != null && occupier.GriddableType == desiredSelStrEst)
				{
					return occupier;
				}
			}
			
			for (int k = 0; k < circleLevel*2; k++)
			{
				estimatedPos.x = estimatedPos.x + cellSizeX;
				occupier = _grid.GetOccupier(estimatedPos);
				if (occupier != null && occupier.GriddableType == desiredSelStrEst)
				{
					return occupier;
				}
			}
			
			for (int k = 0; k < circleLevel; k++)
			{
				estimatedPos.z = estimatedPos.z + cellSizeX;
				occupier = _grid.GetOccupier(estimatedPos);
				if (occupier != null && occupier.GriddableType == desiredSelStrEst)
				{
					return occupier;
				}
			}
		}
		
		return null;
	}
	
}
