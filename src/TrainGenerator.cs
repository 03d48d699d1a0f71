using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Holds the train types (inspector data; Trains is indexed by the TrainTypes value, which is also
/// the train's ArtVariety) and the list of trains built so far. The pieces themselves are built by
/// the CreateTrainGlobal on the same object.
/// </summary>
public class TrainGenerator : EL_Singleton<TrainGenerator>
{
	[System.Serializable]
	public class Train
	{
		// Item name and string key, e.g. "Train01_A"; a built train's TrainName.
		public string Prefix;
		public int CostToPlace;
		public int UnlockCost;
		public float UnlockTime;
		// Cost of each carriage above the base three.
		public int UpgradeCost;
		// Station income per carriage on each arrival.
		public int Effect;
		public float Bonus;
		// Stars, 0 to 5.
		public int SpeedLabel;
		public int CapLabel;
		public Vector3 PreviewOffset;

		/// <summary>
		/// The front car prefab this train is built with.
		/// </summary>
		public Transform GetStart()
		{
			TrainGenerator generator = TrainGenerator.GetInstance();
			int index = System.Array.IndexOf(generator.Trains, this);
			return generator.creator.TrainStartVariations[index].transform;
		}
	}

	public Train[] Trains;
	// The icon over each running train (IconStationMoney, named "TrainIcon..." for the panels).
	public GameObject TrainIconPrefab;
	public List<TrainController> GeneratedTrainList = new List<TrainController>();

	private CreateTrainGlobal creator;

	protected override void Initialize()
	{
		creator = GetComponent<CreateTrainGlobal>();
	}

	public GameObject GetNewTrain(int type, int length)
	{
		GameObject theTrain = creator.GetNewTrain(type, length);

		TrainController trainController = theTrain.GetComponent<TrainController>();
		trainController.TrainName = Trains[type].Prefix;
		trainController.bonusRate = Trains[type].Bonus;
		trainController.TrainIcon = (GameObject)Instantiate(TrainIconPrefab);
		SetUpFront(trainController);
		trainController.TrainIcon.GetComponent<IconStationMoney>().SetTraceObject(trainController.selectableObject.transform.parent);
		GeneratedTrainList.Add(trainController);

		return theTrain;
	}

	public void ModifyTrainLength(GameObject theTrain, int length)
	{
		creator.ModifyTrainLength(theTrain, length);

		// The old front piece went with the old pieces, and CreateTrainGlobal re-points the
		// SelectableObject only when the camera was riding the train.
		TrainController trainController = theTrain.GetComponent<TrainController>();
		SetUpFront(trainController);
		trainController.TrainIcon.GetComponent<IconStationMoney>().traceObject = trainController.selectableObject.transform.parent;
	}

	/// <summary>
	/// The front piece (BoneStartObject, a child of Bone01) carries the SelectableObject and the
	/// sounds; the train's icon traces it, so the icon finds the train two parents up.
	/// </summary>
	private void SetUpFront(TrainController trainController)
	{
		trainController.selectableObject = trainController.GetComponentInChildren<SelectableObject>();
		Transform front = trainController.selectableObject.transform.parent;
		trainController.SetSoundObject(front.Find("RunSound").gameObject);
		trainController.SetBrakeSoundObject(front.Find("BrakeSound").gameObject);
		trainController.SetDepartSoundObject(front.Find("DepartSound").gameObject);
	}

	public int GetActiveTrainCount()
	{
		return GeneratedTrainList.Count;
	}

	/// <summary>
	/// The train delta places after current, wrapping round the list; null when there are none.
	/// </summary>
	public TrainController GetNextTrain(TrainController current, int delta)
	{
		int count = GeneratedTrainList.Count;
		if (count == 0)
		{
			return null;
		}
		int index = GeneratedTrainList.IndexOf(current) + delta;
		index = ((index % count) + count) % count;
		return GeneratedTrainList[index];
	}
}
