// Stand-in for the SysFont plug-in's SysFontText (text drawn with the system font): keeps its text; a new text is shown as a label line.
using UnityEngine;

public class SysFontText : MonoBehaviour
{
    string _text = "";

    public string Text
    {
        get { return _text; }
        set
        {
            if (_text == value) return;
            _text = value;
            Engine.Label(this, value);
        }
    }
}
