/*
 * Collects exception messages from Unity's log callback and draws them in an immediate-mode
 * overlay with a Clear button, and runs debug actions picked by the name of the pressed button.
 * Awake registers RegisterLogCallback, which appends to Errors; OnGUI reads that list on every GUI
 * pass and empties it when Clear is pressed. OnButtonPressed runs the base handler first and then
 * tests the name against a series of distinct literals, so at most one branch acts per press. The
 * actions reach game state through singletons for unlocks, funds, items, quests, time scale and
 * messages.
 */
using UnityEngine;
using System.Collections.Generic;

public class GUIDebug : GUIPanel {
    public List<string> Errors;
    public exSpriteFont DebugLabel;

    private void Awake() {
        // The legacy RegisterLogCallback API holds a single handler, so this call replaces any
        // handler registered earlier.
        Application.RegisterLogCallback(new Application.LogCallback(RegisterLogCallback));
    }

    /// <summary>
    /// Only LogType.Exception entries are stored; errors, warnings and plain logs are ignored. The
    /// message and stack trace are joined with no separator. Add is called with no null check on
    /// Errors.
    /// </summary>
    public void RegisterLogCallback(string condition, string stackTrace, LogType type) {
        if (type == LogType.Exception)
        {
            Errors.Add(condition + stackTrace);
        }
    }

    public void OnGUI() {
        // The overlay appears as soon as one exception is stored.
        if (Errors.Count > 0) {
            // The text is rebuilt from the whole list on every OnGUI call, and each append creates
            // a new string.
            string buffer = string.Empty;
            foreach (string line in Errors) {
                buffer += line;
            }

            // The text area covers 450 by 450 pixels at the top-left, and the Clear button sits 30
            // pixels below it.
            GUI.TextArea(new Rect(0, 0, 450, 450), buffer);
            // GUI.Button returns true in the pass where the click completes. Clearing the list
            // then hides the overlay from the next pass on.
            if (GUI.Button(new Rect(0, 480, 80, 30), "Clear")) {
                Errors.Clear();
            }
        }
    }

