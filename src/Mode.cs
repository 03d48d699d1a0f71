/// <summary>
/// Buying or selling track or trains, stored with an int underlying type.
/// </summary>
internal enum Mode : int
{
    Nothing,
    PurchasingTrack,
    SellingTrack,
    PurchasingTrain,
    SellingTrain
}
