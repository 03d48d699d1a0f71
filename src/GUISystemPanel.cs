/*
 * Lets the player switch background music and sound effects on and off. Each toggle's state is
 * shown by the x of its knob, -70 when on and 54 when off. OnPreShow places the knobs at once from
 * SoundController's flags, and a press flips the flag, starts or stops audio and tweens the knob
 * there in 0.1 seconds. Showing and hiding also slide the Foreground between local y 800 and -30
 * over 0.5 seconds, and switch game input off and back to its default.
 */
using UnityEngine;

public class GUISystemPanel : GUIPanel
{
    public GameObject SE;
    public GameObject BGM;

    // when this Variables is true, set SE on and SE off
    public bool se,
                bgm;
	
	public exSpriteFont BGMLabel;
	public exSpriteFont SELabel;
	
	// Use this for initialization
	// Localize the text of the install
	// It is need for simple LE Support 
	public void Start() 
	{
		BGMLabel.text = GameString.GetString("SYSTEM_BGM");
		SELabel.text = GameString.GetString("SYSTEM_SE");
	}
	
    /// <summary>
    /// Called before showing
    /// </summary>
    public override void OnPreShow()
    {
        SE.transform.localPosition = new Vector3((SoundController.sIsSEEnabled ? -70 : 54), SE.transform.localPosition.y, SE.transform.localPosition.z);
        BGM.transform.localPosition = new Vector3((SoundController.sIsBGMEnabled ? -70 : 54), BGM.transform.localPosition.y, BGM.transform.localPosition.z);

		// Without a Foreground, only the knobs and the input receiver are set.
		if (Foreground != null)
		{
			Vector3 foregroundTr = Foreground.transform.localPosition;
			foregroundTr.y = 800.0f;
			Foreground.transform.localPosition = foregroundTr;
		
			// When the slide ends, iTween sends ShowMenuComplete to this panel's object.
			iTween.MoveTo(
				Foreground.gameObject, 
				iTween.Hash(
					"y", -30,
					"islocal", true,
					"time", 0.5f,
					"easeType", iTween.EaseType.linear,  
					"oncomplete", "ShowMenuComplete",
					"oncompletetarget", this.gameObject
					) 
				);
		}
		
        EL_Singleton<GlobalObjects>.GetInstance().GameInputManagerTarget.SendMessage("SetInputReceiver", InputRecievers.nothing);
    }

    /// <summary>
    /// Called before hiding
    /// </summary>
    public override void OnPreHide()
    {
		if (Foreground != null)
		{
			// Snaps to the shown position first, so the hide slide always starts from -30 even if
			// the show tween had not finished.
			Vector3 foregroundTr = Foreground.transform.localPosition;
			foregroundTr.y = -30.0f;
			Foreground.transform.localPosition = foregroundTr;			
		
			iTween.MoveTo(
				Foreground.gameObject, 
				iTween.Hash(
					"y", 800,
					"islocal", true,
					"time", 0.5f,
					"easeType", iTween.EaseType.linear, 
					"oncomplete", "CloseColorComplete",
					"oncompletetarget", this.gameObject
					) 
				);
		}
		
        EL_Singleton<GlobalObjects>.GetInstance().GameInputManagerTarget.SendMessage("SetInputReceiver", InputRecievers.defaultState);
    }

    public override void OnButtonPressed(Transform iTransform)
    {
        switch (iTransform.name)
        {
            // Close and escape both end in Hide.
            case "Close" : OnEscape();
                break;

            case "BGM":
                SoundController.sIsBGMEnabled = !SoundController.sIsBGMEnabled;
                // Turning music off stops it; turning it on plays the MAIN track.
                if (!SoundController.sIsBGMEnabled)
                    SoundController.StopBGM();
                else
                    SoundController.PlayBGM(BGMClips.MAIN);                
                iTween.MoveTo(BGM, iTween.Hash("x", SoundController.sIsBGMEnabled ? -70 : 54, 
					"islocal", true, "easetype", iTween.EaseType.linear, "time", 0.1));
                break;

            case "SE":
                SoundController.sIsSEEnabled = !SoundController.sIsSEEnabled;
                // The click is played only after effects have been switched on; switching them off
                // stops any playing effects.
                if (SoundController.sIsSEEnabled)
                    SoundController.PlaySE(SEClips.BUTTON_CLICK);
                if(!SoundController.sIsSEEnabled)
                    SoundController.StopSE();
                iTween.MoveTo(SE, iTween.Hash("x", SoundController.sIsSEEnabled ? -70 : 54, 
					"islocal", true, "easetype", iTween.EaseType.linear, "time", 0.1));
                break;
        }
    }

    public override void OnEscape()
    {
        Hide();
    }
}