    public override void OnButtonPressed(Transform iTransform) {
        base.OnButtonPressed(iTransform);

        // The names compared below are all different, so these separate if blocks act like a chain
        // of else-ifs.
        if (iTransform.name == "AllUnlockBuildings")
        {
            UnlockManager.GetInstance().UnlockAllBuildings();
        }
        if (iTransform.name == "Unlock20")
        {
            UnlockManager.GetInstance().UnlockBuildingByRate(0.2f);
        }
        if (iTransform.name == "Unlock40")
        {
            UnlockManager.GetInstance().UnlockBuildingByRate(0.4f);
        }
        if (iTransform.name == "Unlock60")
        {
            UnlockManager.GetInstance().UnlockBuildingByRate(0.6f);
        }
        if (iTransform.name == "Unlock80")
        {
            UnlockManager.GetInstance().UnlockBuildingByRate(0.8f);
        }

        if (iTransform.name == "Close")
        {
            GUIGameFace.sInstance.RefreshHonor();
            Hide();
            // The GameObject is switched back on right after Hide. Several branches below repeat
            // this same pairing.
            gameObject.active = true;
        }

        if (iTransform.name == "ZeroMoney")
        {
            // Funds are set to zero directly, while AddMoney goes through AddFunds.
            GlobalObjects.GetInstance().PlayerFinances.PlayerFunds = 0;
        }

        if (iTransform.name == "AddMoney")
        {
            GlobalObjects.GetInstance().PlayerFinances.AddFunds(100000000);
        }

        if (iTransform.name == "AddGoldTicket")
        {
            ItemController.GetInstance().AddItem("GoldTicket", 10);
        }

        if (iTransform.name == "BuildingCompleteNow")
        {
            // BroadcastMessage calls Established on RulesTarget and every child.
            // DontRequireReceiver keeps objects without that method from logging an error.
            GlobalObjects.GetInstance().RulesTarget.BroadcastMessage("Established", SendMessageOptions.DontRequireReceiver);
        }

        if (iTransform.name == "TimeX1")
        {
            // timeScale scales Time.deltaTime. At 10, GUIGameFace's one-second ticker fires about
            // ten times per real second.
            Time.timeScale = 1.0f; //1x
        }
        if (iTransform.name == "TimeX2")
        {
            Time.timeScale = 2.0f; //2x
        }
        if (iTransform.name == "TimeX10")
        {
            Time.timeScale = 10.0f; //10x
        }
        if (iTransform.name == "TimeX20")
        {
            Time.timeScale = 20.0f; //20x
        }
        if (iTransform.name == "SpecialTrain1")
        {
            ItemController.GetInstance().AddItem("Train05_A", 1);
        }
        if (iTransform.name == "SpecialTrain2")
        {
            ItemController.GetInstance().AddItem("Train05_B", 2);
        }
        if (iTransform.name == "StartOpening")
        {
            Level01GlobalRules.sInstance.StartOpening();
        }
        if (iTransform.name == "StartEnding")
        {
            Hide();
            gameObject.active = true;
            QuestManager.GetInstance().StartEnding();
        }
        if (iTransform.name == "AddHonor")
        {
            // Both reads give the same level. The loop steps the quest ID one at a time, so from
            // quest 10 at level 3 it stops at the first ID reporting level 4. It can also end with
            // the ID equal to QuestInfos.Count, one past the range that Quest1 and Quest10 clamp
            // to.
            int currPlayerLv = QuestManager.GetInstance().GetCurrentPlayerLevel();
            int prevPlayerLv = QuestManager.GetInstance().GetCurrentPlayerLevel();

            // prevPlayerLv is never updated inside the loop, so the stop test depends only on
            // currPlayerLv rising above it or the ID reaching QuestInfos.Count.
            while (QuestManager.GetInstance().CurrentQuestID < QuestManager.GetInstance().QuestInfos.Count && prevPlayerLv >= currPlayerLv)
            {
                QuestManager.GetInstance().CurrentQuestID++;
                currPlayerLv = QuestManager.GetInstance().GetCurrentPlayerLevel();
            }
            GUIGameFace.sInstance.RefreshHonor();
            Hide();
            gameObject.active = true;
        }
        if (iTransform.name == "DailyBonus")
        {
            Hide();
            gameObject.active = true;
            GUIPanelManager.Show("Item");
            GUIPanelManager.Show("DailyBounsDialog");
        }
        if (iTransform.name == "Quest1")
        {
            QuestManager.GetInstance().CurrentQuestID += 1;
            // Clamping keeps the ID within 0 to Count-1. With 50 quests and ID 45, Quest10 gives
            // 55, which is clamped to 49.
            QuestManager.GetInstance().CurrentQuestID = Mathf.Clamp(QuestManager.GetInstance().CurrentQuestID, 0, QuestManager.GetInstance().QuestInfos.Count - 1);
            DebugLabel.text = "Quest:" + QuestManager.GetInstance().CurrentQuestID;
        }
        if (iTransform.name == "Quest10")
        {
            QuestManager.GetInstance().CurrentQuestID  += 10;
            QuestManager.GetInstance().CurrentQuestID = Mathf.Clamp(QuestManager.GetInstance().CurrentQuestID, 0, QuestManager.GetInstance().QuestInfos.Count - 1);
            DebugLabel.text = "Quest:" + QuestManager.GetInstance().CurrentQuestID;
        }
        if (iTransform.name == "Init")
        {
            // DeleteAll wipes every saved PlayerPrefs key before quitting. Application.Quit has no
            // effect in the editor.
            PlayerPrefs.DeleteAll();
            Application.Quit();
        }

        if (iTransform.name == "BuildCompMsg")
        {
            Hide();
            gameObject.active = true;
            // The consume list is emptied first, so the test message is the only queued consume
            // message when ShowMessageText runs.
            MessageArea.sInstance.ConsumeMessageList.Clear();
            string formatString = GameString.GetString("MSG_BUILD_COMPLETE");
            // The localized format string gets one argument for its first placeholder.
            MessageArea.AddConsumeMessage(string.Format(formatString, "XXXXXXX"));
            MessageArea.sInstance.ShowMessageText();
        }
        if (iTransform.name == "BusinessProfitMsg")
        {
            Hide();
            gameObject.active = true;
            MessageArea.sInstance.ConsumeMessageList.Clear();
            MessageArea.AddConsumeMessage(GameString.GetString("MSG_BUSINESS_PROFIT"));
            MessageArea.sInstance.ShowMessageText();
        }
        if (iTransform.name == "QuestAllCompMsg")
        {
            Hide();
            gameObject.active = true;
            MessageArea.sInstance.ConsumeMessageList.Clear();
            MessageArea.AddAlwaysMessage(GameString.GetString("MSG_ALL_COMPLETE"));
            MessageArea.sInstance.ShowMessageText();
        }
        if (iTransform.name == "QuestMsg")
        {
            Hide();
            gameObject.active = true;
            QuestManager.GetInstance().SetQuestMsgDebug();
        }
        if (iTransform.name == "TutorialQuestMsg")
        {
            Hide();
            gameObject.active = true;
            QuestManager.GetInstance().SetTutQuestMsgDebug();
        }
    }
}
