/*
 * Keeps one start position and one current position per required finger, in arrays sized at Start
 * by calling OnFingerCountChanged with GetRequiredFingerCount.
 */
using UnityEngine;

public abstract class MultiFingerGestureRecognizer : GestureRecognizer
{
	Vector2[] pos;
	Vector2[] startPos;

	protected Vector2[] StartPosition
	{
		get { return startPos; }
		set { startPos = value; }
	}

	protected Vector2[] Position
	{
		get { return pos; }
		set { pos = value; }
	}

	protected override void Start()
	{
		base.Start();

		OnFingerCountChanged( GetRequiredFingerCount() );
	}

	/// <summary>
	/// Replaces both arrays with new zeroed ones, so any earlier positions are discarded.
	/// </summary>
	protected void OnFingerCountChanged( int fingerCount )
	{
		StartPosition = new Vector2[fingerCount];
		Position = new Vector2[fingerCount];
	}

	public int RequiredFingerCount
	{
		get { return GetRequiredFingerCount(); }
	}

	/// <summary>
	/// Index must be below the finger count the arrays were sized for; before Start the arrays are
	/// null.
	/// </summary>
	public Vector2 GetPosition( int index )
	{
		return pos[index];
	}

	public Vector2 GetStartPosition( int index )
	{
		return startPos[index];
	}
}
