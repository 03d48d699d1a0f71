/*
 * Wraps track buying for the player: the constructor finds the scene's RouteManager, and
 * PurchaseTrack opens a confirm/cancel dialog aimed at that manager's GameObject, then calls its
 * PurchaseResult.
 */
using UnityEngine;
using System.Collections.Generic;


public class TempPlayerFinances
{
	protected RouteManager _routeManager;
	protected GameObject _rulesTargetGameObject;
	
	// Use this for initialization
	public TempPlayerFinances ()
	{
		_routeManager = GameObject.FindObjectOfType(typeof(RouteManager)) as RouteManager;
	}
	
	public void PurchaseTrack(Dictionary<TrackType, TrackPurchaseInfo> info)
	{
		ConfirmCancel.CreateConfirmCancelDialog("Are you sure you want to lay all this track?", "Cost to lay track : ", "Cost to demolish: ", _routeManager.gameObject);
		
		//sends the track for purchase
		_routeManager.PurchaseResult();
	}
	
	public void SellTrack(Dictionary<TrackType, TrackPurchaseInfo> info)
	{
	}
	
	
}
