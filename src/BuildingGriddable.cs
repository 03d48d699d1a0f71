/*
 * Records one placed building as a grid occupant: its transform, type string, priority, footprint
 * size, costs and bottom-left cell, plus a rotation, occupied cells and centre that callers set
 * after construction. CityGrid reads the type string to pick entries, and TransformAndGridDelete
 * casts entries typed "Building" to this class to find those with no transform.
 * CalculateSaveString flattens the construction values into one string.
 */
using UnityEngine;
using System.Collections.Generic;

public class BuildingGriddable : IGriddable
{
    private Transform _transform;
    private string _griddableType;
    private int _buildingPriority;
    private buildingZones _zone;
    private Vector3 _buildingGridSize;
    private Vector2[] _belowCitySizeNumBuildings;
    private Vector3 _botLeftSquare;
    private Vector3 _centreGridLocation;
    private List<Vector3> _occupiedLocations;
    private int _costToDelete;
    private int _costToPlace;
    private int _buildingsToSetupReference;
    private int _buildingRotation;
    public PlayerBuildingControl playerBuildingControl;
    /// <summary>
    /// Leaves every other field at its default, including a null type string, so no type-based grid
    /// query matches this object.
    /// </summary>
    public BuildingGriddable(Transform transform)
    {
        _transform = transform;
    }

    /// <summary>
    /// Same as above, but also stores the bottom-left cell; the type string stays null.
    /// </summary>
    public BuildingGriddable(Transform transform, Vector3 gridLoc)
    {
        _transform = transform;
        _botLeftSquare = gridLoc;
    }

    /// <summary>
    /// Builds the full record; this is the only constructor that sets the type string.
    /// </summary>
    public BuildingGriddable(Transform transform, BuildingTypes griddableType, int buildingPriority, Vector3 buildingGridSize, Vector2[] belowCitySizeNumBuildings, Vector3 botLeftSquare, int costToDelete, int costToPlace)
    {
        _transform = transform;
        _buildingPriority = buildingPriority;
        _buildingGridSize = buildingGridSize;
        _belowCitySizeNumBuildings = belowCitySizeNumBuildings;
        _botLeftSquare = botLeftSquare;
        _costToDelete = costToDelete;
        _costToPlace = costToPlace;

        // CityGrid compares against these exact strings, such as "Station" for station lookups and
        // "Building" in TransformAndGridDelete. Any other enum value gets a placeholder that no
        // shown query matches.
        switch (griddableType)
        {
            case BuildingTypes.cityGeneratedBuilding:
                _griddableType = "Building";
                break;
            case BuildingTypes.station:
                _griddableType = "Station";
                break;
			case BuildingTypes.road:
				_griddableType = "Road";
				break;
			case BuildingTypes.raw:
				_griddableType = "Raw";
				break;
			default:
                _griddableType = "GriddableTypeNotSetProperly";
                break;
        }
    }

    string IGriddable.GriddableType
    {
        get
        {
            return _griddableType;
        }
    }

    public int BuildingRotation
    {
        get
        {
            return _buildingRotation;
        }
        set
        {
            _buildingRotation = value;
        }
    }
    /// <summary>
    /// Null until a caller assigns it; no constructor sets it.
    /// </summary>
    public List<Vector3> OccupiedLocations
    {
        get
        {
            return _occupiedLocations;
        }
        set
        {
            _occupiedLocations = value;
        }
    }
    /// <summary>
    /// Only set from outside; it is the zero vector until then.
    /// </summary>
    public Vector3 CentreGridLocation
    {
        get
        {
            return _centreGridLocation;
        }
        set
        {
            _centreGridLocation = value;
        }
    }
    public Vector3 BotLeftSquare
    {
        get
        {
            return _botLeftSquare;
        }
    }
    public Transform BuildTransform
    {
        get
        {
            return _transform;
        }
        set
        {
           _transform = value;
        }
    }
    public int BuildingPriority
    {
        get
        {
            return _buildingPriority;
        }
    }
    public Vector3 BuildingGridSize
    {
        get
        {
            return _buildingGridSize;
        }
    }
    /// <summary>
    /// Returns the stored array itself, so a caller's changes to its elements show up here and in
    /// the save string.
    /// </summary>
    public Vector2[] BelowCitySizeNumBuildings
    {
        get
        {
            return _belowCitySizeNumBuildings;
        }
    }
    public int CostToDelete
    {
        get
        {
            return _costToDelete;
        }
    }
    public int CostToPlace
    {
        get
        {
            return _costToPlace;
        }
    }
    public int BuildingsToSetupReference
    {
        get
        {
            return _buildingsToSetupReference;
        }
        set
        {
            _buildingsToSetupReference = value;
        }
    }
    /// <summary>
    /// Each field is wrapped as "_value_", so neighbouring values are separated by a double
    /// underscore. Non-string fields contribute their ToString text, the per-size building counts
    /// one after another.
    /// </summary>
    public string CalculateSaveString()
    {
        string saveString = string.Empty;
        // Rotation, occupied cells, centre and the setup reference are not written.
        saveString += "_" + _transform + "_";
        saveString +=  "_" + _griddableType + "_";
        saveString +=  "_" + _buildingPriority + "_";
        saveString +=  "_" + _buildingGridSize + "_";
        saveString +=  "_" + string.Join(string.Empty, _belowCitySizeNumBuildings) + "_";
        saveString +=  "_" + _botLeftSquare + "_";
        saveString +=  "_" + _costToDelete + "_";
        saveString +=  "_" + _costToPlace + "_";
        return saveString;
    }
}
