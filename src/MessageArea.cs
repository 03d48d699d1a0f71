/*
 * Drives a one-line scrolling ticker. LateUpdate moves the text left at Speed units per second.
 * Once the text's x drops below MinX minus half its width, ShowMessageText puts the next message
 * just beyond MaxX. Queued one-off messages come first and are removed as they are shown;
 * otherwise the next non-empty entry of AlwaysMessageList is used in turn. Slot 0 of that list
 * holds the text set by AddAlwaysMessage and slot 1 holds the daily-bonus text, so the list needs
 * at least two entries.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class MessageArea : MonoBehaviour
{
    public static MessageArea sInstance;
    public exSpriteFont MessageText;
    public bool IsShowing;
    public List<string> ConsumeMessageList = new List<string>();
    public List<string> AlwaysMessageList = new List<string>();

    public BoardMessageType CurrentMessageType;

    public int AlwaysMessageIndex;

    public float Speed = 10;
    public float MinX = -240;
    public float MaxX = 240;
    
    private void Awake()
    {
        sInstance = this;
        DailyPresent.LoadDailyPresentStatus();
    }

    private void Start()
    {
        ShowMessageText();
        StartCoroutine(ShowDailyDialog());
    }

    public IEnumerator ShowDailyDialog()
    {
        yield return new WaitForSeconds(3.0f);
        if (DailyPresent.GetDailyPresentFlag())
        {
            AlwaysMessageList[1] = GameString.GetString("MSG_DAILY_BONUS");
        }
    }

    private void LateUpdate()
    {
        // Example: with text 100 wide, MaxX 240 and MinX -240, a message starts at x 290 and is
        // replaced once it passes below x -290, which takes 58 seconds at speed 10.
        if (MessageText.transform.localPosition.x < MinX - MessageText.boundingRect.width / 2)
        {
            ShowMessageText();
        }
        else
        {
            MessageText.transform.Translate(Vector3.left * Time.deltaTime * Speed);
        }
    }

    public void ShowMessageText()
    {
        if (ConsumeMessageList.Count > 0)
        {
            CurrentMessageType = BoardMessageType.Consume;
            MessageText.text = ConsumeMessageList[0];
            ConsumeMessageList.RemoveAt(0);
        }
        else if (AlwaysMessageList.Count > 0)
        {
            CurrentMessageType = BoardMessageType.Always;
            MessageText.text = GetCurrentAlwaysMessage();
        }
        else
        {
            // With both lists empty, the text stays where it is and this check repeats every
            // frame.
            return;
        }
        Vector3 position = MessageText.transform.localPosition;
        position.x = MaxX + MessageText.boundingRect.width / 2;
        MessageText.transform.localPosition = position;
        IsShowing = true;
    }

    public string GetCurrentAlwaysMessage()
    {
        List<string> shownMessages = new List<string>();
        foreach(string s in AlwaysMessageList)
        {
            if(s.Length > 0)
            {
                shownMessages.Add(s);
            }
        }
        // The index counts only non-empty entries: for "A", "", "B" it yields A, then B, then
        // wraps back to A; blanking an entry shifts the entries after it.
        if(AlwaysMessageIndex >= shownMessages.Count)
        {
            AlwaysMessageIndex = 0;
        }
        if(shownMessages.Count == 0)
        {
            return string.Empty;
        }
        string result = shownMessages[AlwaysMessageIndex];
        AlwaysMessageIndex++;
        return result;
    }

    public static void AddConsumeMessage(string Text)
    {
        sInstance.ConsumeMessageList.Add(Text);
    }

    public static void AddAlwaysMessage(string Text)
    {
        sInstance.AlwaysMessageList[0] = Text;
    }

    public static void RemoveDailyBonusMessage()
    {
        sInstance.AlwaysMessageList[1] = string.Empty;
    }
}
