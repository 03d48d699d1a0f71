/*
 * Shows the quest-cleared popup. SetClearText fills in the message, plays the clear sound and
 * starts the "ClearedMessage" animation, and SetReward sets the reward icon and amount. While the
 * popup is up, camera input is blocked and ordinary sound effects are switched off. The first
 * button press after the animation ends undoes both and hides the panel; if the current quest is
 * achieved, it also pays that quest's reward and moves on to the next quest.
 */
using UnityEngine;

public class GUIClearedMessage : GUIPanel {
	public exSpriteFont TextMessage = null;
	public exSprite MessageUp = null;
	public exSprite MessageBottom = null;
	
	public exSpriteAnimClip MessageUpAnimClip = null;
	public exSpriteAnimClip MessageBottomAnimClip = null;
	
	public GameObject RewardGroup = null;
	public exSpriteAnimClip RewardIconTypes = null;
	public exSprite RewardIcon = null;
	public exSpriteFont RewardText = null;
	public exSpriteFont RewardCaption = null;
	
	public GameObject Blight = null;
	
	public override void Start() {
		base.Start();
		GlobalObjects.CameraInputPrevent();
		
		// set text to reward info text
		RewardCaption.text = GameString.GetString("QUEST_REWARD_LABEL");
	}
	
	public override void OnPreShow () {
		SoundController.sIsSEClipEnabled = false;
		// iTween's RotateBy counts in full turns, so Blight spins once around z every 10 seconds
		// and loops until OnButtonPressed stops it.
		iTween.RotateBy(Blight, iTween.Hash("z", 1f, "looptype", iTween.LoopType.loop, "easetype", iTween.EaseType.linear, "time", 10f));
	}

	public void SetReward(RewardTypes aRewardType, int aAmount)
	{
		// Money uses frame 0 of RewardIconTypes, and every other reward type uses frame 1.
		if( aRewardType == RewardTypes.Money ) {
			RewardIcon.SetSprite( RewardIconTypes.frameInfos[0].atlas, RewardIconTypes.frameInfos[0].index );
		} else {
			RewardIcon.SetSprite( RewardIconTypes.frameInfos[1].atlas, RewardIconTypes.frameInfos[1].index );
		}
		RewardText.text = "x" + Utils.MoneyFormat(aAmount);
	}
	
	public void SetClearText(string Message)
	{
		GlobalObjects.CameraInputPrevent();
		SoundController.PlaySEForce(SEClips.QUEST_CLEAR);
		TextMessage.text = Message;
		
		MessageUp.SetSprite( MessageUpAnimClip.frameInfos[0].atlas, MessageUpAnimClip.frameInfos[0].index );
		MessageBottom.SetSprite( MessageBottomAnimClip.frameInfos[0].atlas, MessageBottomAnimClip.frameInfos[0].index );

		RewardGroup.SetActiveRecursively(true);
		
		animation.Play("ClearedMessage");
	}
	
	public override void OnButtonPressed(Transform iTransform) {
		base.OnButtonPressed(iTransform);
		// While the animation plays, a press gets only the base handling, so the panel cannot be
		// closed before the message has played.
		if( !animation.isPlaying ) {
			GlobalObjects.CameraInputSetDefault();
			SoundController.sIsSEClipEnabled=true;
			Hide();
			bool achieved = EL_Singleton<QuestManager>.GetInstance().IsAchieved;
			if( achieved ) {
				iTween.Stop(Blight);
				// The reward is read from the quest at CurrentQuestID before NextQuest moves on.
				// Money goes to PlayerFinances, and any other type becomes GoldTicket items.
				QuestInfo currentQuest = EL_Singleton<QuestManager>.GetInstance().QuestInfos[EL_Singleton<QuestManager>.GetInstance().CurrentQuestID];
				if( currentQuest.RewardType == RewardTypes.Money ) {
					PlayerFinances.sInstance.AddFunds(currentQuest.RewardValue);
				} else {
					EL_Singleton<ItemController>.GetInstance().AddItem("GoldTicket", currentQuest.RewardValue);
				}
				SoundController.PlaySE(SEClips.MONEY_GET);
				EL_Singleton<QuestManager>.GetInstance().NextQuest();
			}
		}
	}
}
