/// <summary>
/// cityGeneratedBuilding is 0, which is the value any unassigned field of this type holds.
/// </summary>
public enum BuildingTypes
{
    //市街地生成の建物
    cityGeneratedBuilding,

    //売り出される駅の敷地
    station,

    //売り出される未加工生産資源の建物
    raw,

    //売り出される加工後生産資源の建物
    processed,

    //道路
    road
,}
