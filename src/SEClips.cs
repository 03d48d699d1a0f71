/// <summary>
/// Values run from 0 (BUTTON_CLICK) to 13 (UNLOCK_INTRO). A table indexed by them needs fourteen
/// entries.
/// </summary>
public enum SEClips
{

    //入力1(メッシュオン・メニューボタン)

    BUTTON_CLICK,

    //お金が手に入った時

    MONEY_GET,

    //お金を使った時

    MONEY_USE,

    //結成達成確定

    QUEST_CLEAR,

    //建物建設開始

    BUILD_START,

    //建物建設破棄

    BUILD_DESTROY,

    //家建設

    BUILD_HOUSE,

    //農家建設

    BUILD_AGRI,

    //オフィス建設

    BUILD_OFFICE,

    //駅建設

    BUILD_TRAIN,

    //お店建設

    BUILD_SHOP,

    //工場建設

    BUILD_FACTORY,

    //特別建設

    BUILD_SPECIAL,

    //解禁お知らせ

    UNLOCK_INTRO

,}
