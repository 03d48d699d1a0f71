/*
 * Serializable per-type building settings edited as data. Besides the configured values, it tracks
 * how many of this type have been built and keeps that count between 0 and BuildCountMax.
 */
using UnityEngine;

[System.Serializable]
public class BuildingSetup
{
    public string Name;
	public BuildingTypes buildingType;
    public Transform _transform;
    public string TransformName;
    public int buildingPriority;
    public Vector3 buildingGridSize;
    public Vector3 PreviewScale = Vector3.one * 5;
    public Vector2[] belowCitySizeNumBuildings;
    public colliderTypes colliderUsed;
    public int costToDelete;
    public int costToPlace;

    public int BuildCountMax;
    public BuildingCategory Category;
    public bool IsProcessingHour;
    public int ProcessingTime = 30;
    public PossibleStockAlt StockType;
    public Vector3 PreviewOffset;
    public Vector3 RotationOffset;
    public int CitySize;
    public int UnLockCost = 0;
    public float UnlockTime = 0f;

    public int Effect;
    public int EffectExtra;

    private int mBuildCount;

    public BuildingSetup()
    {
    }

	public Transform GetTransform()
	{
		// Uses the assigned transform when there is one, otherwise loads TransformName from
		// Resources on every call.
		return _transform != null ? _transform : (Transform)Resources.Load(TransformName, typeof(Transform));
	}

    public void SetBuildCount(int iCount)
    {
        // A BuildCountMax of 0 forces the count to 0.
        mBuildCount = Mathf.Clamp(iCount, 0, BuildCountMax);
    }

    public int GetBuildCount()
    {
        return mBuildCount;
    }

    /// <summary>
    /// Returns the change actually applied after clamping: with a max of 5 and a count of 4, adding
    /// 3 stores 5 and returns 1.
    /// </summary>
    public int AddBuildCount(int iCount)
    {
        int beforeSet = GetBuildCount();

        SetBuildCount(beforeSet + iCount);

        return (GetBuildCount() - beforeSet);
    }

    public bool IsBuildCountMax()
    {
        // False whenever BuildCountMax is 0 or less, so an unlimited or unset max never reports as
        // reached.
        return BuildCountMax > 0 && GetBuildCount() == BuildCountMax;
    }
}
