using UnityEngine;

/// <summary>
/// Panel with no behaviour of its own beyond GUIPanel.
/// </summary>
public class GUIFreightTrainPanel : GUIPanel
{

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
