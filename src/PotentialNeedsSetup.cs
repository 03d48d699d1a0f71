/*
 * Serializable pairing of one PossibleNeeds value with an integer amount.
 */
using UnityEngine;

[System.Serializable]
public class PotentialNeedsSetup
{
    public PossibleNeeds need;
    public int amount;
}
