/// <summary>
/// PlayerRank is 0, so an unset condition reads as PlayerRank, not Special.
/// </summary>
public enum OccurrenceConditions
{
    // プレイヤーランク別
    PlayerRank,

    // 総合設定
    Special,
}
