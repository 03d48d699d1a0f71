/*
 * Animates a dialog box in three stages chained through iTween callbacks. Start grows the border
 * height from 32 to Height. OnSizeComplete then fades the button in, and OnColorComplete finally
 * moves the box to y if y is nonzero. iTween calls back by method name, so renaming any of these
 * handlers breaks the chain.
 */
using UnityEngine;

public class InnerDialog : MonoBehaviour
{
    public void SetText(string iText)
    {
        Message.text = iText;
    }

    public exSpriteBorder Border;
    public exSpriteFont Message;

    public exSprite Button;

    public float y;
    public float Height = 350;
    public float Speed = 300;

    void Awake()
    {
        Border = GetComponent<exSpriteBorder>();
        Message = GetComponentInChildren<exSpriteFont>();

        if(Button == null)
        {
            Button = GetComponentInChildren<exSprite>();
        }

        // Start sets 32 again because the height tween begins from that value.
        Border.height = 32;
    }

	void Start () 
	{
        Border.height = 32; 
        iTween.Stop(gameObject);
        if (Button != null)
        {
            Button.color = new Color(1, 1, 1, 0);
        }
        Message.botColor = Message.topColor = new Color(0, 0, 0, 0);

        // At Speed 300, the default 350 takes about (350-32)/300 ≈ 1.06 seconds.
        iTween.ValueTo(gameObject, iTween.Hash(
                "from", 32,
                "to", Height,
                "easetype", iTween.EaseType.linear,
                "onupdate", "OnSizeUpdate",
                "speed", Speed,
                "OnComplete", "OnSizeComplete"));
	}

    void OnSizeUpdate(float value)
    {
        Border.height = value;
    }

    void OnSizeComplete()
    {
        iTween.ValueTo(gameObject, iTween.Hash(
                    "from", new Color(1, 1, 1, 0),
                    "to", new Color(1, 1, 1, 1),
                    "easetype", iTween.EaseType.linear,
                    "onupdate", "OnColorUpdate",
                    "time", 0.5,
                    "OnComplete", "OnColorComplete"));   
    }

    void OnColorUpdate(Color value)
    {
        if (Button != null)
        {
            Button.color = value;
        }
        // The text gets the inverse of the fade color, so white (1,1,1,a) gives black text that
        // fades in with the same alpha.
        Message.botColor = Message.topColor = new Color(1-value.r, 1-value.g, 1-value.b, value.a);
    }

    void OnColorComplete()
    {
        // A y of 0 means the dialog stays where it is.
        if (y != 0)
        {
            iTween.MoveTo(gameObject, iTween.Hash(
                        "y", y,
                        "easetype", iTween.EaseType.linear,
                        "time", 0.5));
        }
    }
	
}
