/*
 * A screen-sized click area that returns to scene 0 as a menu start.
 */
using UnityEngine;

public class IntroScreenButton : MonoBehaviour {

    void Awake()
    {
		BoxCollider col = GetComponent<BoxCollider>();
		// Sizing the collider to the whole screen lets a click anywhere count.
		col.size = new Vector3(Screen.width, Screen.height, 0);
    }

	private void OnClick() {
		AccountManagerCS.setKeyString("StartType", "MenuStart");
		
		CityGrid.GetInstance ().ClearGrid();
		
		Application.LoadLevel(0);
	}
}
