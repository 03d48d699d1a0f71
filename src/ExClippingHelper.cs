/*
 * Needs an exClipping component on the same object and, when AutoImport is true, calls
 * UpdateClippingList once from Start.
 */
using UnityEngine;

[RequireComponent (typeof (exClipping))]
public class ExClippingHelper : MonoBehaviour {

	public bool AutoImport = true;

	// Use this for initialization
	void Start () 
	{
		if(AutoImport)
		{
            UpdateClippingList();
		}
	}

	public void UpdateClippingList()
	{
	}
}
