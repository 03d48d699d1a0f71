/*
 * Base class for GUI panels that turns touch and mouse input into button and scroll callbacks.
 * Each Update folds a single touch and the left mouse button into one phase and position, with
 * mouse input taking precedence. On Began or Ended it raycasts from GUIPanelManager's GUI camera
 * against GUILayerMask. The object hit on Began is remembered, drawn pressed and reported through
 * OnButtonDown; on Ended it is restored and reported through OnButtonUp, and OnButtonPressed fires
 * only if the release lands on that same object. With ScrollDetect on, drag deltas go to OnScroll
 * and their recent average to OnScrollFinished.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GUIController : MonoBehaviour {
    public LayerMask GUILayerMask;

    /// <summary>
    /// Turns on the drag tracking in Update, which feeds OnScroll and OnScrollFinished and can
    /// cancel a pending press.
    /// </summary>
    public bool ScrollDetect = false;

    /// <summary>
    /// When true, a press is accepted on any object on GUILayerMask, not only on children of this
    /// panel.
    /// </summary>
    public bool DetectGlobal = false;

	/// <summary>
	/// Button and ButtonNoSE objects shrink to 95% of unit scale while held.
	/// </summary>
	private const float ButtonScale = 0.95f;

    /// <summary>
    /// The object hit when the current press began, or null when no press is pending. It is set for
    /// any hit, button or not, but only objects whose tag starts with Button are reacted to.
    /// </summary>
    protected Transform mTouchStartObject;
    private Vector2 mTouchStartPosition;
    private Queue<Vector2> mTouchPositionList;
    private bool mIsScrolling;

    /// <summary>
    /// Only the last 20 drag deltas are kept for the release average.
    /// </summary>
    static int SCROLL_SAMPLE_COUNT = 20;
	
	public virtual void Update () {
        TouchPhase tp = TouchPhase.Stationary;
        Vector2 touchPosition = Vector2.zero;
        
		// Two or more fingers are ignored. The mouse checks come after, so a mouse event in the
		// same frame overwrites the touch. With no input, tp stays Stationary and the position
		// stays zero.
		if (Input.touchCount == 1)
		{
			tp = Input.GetTouch(0).phase;
            touchPosition = Input.GetTouch(0).position;
		}
        if (Input.GetMouseButtonDown(0))
        {
            tp = TouchPhase.Began;
            touchPosition = Input.mousePosition;
        }
        else if (Input.GetMouseButtonUp(0))
        {
            tp = TouchPhase.Ended;
            touchPosition = Input.mousePosition;
        }
        else if (Input.GetMouseButton(0))
        {
            tp = TouchPhase.Moved;
            touchPosition = Input.mousePosition;
        }
		if (tp == TouchPhase.Ended || tp == TouchPhase.Began)
		{
			RaycastHit hit;
			Ray ray = GUIPanelManager.sInstance.GUICamera.ScreenPointToRay(touchPosition);
			
			if (Physics.Raycast(ray, out hit, float.MaxValue, GUILayerMask))
            {
                if (tp == TouchPhase.Began)
                {
                    // IsChildOf is true for this transform itself too.
                    if (hit.transform.IsChildOf(this.transform) || this.DetectGlobal)
                    {
                        mTouchStartObject = hit.transform;
                        if (mTouchStartObject.gameObject.tag.StartsWith("Button"))
                        {
                            if (mTouchStartObject.gameObject.tag == "Button"
                                || mTouchStartObject.gameObject.tag == "ButtonNoSE")
                            {
                                mTouchStartObject.localScale = Vector3.one * ButtonScale;
                            }
                            else if (mTouchStartObject.gameObject.tag == "ButtonImageEffect")
						{
							exSprite exSprite = mTouchStartObject.GetComponent<exSprite>();
							exSpriteAnimClip.FrameInfo toolFrame = mTouchStartObject.GetComponent<exSpriteAnimation>().defaultAnimation.frameInfos[1];
							exSprite.SetSprite(toolFrame.atlas, toolFrame.index);
						}
                            // run
                            OnButtonDown(mTouchStartObject);
                        }
					}
				}
                else if (tp == TouchPhase.Ended)
                {
                    // reset scale.
                    if (mTouchStartObject != null && mTouchStartObject.gameObject.tag.StartsWith("Button"))
                    {
                        if (mTouchStartObject.gameObject.tag == "Button" || mTouchStartObject.gameObject.tag == "ButtonNoSE")
                        {
                            mTouchStartObject.localScale = Vector3.one;
                            SetColor(mTouchStartObject.gameObject, Color.white);
                        }
                        else if (mTouchStartObject.gameObject.tag == "ButtonImageEffect")
						{
							exSprite exSprite = mTouchStartObject.GetComponent<exSprite>();
							exSpriteAnimClip.FrameInfo toolFrame = mTouchStartObject.GetComponent<exSpriteAnimation>().defaultAnimation.frameInfos[0];
							exSprite.SetSprite(toolFrame.atlas, toolFrame.index);
                        }
                        // single only
                        OnButtonUp(mTouchStartObject);
                    }
                    // run
                    if (mTouchStartObject != null && mTouchStartObject.gameObject.tag != "ButtonDisable"
                        && mTouchStartObject == hit.transform
                        && mTouchStartObject.gameObject.tag.StartsWith("Button"))
                    {
                        if (mTouchStartObject.gameObject.name != "SE" && mTouchStartObject.gameObject.tag != "ButtonNoSE")
                        {
                            SoundController.PlaySE(SEClips.BUTTON_CLICK);
                        }
                        OnButtonPressed(hit.transform);
                    }
                    // Cleared on every release that hits something, so the next press starts
                    // fresh.
                    mTouchStartObject = null;
                }
			}
			else // not hit
			{
                
				// A release over nothing resets the button and calls OnButtonUp without pressing
				// it, and forgets the press.
				if (tp==TouchPhase.Ended && mTouchStartObject != null && mTouchStartObject.gameObject.tag.StartsWith("Button"))
				{
					if (mTouchStartObject.gameObject.tag == "Button" || mTouchStartObject.gameObject.tag == "ButtonNoSE")
                    {
                        mTouchStartObject.localScale = Vector3.one;
                        SetColor(mTouchStartObject.gameObject, Color.white);
					}
                    else if (mTouchStartObject.gameObject.tag == "ButtonNoColor")
                    {
                        mTouchStartObject.localScale = Vector3.one;
                        SetColor(mTouchStartObject.gameObject, Color.white);
                    }
                    else if (mTouchStartObject.gameObject.tag == "ButtonImageEffect")
					{
						exSprite exSprite = mTouchStartObject.GetComponent<exSprite>();
						exSpriteAnimClip.FrameInfo toolFrame = mTouchStartObject.GetComponent<exSpriteAnimation>().defaultAnimation.frameInfos[0];
						exSprite.SetSprite(toolFrame.atlas, toolFrame.index);
					}
					
					OnButtonUp(mTouchStartObject);
					mTouchStartObject = null;
				}
			}			
		}

        // scroll
        if (ScrollDetect)
        {
            if (mTouchPositionList == null) mTouchPositionList = new Queue<Vector2>();
            // start check
            if (tp == TouchPhase.Stationary)
            {
                // A resting finger keeps its place as the start point; without input it is zero.
                mTouchStartPosition = touchPosition;
            }
            else if (tp == TouchPhase.Began) // start touch, set position
            {
                mTouchStartPosition = touchPosition;
            }
            else if (tp == TouchPhase.Ended)
            {
                // OnScrollFinished gets the mean of the stored deltas; for example, samples (10,0)
                // and (20,0) give (15,0). With none stored, it gets zero.
                Vector2 totalVector = Vector2.zero;
                foreach (Vector2 v in mTouchPositionList)
                {
                    totalVector += v;
                }
                if (mTouchPositionList.Count > 0)
                    totalVector /= mTouchPositionList.Count;
                OnScrollFinished(totalVector);
                mTouchPositionList.Clear();
            }
            else // scroll
            {
                // first scroll, set button back
                if ((mTouchStartPosition - touchPosition).magnitude > 30f)
                {
                if (mTouchStartObject != null && mTouchStartObject.gameObject.tag.StartsWith("Button"))
                {
                    if (mTouchStartObject.gameObject.tag == "Button" || mTouchStartObject.gameObject.tag == "ButtonNoSE")
                    {
                        mTouchStartObject.localScale = Vector3.one;
                        SetColor(mTouchStartObject.gameObject, Color.white);
                    }
                    else if (mTouchStartObject.gameObject.tag == "ButtonImageEffect")
                    {
                        exSprite exSprite = mTouchStartObject.GetComponent<exSprite>();
                        exSpriteAnimClip.FrameInfo toolFrame = mTouchStartObject.GetComponent<exSpriteAnimation>().defaultAnimation.frameInfos[0];
                        exSprite.SetSprite(toolFrame.atlas, toolFrame.index);
                    
                    }
                }
                mTouchStartObject = null;
                }//End of Drag Threshold check
                // The delta is previous minus current, so dragging right by 10 gives x = -10.
                // Mouse frames held still add zero deltas, which pull the release average toward
                // zero.
                Vector2 deltaPosition = mTouchStartPosition - touchPosition;
                OnScroll(touchPosition, deltaPosition);
                mTouchStartPosition = touchPosition;
                mTouchPositionList.Enqueue(deltaPosition);
                if (mTouchPositionList.Count > SCROLL_SAMPLE_COUNT)
                    mTouchPositionList.Dequeue();
            }
        }
        // GetKeyDown is true only on the frame the key goes down, so one press runs OnEscape once.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            OnEscape();
        }
    }

    /// <summary>
    /// Colours the first of exSprite, exSpriteBorder or exSpriteFont found on the object, setting
    /// both gradient ends for a font, then recurses into every child. An object tagged
    /// IgnoreFontColor is skipped together with its whole subtree.
    /// </summary>
    protected void SetColor(GameObject gameObject, Color color)
    {
        if (gameObject.tag != "IgnoreFontColor")
        {
            exSprite exSprite = gameObject.GetComponent<exSprite>();
            if (exSprite != null)
            {
                exSprite.color = color;
            }
            else
            {
                exSpriteBorder exSpriteBorder = gameObject.GetComponent<exSpriteBorder>();
                if (exSpriteBorder != null)
                {
                    exSpriteBorder.color = color;
                }
                else
                {
                    exSpriteFont exSpriteFont = gameObject.GetComponent<exSpriteFont>();
                    if (exSpriteFont != null) {
                        exSpriteFont.topColor = color;
                        exSpriteFont.botColor = color;
                    }
                }
            }
            foreach (Transform childTransform in gameObject.transform)
            {
                SetColor(childTransform.gameObject, color);
            }
        }
    }

	/// <summary>
	/// Empty hooks for subclasses. OnButtonPressed runs only for a completed click on an object
	/// whose tag starts with Button and is not ButtonDisable.
	/// </summary>
	public virtual void OnButtonPressed(Transform iTransform)
	{
	}
    public virtual void OnButtonUp(Transform iTransform)
    {
    }
    public virtual void OnButtonDown(Transform iTransform)
    {
    }
    public virtual void OnEscape()
    {
    }
    public virtual void OnScroll(Vector2 currentPosition, Vector2 deltaPosition)
    {
    }
    public virtual void OnScrollFinished(Vector2 deltaPosition)
    {
    }
}
