/// <summary>
/// Single or double track, each either on the ground or raised.
/// </summary>
public enum TrackType
{
	singleTrack,
	doubleTrack,
	singleRaisedTrack,
	doubleRaisedTrack
,}
