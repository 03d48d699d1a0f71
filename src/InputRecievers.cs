/// <summary>
/// defaultState is 0 and nothing is 1, so zero means defaultState, not nothing.
/// </summary>
public enum InputRecievers
{

    //デフォルト

    defaultState,

    //何もない除外時

    nothing,

    //カメラが回る

    camera,

    //路線管理系

    routeManager,

    //ルール監視対象時

    rulesTarget,

    //削除対応物

    deleteHandler,

    //ミニマップ内

    miniMap

,}
