/*
 * Base for finger-gesture components: while enabled, each FingerGestures.OnFingersUpdated event
 * passes FingerGestures.Touches to the subclass's OnUpdate.
 */
using UnityEngine;

public abstract class FGComponent : MonoBehaviour
{
	public delegate void EventDelegate<T>( T source ) where T : FGComponent;

	virtual protected void Awake()
	{
	}

	virtual protected void Start()
	{
	}

	/// <summary>
	/// Subclasses that override OnEnable or OnDisable must call the base method, or the
	/// subscription is never added or never removed.
	/// </summary>
	virtual protected void OnEnable()
	{
		FingerGestures.OnFingersUpdated += FingerGestures_OnFingersUpdated;
	}

	virtual protected void OnDisable()
	{
		FingerGestures.OnFingersUpdated -= FingerGestures_OnFingersUpdated;
	}

	void FingerGestures_OnFingersUpdated()
	{
		OnUpdate( FingerGestures.Touches );
	}

	abstract protected void OnUpdate( FingerGestures.IFingerList touches );
}
