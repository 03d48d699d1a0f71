/*
 * Adapts the mouse to FingerGestures, treating each mouse button index as a finger, up to
 * maxMouseButtons.
 */
using System;
using UnityEngine;


public class MouseGestures : FingerGestures
{
	public int maxMouseButtons = 3;


	protected
	override void
	Start()
	{
		base.Start();
	}

	public
	override int MaxFingers
	{
		get { return maxMouseButtons; }
	}

	protected
	override FingerPhase GetPhase(Finger finger)
	{
		int button = finger.Index;

		if( Input.GetMouseButtonDown( button ) )
			return FingerPhase.Began;

		if( Input.GetMouseButton( button ) )
		{
			// A held button counts as Stationary when the cursor moved less than one pixel
			// (squared distance under 1) since the finger's stored position.
			if( ( GetPosition( finger ) - finger.Position ).sqrMagnitude < 1f )
				return FingerPhase.Stationary;
			else
				return FingerPhase.Moved;
		}

		if( Input.GetMouseButtonUp( button ) )
			return FingerPhase.Ended;

		return FingerPhase.None;
	}

	protected
	override Vector2 GetPosition(Finger finger)
	{
		return Input.mousePosition;
	}
}
