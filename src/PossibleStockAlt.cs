/// <summary>
/// Stock items kept in one list: regular, express, rapid and resource trains, building types, and
/// ground and raised station platform layouts.
/// </summary>
public enum PossibleStockAlt
{
    Nothing,
    RegularTrainA,
    RegularTrainB,
    RegularTrainC,
    ExpressTrainA,
    ExpressTrainB,
    ExpressTrainC,
    RapidTrainA,
    RapidTrainB,
    ResourceTrainA,
    ResourceTrainB,
    Apartment,
    Supermarket,
    Office,
    Factory,
    Mansion,
    BigOffice,
    EfficientFactory,
    StationBasic,
    StationDoublePlatformOutside,
    StationDoublePlatformInside,
    RaisedDoublePlatformInside,
    RaisedDoublePlatformOutside
}
