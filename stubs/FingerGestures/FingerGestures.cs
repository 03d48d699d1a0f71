// Stand-in for the FingerGestures plug-in: the finger tracker (FingerGestures, Finger, IFingerList, FingerPhase) and its events.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public enum FingerPhase { None, Began, Moved, Stationary, Ended }

/// <summary>
/// Each frame reads every finger (0..MaxFingers-1) from GetPhase/GetPosition, keeps Touches (the
/// fingers that are down), raises OnFingersUpdated, and raises OnPinchMove while two fingers are
/// down and their distance changes. The base reads UnityEngine.Input touches by fingerId;
/// MouseGestures (src) reads the mouse buttons instead.
/// </summary>
public class FingerGestures : MonoBehaviour
{
    public class Finger
    {
        readonly int index;
        public Finger(int index) { this.index = index; }
        public int Index { get { return index; } }
        public FingerPhase Phase { get; internal set; }
        public Vector2 Position { get; internal set; }
        public Vector2 PreviousPosition { get; internal set; }
        public Vector2 StartPosition { get; internal set; }
        public bool IsDown { get { return Phase == FingerPhase.Began || Phase == FingerPhase.Moved || Phase == FingerPhase.Stationary; } }
    }

    public interface IFingerList : IEnumerable<Finger>
    {
        int Count { get; }
        Finger this[int index] { get; }
    }

    class FingerList : IFingerList
    {
        readonly List<Finger> list = new List<Finger>();
        public int Count { get { return list.Count; } }
        public Finger this[int index] { get { return list[index]; } }
        public void Clear() { list.Clear(); }
        public void Add(Finger f) { list.Add(f); }
        public IEnumerator<Finger> GetEnumerator() { return list.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return list.GetEnumerator(); }
    }

    public static event Action OnFingersUpdated;
    /// <summary>Two fingers' positions and the change of their distance in pixels (&gt; 0 when they move apart).</summary>
    public static event Action<Vector2, Vector2, float> OnPinchMove;

    static readonly FingerList touches = new FingerList();
    /// <summary>The fingers that are down this frame.</summary>
    public static IFingerList Touches { get { return touches; } }

    Finger[] fingers = new Finger[0];
    float pinchDistance = -1f;

    public virtual int MaxFingers { get { return 5; } }

    public Finger GetFinger(int index) { return fingers[index]; }

    protected virtual void Start()
    {
        MakeFingers();
    }

    void MakeFingers()
    {
        if (fingers.Length == MaxFingers) return;
        fingers = new Finger[MaxFingers];
        for (int i = 0; i < fingers.Length; i++) fingers[i] = new Finger(i);
    }

    protected virtual void Update()
    {
        MakeFingers();
        touches.Clear();
        foreach (Finger f in fingers)
        {
            // The phase is read first: MouseGestures compares the new position with the stored one.
            FingerPhase phase = GetPhase(f);
            Vector2 pos = GetPosition(f);
            f.PreviousPosition = f.Position;
            if (phase == FingerPhase.Began) { f.StartPosition = pos; f.PreviousPosition = pos; }
            f.Phase = phase;
            if (phase != FingerPhase.None) f.Position = pos;
            if (f.IsDown) touches.Add(f);
        }

        if (OnFingersUpdated != null) OnFingersUpdated();

        if (touches.Count == 2)
        {
            Vector2 p1 = touches[0].Position, p2 = touches[1].Position;
            float distance = Vector2.Distance(p1, p2);
            bool fresh = touches[0].Phase == FingerPhase.Began || touches[1].Phase == FingerPhase.Began;
            if (!fresh && pinchDistance >= 0f && distance != pinchDistance && OnPinchMove != null)
                OnPinchMove(p1, p2, distance - pinchDistance);
            pinchDistance = distance;
        }
        else pinchDistance = -1f;
    }

    protected virtual FingerPhase GetPhase(Finger finger)
    {
        for (int i = 0; i < Input.touchCount; i++)
        {
            Touch t = Input.GetTouch(i);
            if (t.fingerId != finger.Index) continue;
            switch (t.phase)
            {
                case TouchPhase.Began: return FingerPhase.Began;
                case TouchPhase.Moved: return FingerPhase.Moved;
                case TouchPhase.Stationary: return FingerPhase.Stationary;
                default: return FingerPhase.Ended;
            }
        }
        return FingerPhase.None;
    }

    protected virtual Vector2 GetPosition(Finger finger)
    {
        for (int i = 0; i < Input.touchCount; i++)
        {
            Touch t = Input.GetTouch(i);
            if (t.fingerId == finger.Index) return t.position;
        }
        return finger.Position;
    }
}
