/*
 * Exposes two Inspector-assigned references, a popup transform and a popup panel, as read-only
 * properties.
 */
using UnityEngine;

public class GUIPopupPrefabs : MonoBehaviour {
	
	[SerializeField]
	private Transform popupProfitLoss;
	
	[SerializeField]
	private GameObject popupsPanel;

	public Transform PopupProfitLoss{
		get {return popupProfitLoss;}
	}

	public GameObject PopupsPanel{
		get {return popupsPanel;}
	}
}
