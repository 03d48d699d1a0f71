using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Keeps the current quest and checks it every frame. When it is met the cleared popup
/// ("ClearedMessage") is shown; pressing it pays the reward and calls NextQuest. Panels that
/// must not be interrupted (rank-up, quest tutorials) switch this component off while they are up.
/// </summary>
public class QuestManager : EL_Singleton<QuestManager>
{
	public List<QuestInfo> QuestInfos = new List<QuestInfo>();
	// The quest tutorial (GUIQuestTutorialStepN prefab) of each quest, by quest ID; empty where none.
	public GameObject[] QuestTutorials;
	
	// -1 while the opening tutorial runs; its end (NextQuest) or the load makes it 0.
	private int mCurrentQuestID = -1;
	private bool mSpecialQuestAchieved = false;
	
	protected override void Initialize()
	{
	}
	
	public int CurrentQuestID
	{
		get { return mCurrentQuestID; }
		set { mCurrentQuestID = value; }
	}
	
	/// <summary>
	/// Set by the game when an AchieveConditions.Special quest is done (the train upgrade of
	/// quest 5); cleared when the next quest starts.
	/// </summary>
	public bool SpecialQuestAchieved
	{
		get { return mSpecialQuestAchieved; }
		set { mSpecialQuestAchieved = value; }
	}
	
	/// <summary>
	/// True when there is a current quest and its condition is met.
	/// </summary>
	public bool IsAchieved
	{
		get
		{
			QuestInfo info = GetCurrentQuest();
			if (info == null)
				return false;
			
			if (info.Condition == AchieveConditions.Special)
				return mSpecialQuestAchieved;
			
			return GetConditionValue(info.Condition) >= info.TargetValue;
		}
	}
	
	void Start()
	{
		ShowNextQuestMessage();
	}
	
	void Update()
	{
		if (!IsAchieved)
			return;
		if (GUIPanelManager.sInstance == null)
			return;
		
		GUIClearedMessage cleared = GUIPanelManager.GetPanel("ClearedMessage") as GUIClearedMessage;
		// Already up: the press on it pays and moves on.
		if (cleared == null || cleared.gameObject.active)
			return;
		
		QuestInfo info = GetCurrentQuest();
		cleared.Show();
		cleared.SetClearText(GameString.GetString(info.MessageID));
		cleared.SetReward(info.RewardType, info.RewardValue);
	}
	
	/// <summary>
	/// The current quest, or null before the first quest and after the last one.
	/// </summary>
	private QuestInfo GetCurrentQuest()
	{
		if (mCurrentQuestID < 0 || mCurrentQuestID >= QuestInfos.Count)
			return null;
		return QuestInfos[mCurrentQuestID];
	}
	
	/// <summary>
	/// The figure the condition is measured by. Money counts all money gained (PlayerFinances keeps
	/// it: the tutorial's SetFunds starts it, AddFunds adds to it, spending leaves it).
	/// </summary>
	private int GetConditionValue(AchieveConditions condition)
	{
		switch (condition)
		{
		case AchieveConditions.Population:
			return EL_Singleton<GlobalObjects>.GetInstance().TotalPopulationCount;
		case AchieveConditions.Money:
			return PlayerFinances.sInstance.QuestStoredMoney;
		case AchieveConditions.Buildings:
			return BuildingsManager.sInstance.GetEstablishedCount();
		case AchieveConditions.Line:
			return CityGrid.GetInstance().CalculateRouteNodeDistance();
		case AchieveConditions.Train:
			return RouteManager.sInstance.Trains.Count;
		case AchieveConditions.Street:
			return EL_Singleton<GlobalObjects>.GetInstance().TotalCityCount;
		case AchieveConditions.Research:
			UnlockManager unlockManager = EL_Singleton<UnlockManager>.GetInstance();
			return unlockManager.GetUnlockCount() - unlockManager.DefaultUnlockedCount;
		case AchieveConditions.Business:
			return EL_Singleton<GlobalObjects>.GetInstance().TotalBusiness;
		case AchieveConditions.Production:
			return EL_Singleton<GlobalObjects>.GetInstance().TotalProduction;
		}
		return 0;
	}
	
