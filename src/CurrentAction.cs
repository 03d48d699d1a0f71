/// <summary>
/// nothing is last (value 4), so a default field reads as creatingTrack (0).
/// </summary>
public enum CurrentAction
{

    //トラックを作っている状態

    creatingTrack,

    //駅を作っている状態

    creatingStation,

    //建物を作っている状態

    creatingPlayerBuilding,

    //列車を設置している状態

    creatingTrains,

    //未定義、その他

    nothing

,}
