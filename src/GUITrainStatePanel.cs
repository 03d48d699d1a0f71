/*
 * Shows one plate per generated train in a vertically scrolling group, each with a run or wait
 * sprite and a shaded, rescaled preview model. OnPreShow builds the plates and widens the scroll
 * range, and OnClose destroys them and narrows the range again, so each showing must be paired
 * with a close. Dragging moves the group directly. A short flick hands its last delta to Update,
 * which keeps scrolling while the speed decays. While the panel is open, game input is set to
 * nothing.
 */
using UnityEngine;
using System.Collections.Generic;

//---------------------------
// Class GUITrainStatePanel
//---------------------------
public class GUITrainStatePanel : GUIPanel
{
    public List<GUITrainStatePlate> PanelList;
    public GUITrainStatePlate TrainStatePlatePrefab;
    public Transform ScrollView;
    public GameObject ScrollGroup;

    /// <summary>
    /// True from a qualifying flick until the decaying speed drops below 0.02.
    /// </summary>
    private bool isInertialScroll = false;
    /// <summary>
    /// Seconds of dragging, summed across OnScroll calls; a flick only counts while this stays
    /// under 0.7.
    /// </summary>
    public float inertialThreshold = 0.0f;
    public float inertialY = 0.0f;
    public float scrollMinY = 0.0f;
    public float scrollMaxY = 0.0f;

    public Shader TrainShader;
    public Shader PreviewShader;

    public override void Update()
    {
        base.Update();
        if (!InputActive) return;
        if (isInertialScroll)
        {
            // Lerp toward zero with t = deltaTime * 5 shrinks the speed every frame; at 60 frames
            // per second t is about 0.083, so the speed keeps about 92 percent of its value per
            // frame.
            inertialY = Mathf.Lerp(inertialY, 0.0f, Time.deltaTime * 5.0f);
            Vector3 vect = ScrollGroup.transform.localPosition;
            vect.y = Mathf.Clamp(vect.y - inertialY, scrollMinY, scrollMaxY);
            ScrollGroup.transform.localPosition = vect;
            if (Mathf.Abs(inertialY) < 0.02f)
            {
                ResetInertialScroller();
            }
        }
    }


    public override void OnScroll(Vector2 currentPosition, Vector2 deltaPosition)
    {
        Vector3 vect = ScrollGroup.transform.localPosition;
        vect.y = Mathf.Clamp(vect.y - deltaPosition.y, scrollMinY, scrollMaxY);
        ScrollGroup.transform.localPosition = vect;
        inertialThreshold += Time.deltaTime;
    }

    public override void OnScrollFinished(Vector2 deltaPosition)
    {
        // Example: a release delta of 5 after 0.3 seconds of dragging starts inertia, while a
        // delta of 1, or any drag of 0.7 seconds or longer, stops the group at once.
        if (Mathf.Abs(deltaPosition.y) > 2 && inertialThreshold < 0.7f)
        {
            isInertialScroll = true;
            inertialY = deltaPosition.y;
        }
        else
        {
            ResetInertialScroller();
        }
    }

    private void ResetInertialScroller()
    {
        isInertialScroll = false;
        inertialThreshold = 0.0f;
        inertialY = 0.0f;
    }

    public override void OnPreShow()
    {
        int index = 0;
        foreach (TrainController train in TrainGenerator.GetInstance().GeneratedTrainList)
        {
            GUITrainStatePlate plate = (GUITrainStatePlate)Instantiate(TrainStatePlatePrefab);
            plate.SetRun(!train._waiting);
            PanelList.Add(plate);
            plate.TrainName.text = GameString.GetString(train.TrainName);
            plate.TrainStateMessage.text = GameString.GetString("TRAIN_STATE_MESSAGE");
            plate.transform.parent = ScrollView;
            // index is incremented here, so plates sit at y 220, 20, -180 and so on, 200 apart,
            // each moved 10 units along Vector3.back.
            plate.transform.localPosition = Vector3.up * (index++ * -200 + 220) + Vector3.back * 10.0f;
            foreach (TrainGenerator.Train templatePrefab in TrainGenerator.GetInstance().Trains)
            {
                if (templatePrefab.Prefix == train.TrainName)
                {
                    Transform trainPreview = (Transform)Instantiate(templatePrefab.GetStart());
                    foreach (Transform currentTrans in trainPreview.transform.GetComponentsInChildren<Transform>())
                    {
                        if (currentTrans.GetComponent<Renderer>() != null)
                        {
                            currentTrans.renderer.material.shader = TrainShader;
                        }
                    }
                    // Destroy takes effect at the end of the frame, so GetChild(2) still refers to
                    // the original third child after the second child has been marked.
                    Destroy(trainPreview.GetChild(1).gameObject);
                    Destroy(trainPreview.GetChild(2).gameObject);
                    trainPreview.GetChild(0).transform.localRotation = Quaternion.identity;
                    trainPreview.GetChild(0).transform.localPosition = Vector3.zero;
                    Destroy(trainPreview.GetComponent<LODGroup>());
                    trainPreview.transform.parent = plate.TrainPreview;
                    trainPreview.transform.localPosition = Vector3.zero;
                    trainPreview.transform.localScale = new Vector3(5.0f, 5.0f, 5.0f);
                    trainPreview.transform.localRotation = Quaternion.Euler(new Vector3(0, 270, 0));
                    break;
                }
            }
            // index already counts this plate, so the fourth plate and each one after it add 200
            // to the scroll range.
            if (index > 3)
            {
                scrollMaxY += 200.0f;
            }
        }

        Vector3 templateVector = ScrollGroup.transform.localPosition;
        templateVector.y = scrollMinY;
        ScrollGroup.transform.localPosition = templateVector;

        // The panel is placed at world y -1000 and then slides up by 1000 over 0.4 seconds.
        Vector3 positionScreenTemp = transform.position;
        positionScreenTemp.y = -1000.0f;
        transform.position = positionScreenTemp;
        iTween.MoveBy(gameObject, Vector3.up * 1000, 0.4f);
        GlobalObjects.GetInstance().GameInputManagerTarget.SendMessage("SetInputReceiver", InputRecievers.nothing);
    }


    public override void OnButtonPressed(Transform iTransform)
    {
        switch (iTransform.name)
        {
            case "Close":
                OnClose();
                break;
        }
    }

    public override void OnEscape()
    {
        // Escape is ignored while a tutorial sequence runs.
        if (GUIPanelManager.GetTutorialSequence() > 0)
            return;
        base.OnEscape();
        OnClose();
    }

    public void OnClose()
    {
        for (int index = PanelList.Count - 1; index >= 0; index--)
        {
            Destroy(PanelList[index].gameObject);
        }
        // Takes back what OnPreShow added for plates beyond three, so the range does not grow.
        scrollMaxY -= 200.0f * Mathf.Max(0, PanelList.Count - 3);
        PanelList.Clear();
        Hide();
        GlobalObjects.GetInstance().GameInputManagerTarget.SendMessage("SetInputReceiver", InputRecievers.defaultState);
    }
}
