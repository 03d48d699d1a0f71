/*
 * Plays a two-leg iTween flight for a dollar icon. SetPosition moves it by the given amount in one
 * second, FinishedStart flies it to the game-face dollar icon in half a second, and ToDestroy
 * removes it. iTween calls each next step by its method name.
 */
using UnityEngine;

public class DollerIcon : MonoBehaviour {

    public DollerIcon()	// Constructor
	{
	}
	
	public void SetPosition( Vector3 aMoveAmount )
	{
        iTween.MoveBy(gameObject, iTween.Hash("amount", aMoveAmount,
            "time", 1.0f,
            "easetype", iTween.EaseType.easeOutBack,
            "oncompletetarget", gameObject,
            "oncomplete", "FinishedStart"));
	}

    public void FinishedStart()
    {
        //GUIGameFaceへ吸い込まれる
        iTween.MoveTo(gameObject, iTween.Hash("position", GUIGameFace.sInstance.DollerIcon.transform.position,
            "time", 0.5f,
            "easetype", iTween.EaseType.easeInOutQuad,
            "oncompletetarget", gameObject,
            "oncomplete", "ToDestroy"));
    }

    public void ToDestroy()
    {
        Destroy(gameObject);
    }
}
