using System;

/// <summary>
/// One quest of QuestManager.QuestInfos (inspector data). The quest is met when the value that
/// Condition names reaches TargetValue; AchieveConditions.Special is met when
/// QuestManager.SpecialQuestAchieved is set instead.
/// </summary>
[Serializable]
public class QuestInfo
{
	// The player level while this quest is the current one (PlayerLevels.Levels index, "HONOR_"+n).
	public int QuestLevel;
	
	public AchieveConditions Condition;
	public int TargetValue;
	
	// GameString id of the quest text, shown in the ticker and on the cleared popup.
	public string MessageID;
	
	public RewardTypes RewardType;
	public int RewardValue;
}
