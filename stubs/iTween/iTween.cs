// Stand-in for the iTween tweening plug-in: a component that eases position, scale, rotation or a value each frame, plus its path helpers.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One running tween. It lives on the tweened object while it runs (callers test
/// GetComponent&lt;iTween&gt;() != null) and destroys itself when it ends, unless it loops.
/// </summary>
public class iTween : MonoBehaviour
{
    public enum EaseType { linear, easeInOutQuad, easeInBack, easeOutBack, easeInOutBack, bounce }
    public enum LoopType { none, loop, pingPong }

    enum Kind { MoveTo, MoveBy, ScaleTo, ScaleBy, RotateBy, Value, PunchScale }

    Kind kind;
    Hashtable args;
    float duration, delay, elapsed, lastEased;
    EaseType ease;
    LoopType loop;
    bool running, finished, reverse, isLocal, baseTaken;

    // Captured when the tween starts (after its delay). For MoveBy and RotateBy endVec is the amount,
    // added share by share, so several of them on one object add up.
    Vector3 startVec, endVec, lastPos;
    Vector3[] path;
    object fromValue, toValue;

    // ---------- statics called by the game ----------

    public static Hashtable Hash(params object[] args)
    {
        Hashtable table = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2)
            table[args[i]] = args[i + 1];
        return Clean(table);
    }

    public static void MoveTo(GameObject target, Hashtable args) { Launch(target, Kind.MoveTo, args); }
    public static void MoveBy(GameObject target, Hashtable args) { Launch(target, Kind.MoveBy, args); }
    public static void MoveBy(GameObject target, Vector3 amount, float time) { Launch(target, Kind.MoveBy, Hash("amount", amount, "time", time)); }
    public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, Kind.ScaleTo, args); }
    public static void ScaleBy(GameObject target, Hashtable args) { Launch(target, Kind.ScaleBy, args); }
    public static void RotateBy(GameObject target, Hashtable args) { Launch(target, Kind.RotateBy, args); }
    public static void ValueTo(GameObject target, Hashtable args) { Launch(target, Kind.Value, args); }
    public static void PunchScale(GameObject target, Vector3 amount, float time) { Launch(target, Kind.PunchScale, Hash("amount", amount, "time", time)); }

    /// <summary>Removes every tween of the object at once, without callbacks.</summary>
    public static void Stop(GameObject target)
    {
        if (target == null) return;
        foreach (iTween tween in target.GetComponents<iTween>())
        {
            tween.finished = true;
            Destroy(tween);
        }
    }

    /// <summary>The point at percent of the path's length; 2 points: unclamped linear interpolation.</summary>
    public static Vector3 PointOnPath(Vector3[] path, float percent)
    {
        if (path == null || path.Length == 0) return Vector3.zero;
        if (path.Length == 1) return path[0];
        if (path.Length == 2) return Lerp(path[0], path[1], percent);
        // In this stub a path of three or more points is followed along straight segments, and
        // PathLength adds straight distances. iTween instead passes through the points on a
        // Catmull-Rom curve and measures that curve, so with three or more points both the
        // positions and the lengths differ.
        float total = PathLength(path);
        if (total <= 0f) return path[0];
        float distance = percent * total;
        if (distance <= 0f)
            return Lerp(path[0], path[1], distance / (path[1] - path[0]).magnitude);
        for (int i = 0; i < path.Length - 1; i++)
        {
            float segment = (path[i + 1] - path[i]).magnitude;
            bool last = i == path.Length - 2;
            if (distance <= segment || last)
                return segment > 0f ? Lerp(path[i], path[i + 1], distance / segment) : path[i + 1];
            distance -= segment;
        }
        return path[path.Length - 1];
    }

    public static float PathLength(Vector3[] path)
    {
        float length = 0f;
        if (path == null) return length;
        for (int i = 0; i < path.Length - 1; i++)
            length += (path[i + 1] - path[i]).magnitude;
        return length;
    }

    // ---------- setup ----------

    static Hashtable Clean(Hashtable raw)
    {
        Hashtable table = new Hashtable();
        foreach (DictionaryEntry entry in raw)
        {
            string key = entry.Key.ToString().ToLowerInvariant();
            object value = entry.Value;
            if (value is int) value = (float)(int)value;
            else if (value is long) value = (float)(long)value;
            else if (value is double) value = (float)(double)value;
            table[key] = value;
        }
        return table;
    }

    static void Launch(GameObject target, Kind kind, Hashtable args)
    {
        if (target == null) return;
        Hashtable clean = Clean(args ?? new Hashtable());
        iTween tween = target.AddComponent<iTween>();
        tween.kind = kind;
        tween.args = clean;
        tween.duration = GetFloat(clean, "time", 1f);
        tween.delay = GetFloat(clean, "delay", 0f);
        tween.ease = GetEase(clean["easetype"]);
        tween.loop = clean["looptype"] is LoopType ? (LoopType)clean["looptype"] : LoopType.none;
        tween.isLocal = clean["islocal"] is bool && (bool)clean["islocal"];
        // In this stub only punches replace one another, and other tweens of the same kind stack
        // on the object. iTween's own conflict check also stops an older tween of the same kind.
        if (kind == Kind.PunchScale)
        {
            // A new punch takes over the base scale of one still running, so scales never drift.
            foreach (iTween other in target.GetComponents<iTween>())
            {
                if (other == tween || other.kind != Kind.PunchScale || other.finished) continue;
                if (other.running || other.baseTaken) { tween.baseTaken = true; tween.startVec = other.startVec; }
                other.finished = true;
                Destroy(other);
            }
        }
    }

    static float GetFloat(Hashtable args, string key, float fallback)
    {
        object value = args[key];
        return value is float ? (float)value : fallback;
    }

    static EaseType GetEase(object value)
    {
        if (value is EaseType) return (EaseType)value;
        EaseType parsed;
        if (value is string && Enum.TryParse<EaseType>((string)value, true, out parsed)) return parsed;
        // In this stub a missing or unknown ease type gives linear. iTween's own default is
        // easeOutExpo.
        return EaseType.linear;
    }

    // ---------- frame loop ----------

    void Update()
    {
        if (finished || args == null) return;
        elapsed += Time.deltaTime;
        if (elapsed < delay) return;
        if (!running)
        {
            running = true;
            Begin();
            Callback("onstart", args["onstartparams"]);
        }
        float t = duration > 0f ? (elapsed - delay) / duration : 1f;
        if (t < 1f)
        {
            Apply(Ease(reverse ? 1f - t : t));
            SendUpdate(Ease(reverse ? 1f - t : t));
            return;
        }
        if (loop == LoopType.none)
        {
            finished = true;
            Apply(1f);
            SendUpdate(1f);
            Callback("oncomplete", args["oncompleteparams"]);
            Destroy(this);
            return;
        }
        // Looping: start the next cycle, carrying over the extra time.
        float end = reverse ? 0f : 1f;
        Apply(end);
        SendUpdate(end);
        elapsed = delay + (duration > 0f ? (elapsed - delay) % duration : 0f);
        if (loop == LoopType.pingPong) reverse = !reverse;
    }

    void Begin()
    {
        Transform tr = transform;
        switch (kind)
        {
            case Kind.MoveTo:
            {
                startVec = isLocal ? tr.localPosition : tr.position;
                endVec = startVec;
                if (args["position"] is Vector3) endVec = (Vector3)args["position"];
                endVec = WithAxes(endVec, false);
                Vector3[] given = args["path"] as Vector3[];
                if (given != null && given.Length > 0)
                {
                    bool moveToPath = !(args["movetopath"] is bool) || (bool)args["movetopath"];
                    List<Vector3> points = new List<Vector3>();
                    if (moveToPath) points.Add(startVec);
                    points.AddRange(given);
                    if (points.Count == 1) points.Add(points[0]);
                    path = points.ToArray();
                    endVec = path[path.Length - 1];
                }
                break;
            }
            case Kind.MoveBy:
            {
                startVec = isLocal ? tr.localPosition : tr.position;
                lastPos = startVec;
                endVec = WithAxes(args["amount"] is Vector3 ? (Vector3)args["amount"] : Vector3.zero, true);
                if (!isLocal) endVec = tr.rotation * endVec;
                break;
            }
            case Kind.ScaleTo:
            {
                startVec = tr.localScale;
                endVec = args["scale"] is Vector3 ? (Vector3)args["scale"] : startVec;
                endVec = WithAxes(endVec, false);
                break;
            }
            case Kind.ScaleBy:
            {
                startVec = tr.localScale;
                Vector3 factor = args["amount"] is Vector3 ? (Vector3)args["amount"] : Vector3.one;
                factor = new Vector3(GetFloat(args, "x", factor.x), GetFloat(args, "y", factor.y), GetFloat(args, "z", factor.z));
                endVec = new Vector3(startVec.x * factor.x, startVec.y * factor.y, startVec.z * factor.z);
                break;
            }
            case Kind.RotateBy:
            {
                // Amounts are whole turns.
                endVec = WithAxes(args["amount"] is Vector3 ? (Vector3)args["amount"] : Vector3.zero, true) * 360f;
                break;
            }
            case Kind.PunchScale:
            {
                if (!baseTaken) startVec = tr.localScale;
                endVec = startVec;
                break;
            }
            case Kind.Value:
            {
                fromValue = args["from"];
                toValue = args["to"];
                if (fromValue == null) fromValue = toValue;
                if (toValue == null) toValue = fromValue;
                break;
            }
        }
        if (args.Contains("speed"))
        {
            float speed = GetFloat(args, "speed", 0f);
            if (speed > 0f) duration = Distance() / speed;
        }
    }

    /// <summary>Replaces (or, for "By" tweens, adds) the single x/y/z keys given.</summary>
    Vector3 WithAxes(Vector3 v, bool add)
    {
        if (args["x"] is float) v.x = add ? v.x + (float)args["x"] : (float)args["x"];
        if (args["y"] is float) v.y = add ? v.y + (float)args["y"] : (float)args["y"];
        if (args["z"] is float) v.z = add ? v.z + (float)args["z"] : (float)args["z"];
        return v;
    }

    float Distance()
    {
        if (path != null) return PathLength(path);
        if (kind == Kind.Value)
        {
            if (fromValue is float && toValue is float) return Math.Abs((float)toValue - (float)fromValue);
            if (fromValue is Vector3 && toValue is Vector3) return ((Vector3)toValue - (Vector3)fromValue).magnitude;
            if (fromValue is Color && toValue is Color)
            {
                Color a = (Color)fromValue, b = (Color)toValue;
                return (float)Math.Sqrt((b.r - a.r) * (b.r - a.r) + (b.g - a.g) * (b.g - a.g) + (b.b - a.b) * (b.b - a.b) + (b.a - a.a) * (b.a - a.a));
            }
            return 0f;
        }
        if (kind == Kind.MoveBy || kind == Kind.RotateBy) return endVec.magnitude;
        return (endVec - startVec).magnitude;
    }

    void Apply(float e)
    {
        Transform tr = transform;
        switch (kind)
        {
            case Kind.MoveBy:
            {
                // Exact from the start while alone; rebased on the current place when something
                // else (another MoveBy) moved the object since the last frame.
                Vector3 current = isLocal ? tr.localPosition : tr.position;
                if (current.x != lastPos.x || current.y != lastPos.y || current.z != lastPos.z)
                    startVec = current - endVec * lastEased;
                Vector3 p = startVec + endVec * e;
                if (isLocal) tr.localPosition = p; else tr.position = p;
                lastPos = isLocal ? tr.localPosition : tr.position;
                break;
            }
            case Kind.MoveTo:
            {
                Vector3 p = path != null ? PointOnPath(path, e) : Lerp(startVec, endVec, e);
                if (isLocal) tr.localPosition = p; else tr.position = p;
                if (path != null && args["orienttopath"] is bool && (bool)args["orienttopath"])
                {
                    Vector3 ahead = PointOnPath(path, Math.Min(1f, e + 0.05f)) - p;
                    if (ahead.magnitude > 0.0001f) tr.rotation = Quaternion.LookRotation(ahead);
                }
                break;
            }
            case Kind.ScaleTo:
            case Kind.ScaleBy:
                tr.localScale = Lerp(startVec, endVec, e);
                break;
            case Kind.RotateBy:
                tr.rotation = tr.rotation * Quaternion.Euler(endVec * (e - lastEased));
                break;
            case Kind.PunchScale:
            {
                Vector3 amount = args["amount"] is Vector3 ? (Vector3)args["amount"] : Vector3.zero;
                tr.localScale = startVec + amount * Punch(e);
                break;
            }
        }
        lastEased = e;
    }

    void SendUpdate(float e)
    {
        if (!args.Contains("onupdate")) return;
        object value = args["onupdateparams"];
        if (kind == Kind.Value) value = CurrentValue(e);
        Callback("onupdate", value);
    }

    object CurrentValue(float e)
    {
        if (fromValue is float && toValue is float)
            return (float)fromValue + ((float)toValue - (float)fromValue) * e;
        if (fromValue is Vector3 && toValue is Vector3)
            return Lerp((Vector3)fromValue, (Vector3)toValue, e);
        if (fromValue is Vector2 && toValue is Vector2)
        {
            Vector2 a = (Vector2)fromValue, b = (Vector2)toValue;
            return new Vector2(a.x + (b.x - a.x) * e, a.y + (b.y - a.y) * e);
        }
        if (fromValue is Color && toValue is Color)
        {
            Color a = (Color)fromValue, b = (Color)toValue;
            return new Color(a.r + (b.r - a.r) * e, a.g + (b.g - a.g) * e, a.b + (b.b - a.b) * e, a.a + (b.a - a.a) * e);
        }
        // Types that iTween also interpolates, such as Rect, are not blended here. They report the
        // start value until the tween ends and the end value from then on.
        return e >= 1f ? toValue : fromValue;
    }

    /// <summary>Sends the named callback (e.g. "oncomplete") to its target, by default this object.</summary>
    void Callback(string key, object value)
    {
        // This stub sends only a method name. A delegate given as the callback, which iTween also
        // accepts, reads as null here and nothing is called.
        string method = args[key] as string;
        if (string.IsNullOrEmpty(method)) return;
        // A target given but destroyed since gets nothing; no target means the tweened object.
        GameObject target = args.Contains(key + "target") ? args[key + "target"] as GameObject : gameObject;
        if (target == null) return;
        target.SendMessage(method, value, SendMessageOptions.DontRequireReceiver);
    }

    // ---------- curves ----------

    static Vector3 Lerp(Vector3 a, Vector3 b, float t)
    {
        return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
    }

    float Ease(float t)
    {
        const float s = 1.70158f;
        switch (ease)
        {
            case EaseType.easeInOutQuad:
                return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
            case EaseType.easeInBack:
                return t * t * ((s + 1f) * t - s);
            case EaseType.easeOutBack:
            {
                float u = t - 1f;
                return u * u * ((s + 1f) * u + s) + 1f;
            }
            case EaseType.easeInOutBack:
            {
                float s2 = s * 1.525f;
                float u = t * 2f;
                if (u < 1f) return 0.5f * (u * u * ((s2 + 1f) * u - s2));
                u -= 2f;
                return 0.5f * (u * u * ((s2 + 1f) * u + s2) + 2f);
            }
            case EaseType.bounce:
                if (t < 1f / 2.75f) return 7.5625f * t * t;
                if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
                if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
                t -= 2.625f / 2.75f;
                return 7.5625f * t * t + 0.984375f;
            default:
                return t;
        }
    }

    /// <summary>A decaying shake: 0 at both ends.</summary>
    static float Punch(float t)
    {
        if (t <= 0f || t >= 1f) return 0f;
        return (float)(Math.Pow(2, -10 * t) * Math.Sin(t * 2 * Math.PI / 0.3));
    }
}
