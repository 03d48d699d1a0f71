using UnityEngine;

/// <summary>
/// A spline of cubic bezier segments. Segment i runs from waypoint i through its RightPoint and
/// the next waypoint's LeftPoint to the next waypoint; with loop the last segment returns to the
/// first waypoint. Time 0..1 covers the whole spline, each segment an equal share. An arc-length
/// table, built by SetUpDistanceLists, turns distances along the curve into times.
/// </summary>
public class MyBezier
{
	// Samples a segment; the table's error on a rail curve is well under a hundredth of a unit.
	private const int SamplesPerSegment = 100;

	private IBezierWaypoint[] _waypoints;
	private float[] _times;
	private float[] _distances;
	private float _maxDistance;

	public MyBezier(IBezierWaypoint[] waypoints)
	{
		_waypoints = waypoints;
	}

	/// <summary>
	/// Length of the whole curve, from the last SetUpDistanceLists.
	/// </summary>
	public float MaxDistance
	{
		get { return _maxDistance; }
	}

	private int SegmentCount(bool loop)
	{
		return loop ? _waypoints.Length : _waypoints.Length - 1;
	}

	public void SetUpDistanceLists(bool loop)
	{
		int samples = Mathf.Max(SegmentCount(loop), 1) * SamplesPerSegment;
		_times = new float[samples + 1];
		_distances = new float[samples + 1];

		Vector3 last = GetPointAtTime(0, loop);
		for (int i = 1; i <= samples; i++)
		{
			float t = (float)i / samples;
			Vector3 p = GetPointAtTime(t, loop);
			_times[i] = t;
			_distances[i] = _distances[i - 1] + Vector3.Distance(last, p);
			last = p;
		}
		_maxDistance = _distances[samples];
	}

	/// <summary>
	/// Time outside 0..1 is clamped to the ends.
	/// </summary>
	public Vector3 GetPointAtTime(float t, bool loop)
	{
		int segments = SegmentCount(loop);
		if (segments < 1)
		{
			return _waypoints[0].CurrentPosition;
		}

		float scaled = Mathf.Clamp01(t) * segments;
		int i = Mathf.Min((int)scaled, segments - 1);
		float u = scaled - i;

		IBezierWaypoint from = _waypoints[i];
		IBezierWaypoint to = _waypoints[(i + 1) % _waypoints.Length];
		Vector3 p0 = from.CurrentPosition;
		Vector3 p1 = from.RightPoint.CurrentPosition;
		Vector3 p2 = to.LeftPoint.CurrentPosition;
		Vector3 p3 = to.CurrentPosition;

		float v = 1 - u;
		return v * v * v * p0 + 3 * v * v * u * p1 + 3 * v * u * u * p2 + u * u * u * p3;
	}

	/// <summary>
	/// The time at which the curve has run the given distance from its start, read from the table
	/// and interpolated between samples; clamped to 0..1.
	/// </summary>
	public float FindTimePointAlongSplineAtDistance(float distance)
	{
		if (distance <= 0)
		{
			return 0;
		}
		if (distance >= _maxDistance)
		{
			return 1;
		}

		// The first sample at or beyond the distance.
		int low = 0;
		int high = _distances.Length - 1;
		while (low < high)
		{
			int mid = (low + high) / 2;
			if (_distances[mid] < distance)
			{
				low = mid + 1;
			}
			else
			{
				high = mid;
			}
		}

		float before = _distances[low - 1];
		float span = _distances[low] - before;
		float f = span > 0 ? (distance - before) / span : 0;
		return Mathf.Lerp(_times[low - 1], _times[low], f);
	}
}
