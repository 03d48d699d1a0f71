/// <summary>
/// Values are implicit from zero, so inserting a member shifts the value of every later one.
/// </summary>
public enum AchieveConditions
{
    // 無条件(特定条件達成で更新する場合に使用)
    Special,

    // 住民
    Population,

    // 所持金
    Money,

    // 建物総数
    Buildings,

    // 総路線長
    Line,

    // 在線列車数
    Train,

    // ストリート数
    Street,

    // 研究開発(エフェクト機能)
    Research,

    // 事業(経済システム)
    Business,

    // 生産(経済システム)
    Production,
};
