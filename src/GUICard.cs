/*
 * A card in the build panel shows an item's title, star rating and a spinning 3D preview, and
 * moves that item through four unlock states kept in Status. Each subclass supplies Start, the
 * three button handlers, cost, time, title and preview. SetStatus swaps the locked-info overlay or
 * progress bar to match the state. Each subclass's LateUpdate passes the remaining unlock time to
 * UpdateProgress. When that time runs out, Start is rerun on this card and on the next sibling, so
 * both read their state from UnlockManager again and rebuild.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class GUICard : MonoBehaviour {

    [SerializeField]
    protected exSpriteFont    Title;
    public    Transform       Preview;
    public    Shader          PreviewShader;
    public    bool            Rotatable = true;
    /// <summary>
    /// Shown as "No." Page + 1 in titles; UpdateProgress treats the sibling at Page + 1 under the
    /// same parent as the next card.
    /// </summary>
    public    int             Page;
    public    exSpriteFont    PointLabel;

    [System.NonSerialized]
    public    GUIBuildPanel   GUIBuildPanel;
    /// <summary>
    /// Slot of this card in the UnlockManager status and time arrays, and the value checked against
    /// StaticModels.
    /// </summary>
    public    int             Index;

    [SerializeField]
    private   exSpriteAnimClip StarClips;
    [SerializeField]
    protected exSprite[]      Stars;

    public  Transform         Details;
    public  exBitmapFont      DetailFont;
    
    public  GameObject        UnlockPrefab;
    public  GeneralGauge2     ProgressBarPrefab;
    public  GeneralGauge2     ProgressBar;
    public  GameObject        UnlockIcon;

    public  int               Status;
    public  GUIStatusButton   StatusButton;

    /// <summary>
    /// Index values whose preview Update leaves unrotated.
    /// </summary>
    public  List<int>         StaticModels;
    
    /// <summary>
    /// These values are stored in UnlockManager and passed to StatusButton; SetStatus has a branch
    /// for each, and any other value only updates Status and the button.
    /// </summary>
    public const int StatusCannotUnlock = 0;
    public const int StatusCanUnlock    = 1;
    public const int StatusProcessing   = 2;
    public const int StatusUnlocked     = 3;

    /// <summary>
    /// Dispatch is by exact GameObject name. A name matching none of the three does nothing, and
    /// ButtonGoldTicket and ButtonSkip share one handler.
    /// </summary>
    public void OnButtonPressed(Transform button)
    {
        if(button.name == "ButtonUnlock")
        {
            OnButtonUnlockPressed();
        }

        if(button.name == "ButtonBuilding")
        {
            OnButtonBuildingPressed();
        }

        if(button.name == "ButtonGoldTicket" ||
           button.name == "ButtonSkip") 
        {
            OnButtonGoldTicketPressed();
        }
    }


    /// <summary>
    /// Turns the first preview child 0.5 degrees per frame about its local up axis. This happens
    /// only while the card's world x is strictly between -200 and 200, its Index is not in
    /// StaticModels and no tutorial panel exists.
    /// </summary>
    void Update()
    {
        if (Rotatable && Preview != null && Preview.childCount > 0)
        {
            if (transform.position.x > -200 && transform.position.x < 200)
            {
                if (!StaticModels.Contains(Index) && GUITutorialPanel.sInstance == null)
                {
                    Preview.GetChild(0).Rotate(Vector3.up, 0.5f);
                }
            }
        }
    }

    /// <summary>
    /// Reapplying the stored state rebuilds the overlay, because every SetStatus branch clears and
    /// recreates it.
    /// </summary>
    public void UpdateStatus()
    {
        SetStatus(Status);
    }

    /// <summary>
    /// max is the full unlock time and value the time remaining; the bar receives elapsed time,
    /// e.g. max 600, value 150 gives SetProgressValue(600, 450). At zero or below the unlock counts
    /// as finished: Start is rerun on the next sibling (if one exists) and on this card, and the
    /// gold ticket dialog is hidden. Start then sets the new state, whose ClearAll destroys the
    /// bar. Unity then compares the destroyed ProgressBar as null, which stops these calls.
    /// </summary>
    protected virtual void UpdateProgress(float max, float value)
    {
        if (ProgressBar != null)
        {
            if (value > 0)
            {
                ProgressBar.SetProgressValue(max, max - value);
            }
            else
            {
                if (Page + 1 < transform.parent.childCount)
                {
                    transform.parent.GetChild(Page + 1).GetComponent<GUICard>().Start();
                }
                GUIPanelManager.sInstance.GoldTicketDialog.gameObject.SetActiveRecursively(false);
                Start();
            }
        }
    }

    /// <summary>
    /// The first count stars get frame 0 of StarClips and the rest frame 1. For example, count 3
    /// puts frame 0 on indices 0 to 2 and frame 1 on 3 and 4. Zero or less gives all frame 1, and
    /// above 5 gives all frame 0. Stars needs at least five entries.
    /// </summary>
    public void SetStars(int count)
    {
        var validStars = count - 1;
        for (int i = 0; i < 5; ++i)
        {
            if (i > validStars)
            {
                Stars[i].SetSprite(StarClips.frameInfos[1].atlas, StarClips.frameInfos[1].index, false);
            }
            else
            {
                Stars[i].SetSprite(StarClips.frameInfos[0].atlas, StarClips.frameInfos[0].index, false);
            }
        }
    }

    public void SetStatus(int status)
    {
        // Status is set before the branches so UpdateStatus and subclasses can reread it.
        Status = status;
        StatusButton.SetStatus(status);
        if (status == StatusCannotUnlock)
        {
            // Every branch starts with ClearAll, so at most one overlay (unlock icon or progress
            // bar) exists at a time.
            ClearAll();
            UnlockIcon = (GameObject)Instantiate(UnlockPrefab);
            UnlockIcon.transform.parent = this.transform;
            UnlockIcon.transform.localPosition = new Vector3(0, -40, -500);
            var gui = UnlockIcon.GetComponent<GUIUnlock>();
            // A locked card hides its name, cost and time behind placeholders, including the
            // card's own Title.
            gui.Title.text = "????";
            Title.text = "????";
            gui.Cost.text = "????";
            gui.Time.text = "????";

            gui.PriceLabel.text = GameString.GetString("KENKYU_HIYOU");
            gui.TimeLabel.text = GameString.GetString("KENKYU_JIKAN");
        }
        else if (status == StatusCanUnlock)
        {
            ClearAll();
            UnlockIcon = (GameObject)Instantiate(UnlockPrefab);
            UnlockIcon.transform.parent = this.transform;
            UnlockIcon.transform.localPosition = new Vector3(0, -40, -500);
            var gui = UnlockIcon.GetComponent<GUIUnlock>();
            gui.Title.text = GetTitle();
            // The cost is truncated to int before money formatting.
            gui.Cost.text = Utils.MoneyFormat((int)GetUnlockCost());
            gui.Time.text = FormatTime(GetUnlockTime());

            gui.PriceLabel.text = GameString.GetString("KENKYU_HIYOU");
            gui.TimeLabel.text = GameString.GetString("KENKYU_JIKAN");
        }
        else if (status == StatusProcessing)
        {
            ClearAll();
            ProgressBar = (GeneralGauge2)Instantiate(ProgressBarPrefab);
            ProgressBar.transform.parent = this.transform;
            ProgressBar.transform.localPosition = new Vector3(0, -15, -900);
            // The preview is built only when Preview is empty, so it survives later status changes
            // and is never duplicated.
            if (Preview.childCount == 0) {
                CreatePreview();
            }
        }
        else if (status == StatusUnlocked)
        {
            ClearAll();
            if (Preview.childCount == 0)
            {
                CreatePreview();
            }
        }
    }

    private void ClearAll()
    {
        // The fields keep pointing at destroyed objects; Unity's equality reports those as null
        // afterwards.
        Destroy(UnlockIcon);
        if (ProgressBar != null)
        {
            Destroy(ProgressBar.gameObject);
        }
    }

    /// <summary>
    /// Only the largest whole unit is kept, floored, with the remainder dropped. For example, 7300
    /// becomes 2 hours, 150 becomes 2 minutes and 59.9 becomes 59 seconds.
    /// </summary>
    public static string FormatTime(float time)
    {
        if (time >= 3600f)
        {
            int h = Mathf.FloorToInt(time / 3600f);
            return h + GameString.GetString("HOUR");
        }
        if (time >= 60f)
        {
            int m = Mathf.FloorToInt(time / 60f);
            return m + GameString.GetString("MINUTE");
        }
        int s = Mathf.FloorToInt(time);
        return s + GameString.GetString("Second");
    }
    
    /// <summary>
    /// Public so UpdateProgress can rerun it on another card; it may therefore run many times per
    /// card.
    /// </summary>
    public abstract void    Start();
    protected abstract void OnButtonUnlockPressed();
    protected abstract void OnButtonBuildingPressed();
    protected abstract void OnButtonGoldTicketPressed();
    protected abstract string GetTitle();
    protected abstract float GetUnlockCost();
    protected abstract float GetUnlockTime();
    protected abstract void CreatePreview();
};
