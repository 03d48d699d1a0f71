/*
 * Shows the daily bonus popup and pays a randomly drawn prize. OnPreShow starts the scale-in,
 * hides the shop, draws lotNumber from the weighted lotTable and removes the daily bonus notice.
 * OnPostShow pays the payoutTable entry at that same index as gold tickets or money and writes the
 * message, so OnPreShow must have run first. Hiding clears the daily present flag, and Close
 * brings the shop back.
 */
using UnityEngine;

public class GUIDailyBonusPanel : GUIPanel {
    public static GUIDailyBonusPanel sInstance;
    /// <summary>
    /// Draw weights for Dice. They sum to 100, so entry i wins with a chance equal to its value in
    /// percent; for example, entry 0 wins one time in 100.
    /// </summary>
    private static readonly int[] lotTable = {
        1
        , 4
        , 5
        , 20
        , 30
        , 40
    };
    /// <summary>
    /// Paired with lotTable by index: entries 0 and 1 are gold ticket counts and entries 2 to 5 are
    /// money amounts, so lot 2 pays 100000.
    /// </summary>
    private static readonly int[] payoutTable = {
        3,
        1,
        1000*100,
        1000*50,
        1000*30 ,
        1000*10
    };

    public GameObject TicketGroup = null;
    public GameObject MoneyGroup = null;
    public exSpriteFont MessageText = null;
    private int lotNumber;

    void Awake() {
        sInstance = this;
    }

    public override void OnPreShow () {
        // enhance present
        transform.localScale = Vector3.zero;
        iTween.ScaleTo(this.gameObject, iTween.Hash("scale", Vector3.one, "time", 0.8f, "easetype", iTween.EaseType.easeInOutQuad));
        
        // for ticket
        GUIShopPanel.sInstance.Hide();
        
        // dice
        lotNumber = Dice(lotTable);
		
        MessageText.text = string.Empty;
        SoundController.PlaySE(SEClips.QUEST_CLEAR);

        // remove MessageArea DailyBonus
        MessageArea.RemoveDailyBonusMessage();
    }
    public override void OnPostShow() {
        // Only lots 0 to 5 have a case. Dice returns -1 only for an empty or all-zero table, which
        // would pay nothing and leave the message empty.
        switch (lotNumber) {
        case 0:
        case 1:
            PayOutGoldTicket(lotNumber);
            TicketGroup.SetActiveRecursively( true );
            MoneyGroup.SetActiveRecursively( false );
            MessageText.text = GameString.GetString("DAILY_BONUS")  + "\n" + string.Format( GameString.GetString("DAILY_BONUS_GET_TICKET"), payoutTable[lotNumber] );
            break;
        case 2:
        case 3:
        case 4:
        case 5:
            PayOutMoney(lotNumber);
            TicketGroup.SetActiveRecursively( false );
            MoneyGroup.SetActiveRecursively( true );
            MessageText.text = GameString.GetString("DAILY_BONUS") + "\n" + string.Format( GameString.GetString("DAILY_BONUS_GET_MONEY"), payoutTable[lotNumber] );
            break;
        }
    }
    public override void OnPreHide() {
        DailyPresent.SetDailyPresentFlag( false );
        GUIShopPanel.sInstance.SetDailyPresentStatus( false );
    }
    
    public override void OnButtonPressed(Transform iTransform) {
        switch(iTransform.name) {
        case "Close":
            GUIShopPanel.sInstance.Show();
            SoundController.PlaySE(SEClips.MONEY_GET);
            Hide();
            break;
        }
    }
    // controller
    private void PayOutGoldTicket( int lotNum ) {
        int tickets = payoutTable[ lotNum ];
        EL_Singleton<ItemController>.GetInstance().AddItem("GoldTicket", tickets);

    }
    private void PayOutMoney( int lotNum ) {
        int money = payoutTable[ lotNum ];
        EL_Singleton<GlobalObjects>.GetInstance().PlayerFinances.AddFunds( money );
    }

    // utility
    private static int Dice( int[] data ) {
        int total = 0;
        for( int i = 0; i < data.Length; i++) {
            total += data[i];
        }
        // Random.Range with int bounds excludes the upper one, so index runs from 0 to total-1,
        // here 0 to 99.
        int index = UnityEngine.Random.Range( 0, total );
        total = 0;
        int target = -1;
        for( int i = 0; i < data.Length; i++ ) {
            total += data[i];
            // index runs from 0 to total-1, so entry i takes exactly data[i] of the values; e.g. 5
            // picks entry 2.
            if( index < total ) {
                target = i;
                break;
            }
        }
        return target;
    }
}
