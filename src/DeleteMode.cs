/// <summary>
/// Nothing is 0, so a fresh field starts outside delete mode.
/// </summary>
public enum DeleteMode
{

    //削除モードにない
    Nothing,

    //建物を削除

    Buildings,

    //駅を削除

    Stations,

    //列車を削除

    Trains,

    //線路を削除

    Track,

    //そこにある物を削除

    Everything

,}
