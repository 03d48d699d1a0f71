/*
 * Keeps a static registry of trains keyed by GameObject name and builds the train selection
 * buttons from it. Adding or removing a train also notifies the CollectionsManager object through
 * SendMessage. SetUpTrainSelectionBox throws away the old buttons, makes one per live train,
 * repositions the grid and raises an alert when none is live; EmulateFirstTrainButtonClick
 * rebuilds the buttons and clicks the first.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public static class TrainHandler
{
	static Dictionary<string,TrainController>
		trainDic = new Dictionary<string, TrainController>();

	static List<GameObject>			
		trainSelectionButtons = new List<GameObject>();
	
	static bool 
		allNull;
	
	static Transform
		buttonPrefab;
	
	static GameObject
		trainSelectionGrid;
	
	static GameObject 
		collectionsManager;
		
	public static void RemoveFromList(TrainController tc){
		
		PossibleStockAlt thisTrainValue = (PossibleStockAlt)tc.GetArtVariety();
		
		trainDic.Remove(tc.gameObject.name);
		
		if (collectionsManager == null){
			collectionsManager = GameObject.Find("CollectionsManager");
		}
		
		collectionsManager.SendMessage("RemoveFromInUseDic", thisTrainValue);
	}
	
	public static void AddToList(TrainController tc){
		
		PossibleStockAlt thisTrainValue = (PossibleStockAlt)tc.GetArtVariety();
		
		// Keyed by GameObject name, so a second train with the same name replaces the first entry.
		trainDic[tc.gameObject.name] = tc;
		
		if (collectionsManager == null){
			collectionsManager = GameObject.Find("CollectionsManager");
		}
		
		collectionsManager.SendMessage("AddToInUseDic", thisTrainValue);
	}
	
	public static void SetUpTrainSelectionBox()
	{
		if (trainSelectionGrid == null){
			trainSelectionGrid = GameObject.Find("TrainSelectionGrid");
		}
		
		if (buttonPrefab == null){
			buttonPrefab = GameObject.Find("TrainSelectionButtonPrefab").transform;
		}
		
		Transform button = null;
		
		GameObject discardParent = new GameObject();
		
		foreach(GameObject go in trainSelectionButtons)
		{
			if (go == null)
			{
				continue;
			}
			else {
				// Destroy only takes effect later in the frame, so buttons are first moved under a
				// throwaway parent, taking them out of the grid before Reposition runs.
				go.transform.parent = discardParent.transform;
				UnityEngine.Object.Destroy(go);
			}
		}
		
		UnityEngine.Object.Destroy(discardParent);
		
		trainSelectionButtons.Clear();
		
		// Only a non-null entry clears allNull; entries for destroyed trains compare equal to null
		// and are skipped.
		allNull = true;
		
		int count = 0;
		foreach(KeyValuePair<string,TrainController> item in trainDic)
		{
			if (item.Value == null)
			{
			}
			else
			{
				allNull = false;
				
				button = UnityEngine.Object.Instantiate(buttonPrefab, buttonPrefab.position,Quaternion.identity) as Transform;
				button.parent = trainSelectionGrid.transform; 
				button.SendMessage("SetTargetTrain",item.Value);
				button.SendMessage("SetTrainGO",item.Value.gameObject);
				// Buttons are named TrainSelectionButton0, TrainSelectionButton1 and so on,
				// counting live trains only.
				button.name = "TrainSelectionButton" + count; 
				++count;
				
				button.localScale = new Vector3(80,60,1);
				
				button.position = Vector3.zero;
				
				trainSelectionButtons.Add(button.gameObject);
			}
		}
		
		trainSelectionGrid.SendMessage("Reposition");
		
		CheckTrainsAndAlert();
	}
	
	public static void EmulateFirstTrainButtonClick()
	{
		SetUpTrainSelectionBox();
		
		foreach(GameObject go in trainSelectionButtons)
		{
			if (go != null)
			{
				go.SendMessage("MainMenuPretendClick");
				break;
			}
		}
	}
	
	private static void CheckTrainsAndAlert()
	{
		if (allNull)
		{
			AlertDialog.CreateAlertDialog("No Trains to manage!", "Build trains first via the Build/Delete button",string.Empty);
			GameObject.Find("GenericTweenPlayer").SendMessage("EnterScreenRight",GameObject.Find("GenericAlertGroup"));
		}
	}
	
}
