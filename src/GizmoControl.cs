/*
 * Drives a selectable grid marker: Awake puts it in the unselected state, SetSelected shows a
 * numbered label and frame 1 of ClipPattern, SetUnSelected hides the label and shows frame 0, and
 * turnOff hides parts of it. It also stores one IGriddable target for other code to read back.
 */
using UnityEngine;

public class GizmoControl : MonoBehaviour {

    [SerializeField]
    private GameObject _artObject;
    [SerializeField]
    private GameObject _labelObject;

    public exSpriteAnimClip ClipPattern;

    private IGriddable _targetGriddable; //a target for this gizmo to manipulate

    public int _number;
    public bool _selected;

    /// <summary>
    /// Calls SetUnSelected, so ClipPattern and both serialized objects must be assigned before the
    /// object wakes.
    /// </summary>
    private void Awake()
    {
        //default
        SetUnSelected();
    }

    private void Start()
    {

    }

    private void Update()
    {

    }

    public void Pulse()
    {
        // Punches the art object's scale by (2,2,2) over 1.4 seconds; the label is not scaled.
        iTween.PunchScale(_artObject, new Vector3(2f, 2f, 2f), 1.4f);
    }

    /// <summary>
    /// Shows the label with the number and switches the art to frame 1 of ClipPattern.
    /// </summary>
    public void SetSelected(int number, bool last){

        //make it selected
        _artObject.SetActiveRecursively(true);
        _selected = true;

        //set number
        _number = number;
        // The label shows the number as decimal text, then the art switches to frame 1, so
        // ClipPattern needs at least two frames.
        _labelObject.SetActiveRecursively(true);
        exSpriteFont label = _labelObject.GetComponent<exSpriteFont>();
        label.text = number.ToString();

        //sprite
        _artObject.GetComponent<exSprite>().SetSprite(ClipPattern.frameInfos[1].atlas,ClipPattern.frameInfos[1].index, false);
    }
    public void turnOff()
    {
        _labelObject.SetActiveRecursively(false);
        _artObject.SetActiveRecursively(false);
    }

    public void turnOff(bool art)
    {
        _labelObject.SetActiveRecursively(false);
        // Passing true hides the art too; false keeps the art shown while the label hides.
        _artObject.SetActiveRecursively(!art);
    }

    public void SetUnSelected(){

        //make it unselected
        _selected = false;
        _artObject.SetActiveRecursively(true);
        _labelObject.SetActiveRecursively(false);

        //sprite
        _artObject.GetComponent<exSprite>().SetSprite(ClipPattern.frameInfos[0].atlas, ClipPattern.frameInfos[0].index, false);
    }

    public void SetTarget(IGriddable target)
    {
        _targetGriddable = target;
    }

    public IGriddable GetTarget()
    {
        return _targetGriddable;
    }

}
