/// <summary>
/// Actions that player input can trigger: placement modes, building and station confirmation or
/// cancellation, camera dragging, rotation and tutorial mode.
/// </summary>
public enum PossibleActions
{
    placeCity,
    placeTestBlock,
    makeImpassable,
    placeRaw,
    placeTrainStation,
    clickTest,
    buySquare,
    doNothing,
    dragCamera,
    placePlayerBuilding,
    placePlayerBuildingMode,
    placeStationMode,
    placeFactoryMode,
    tutorialMode,
    rotateBuilding,
    confirmStation,
    confirmBuilding,
    cancelBuilding,
    confirmBuildingPurchase,
    cancelBuildingPurchase,
    loadFactoryStationMode

,}