	/// <summary>
	/// Moves to the next quest and starts its tutorials. A higher player level shows the rank-up
	/// popup, which puts the new quest's text in the ticker when it closes; after the last quest
	/// the ending starts.
	/// </summary>
	public void NextQuest()
	{
		int prevLevel = GetCurrentPlayerLevel();
		
		mCurrentQuestID++;
		mSpecialQuestAchieved = false;
		
		if (GUIGameFace.sInstance != null)
			GUIGameFace.sInstance.RefreshHonor();
		
		if (mCurrentQuestID >= QuestInfos.Count)
		{
			ShowNextQuestMessage();
			StartEnding();
			return;
		}
		
		StartTutorials(QuestInfos[mCurrentQuestID]);
		
		if (GetCurrentPlayerLevel() > prevLevel && GUIPanelManager.sInstance != null)
		{
			GUIPanel rankup = GUIPanelManager.GetPanel("RankupMessage");
			if (rankup != null)
			{
				rankup.Show();
				return;
			}
		}
		ShowNextQuestMessage();
	}
	
	/// <summary>
	/// Puts the current quest's text (or the all-complete text) in the ticker's fixed slot.
	/// </summary>
	public void ShowNextQuestMessage()
	{
		if (MessageArea.sInstance == null)
			return;
		
		QuestInfo info = GetCurrentQuest();
		if (info != null)
		{
			MessageArea.AddAlwaysMessage(GameString.GetString(info.MessageID));
		}
		else if (mCurrentQuestID >= QuestInfos.Count)
		{
			MessageArea.AddAlwaysMessage(GameString.GetString("MSG_ALL_COMPLETE"));
		}
	}
	
	/// <summary>
	/// As a quest begins: its quest tutorial, and on the first quest of a player level that
	/// level's tutorial dialog.
	/// </summary>
	private void StartTutorials(QuestInfo info)
	{
		if (mCurrentQuestID < QuestTutorials.Length && QuestTutorials[mCurrentQuestID] != null)
			Instantiate(QuestTutorials[mCurrentQuestID]);
		if (GUITutorialDialogPanel.sInstance != null && (mCurrentQuestID == 0 || QuestInfos[mCurrentQuestID - 1].QuestLevel != info.QuestLevel))
			GUITutorialDialogPanel.sInstance.StartTutorial(info);
	}
	
	public void StartEnding()
	{
		Instantiate(Resources.Load("Ending"));
	}
	
	/// <summary>
	/// The current quest's level. Before the first quest it is the first quest's, after the last
	/// one the last quest's.
	/// </summary>
	public int GetCurrentPlayerLevel()
	{
		if (QuestInfos.Count == 0)
			return 0;
		return QuestInfos[Mathf.Clamp(mCurrentQuestID, 0, QuestInfos.Count - 1)].QuestLevel;
	}
	
	/// <summary>
	/// The player level as a part of the top level, 0 to 1.
	/// </summary>
	public float GetCurrentPlayerLevelRate()
	{
		int levelMax = PlayerLevels.sInstance.PlayerLevelMax;
		if (levelMax <= 0)
			return 0;
		return Mathf.Clamp01((float)GetCurrentPlayerLevel() / (float)levelMax);
	}
	
	public Hashtable Serialize()
	{
		Hashtable data = new Hashtable();
		data["CurrentQuestID"] = mCurrentQuestID;
		data["SpecialQuestAchieved"] = mSpecialQuestAchieved;
		if (PlayerFinances.sInstance != null)
			data["QuestStoredMoney"] = PlayerFinances.sInstance.QuestStoredMoney;
		return data;
	}
	
	public void Deserialize(Hashtable data)
	{
		mCurrentQuestID = System.Convert.ToInt32(data["CurrentQuestID"]);
		if (data.ContainsKey("SpecialQuestAchieved"))
			mSpecialQuestAchieved = System.Convert.ToBoolean(data["SpecialQuestAchieved"]);
		if (data.ContainsKey("QuestStoredMoney") && PlayerFinances.sInstance != null)
			PlayerFinances.sInstance.QuestStoredMoney = System.Convert.ToInt32(data["QuestStoredMoney"]);
	}
	
	/// <summary>
	/// Debug: the current quest's text, shown at once.
	/// </summary>
	public void SetQuestMsgDebug()
	{
		MessageArea.sInstance.ConsumeMessageList.Clear();
		ShowNextQuestMessage();
		MessageArea.sInstance.AlwaysMessageIndex = 0;
		MessageArea.sInstance.ShowMessageText();
	}
	
	/// <summary>
	/// Debug: the text of the quest the tutorial leads into (the first quest), shown at once.
	/// </summary>
	public void SetTutQuestMsgDebug()
	{
		MessageArea.sInstance.ConsumeMessageList.Clear();
		if (QuestInfos.Count > 0)
			MessageArea.AddAlwaysMessage(GameString.GetString(QuestInfos[0].MessageID));
		MessageArea.sInstance.AlwaysMessageIndex = 0;
		MessageArea.sInstance.ShowMessageText();
	}
}
