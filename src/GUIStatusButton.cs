/*
 * Shows one of four status buttons. SetStatus hides all four and then activates the one chosen by
 * its status code, and OnEnable starts with all four hidden. MoveStart and MoveOver turn the
 * colliders of only the building and unlock buttons off and back on around a move.
 */
using UnityEngine;

public class GUIStatusButton : MonoBehaviour
{
    public GameObject ButtonBuilding;
    public GameObject ButtonUnlock;
    public GameObject ButtonGoldTicket;
	public GameObject ButtonWait;

	/// <summary>
	/// Before Move disable event... it is to prevent the buggy clicking effect
	/// </summary>
   public void MoveStart()
   {
        ButtonBuilding.collider.enabled = false;
        ButtonUnlock.collider.enabled = false;
   }
	/// <summary>
	/// After move action enables event...
	/// </summary>
   public void MoveOver()
   {
        ButtonBuilding.collider.enabled = true;
        ButtonUnlock.collider.enabled = true;
   }

   public void OnEnable()
   {
        ButtonBuilding.SetActiveRecursively(false);
        ButtonUnlock.SetActiveRecursively(false);
        ButtonGoldTicket.SetActiveRecursively(false);
		ButtonWait.SetActiveRecursively(false);
   }

    public void SetStatus( int status)
    {
        ButtonBuilding.SetActiveRecursively(false);
        ButtonUnlock.SetActiveRecursively(false);
        ButtonGoldTicket.SetActiveRecursively(false);
		ButtonWait.SetActiveRecursively(false);



        // 0 shows wait, 1 unlock, 2 gold ticket and 3 building; any other value leaves all four
        // hidden.
        switch (status)
        {
            case 0:
				 ButtonWait.SetActiveRecursively(true);
                break;

            case 1:
                ButtonUnlock.SetActiveRecursively(true);
                break;

            case 2:
                ButtonGoldTicket.SetActiveRecursively(true);
                break;

            case 3:
                ButtonGoldTicket.SetActiveRecursively(false);
                ButtonBuilding.SetActiveRecursively(true);
                break;

            default:
                break;
        }

    }
}
