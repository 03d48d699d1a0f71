/*
 * Holds one start position and one current position for a gesture, plus a public finger count that
 * GetRequiredFingerCount returns; only subclasses can set the positions.
 */
using UnityEngine;

public abstract class AveragedGestureRecognizer : GestureRecognizer
{
	public int RequiredFingerCount = 1;

	protected override int GetRequiredFingerCount()
	{
		return RequiredFingerCount;
	}

	public Vector2 StartPosition
	{
		get { return startPos; }
		protected set { startPos = value; }
	}

	public Vector2 Position
	{
		get { return pos; }
		protected set { pos = value; }
	}

	Vector2 startPos = Vector2.zero;
	Vector2 pos = Vector2.zero;
}
