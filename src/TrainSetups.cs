/*
 * Looks up per-carriage capacities by train type in a table filled in the inspector.
 */
using UnityEngine;

[System.Serializable]
public class TrainTypeAndCapacity{
	public TrainTypes trainType;
	public int rawCapacityPerCarriage = 0;
	public int procCapacityPerCarriage = 0;
	public int peopleOutCapacityPerCarriage = 0;
	
}

public class TrainSetups : MonoBehaviour
{
	public TrainTypeAndCapacity[] trainTypeAndCapacityArr;
	
	/// <summary>
	/// Returns the first entry of that type; with no match it falls back to entry 0, and an empty
	/// array throws.
	/// </summary>
	public TrainTypeAndCapacity ReturnCarriageCapacities(TrainTypes trainType){
		for (int k = 0; k < trainTypeAndCapacityArr.Length; k++)
		{
			if (trainTypeAndCapacityArr[k].trainType == trainType)
			{
				return trainTypeAndCapacityArr[k];
			}
		}
		
		return trainTypeAndCapacityArr[0];
	}
}
