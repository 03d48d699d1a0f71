/*
 * Holds a button prefab set in the Unity inspector and exposes it read-only.
 */
using UnityEngine;

public class TrainSelectionPrefabs : MonoBehaviour {
  [SerializeField] private Transform trainSelectionButtonPrefab;

  public Transform TrainSelectionButtonPrefab { get { return trainSelectionButtonPrefab; } }
}
