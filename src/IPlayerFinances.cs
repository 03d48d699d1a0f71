/*
 * Finance operations for buying and selling track, priced per TrackType, and for buying trains.
 */
using UnityEngine;
using System.Collections.Generic;

public interface IPlayerFinances
{
    void PurchaseTrack(Dictionary<TrackType, TrackPurchaseInfo> info);
    /// <summary>
    /// This variant also takes a MessageOutParam argument.
    /// </summary>
    void PurchaseTrack2(Dictionary<TrackType, TrackPurchaseInfo> info, MessageOutParam args);
    void SellTrack(Dictionary<TrackType, TrackPurchaseInfo> info);
    void PurchaseTrain();
    GameObject GetGameObject();
}
