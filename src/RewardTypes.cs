//報酬の種類
public enum RewardTypes {
    /// <summary>
    /// None is zero, so an unset RewardTypes value reads as None.
    /// </summary>
    None,
    Money,
    Ticket,
}
