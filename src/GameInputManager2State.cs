/// <summary>
/// Input manager modes for building, track, trains, routes and deletion, or nothing.
/// </summary>
public enum GameInputManager2State
{
    nothing,

    creatingBuilding,
    creatingTrack,
    creatingTrains,
    deletingTrack,
    deletingTrains,
    changingRoutes,
    deletingStations

,}
