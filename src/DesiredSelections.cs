/// <summary>
/// Selection kinds a grid lookup can prefer, including raised or ground track.
/// </summary>
public enum DesiredSelections
{
    track,
    trackRaised,
    trackGround,
    station,
    playerBuilding,
    nothing,
    train

,}
