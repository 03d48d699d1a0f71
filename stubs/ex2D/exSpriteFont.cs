// Stand-in for ex2D's exSpriteFont: keeps its text and colours; a new text is shown as a label line.
using UnityEngine;

public class exSpriteFont : exPlane
{
    const float CharWidth = 16f;
    const float LineHeight = 24f;

    public Color topColor = Color.white;
    public Color botColor = Color.white;

    string _text = "";

    public string text
    {
        get { return _text; }
        set
        {
            if (_text == value) return;
            _text = value;
            Engine.Label(this, value);
        }
    }

    // The text's extent around the object's position: as wide as its characters.
    public Rect boundingRect
    {
        get
        {
            float width = (_text == null ? 0 : _text.Length) * CharWidth;
            return new Rect(-width / 2, -LineHeight / 2, width, LineHeight);
        }
    }
}
