/*
 * A rail node is a grid occupant that describes one segment of track: its start position,
 * direction, length and generated points. It also holds its place in an IRoute through a
 * LinkedListNode. A node can be raised, flipped or paired with a twin node, and it can be saved to
 * and restored from a Hashtable.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public interface IRailNode : IGriddable {
	Vector3 Position { get; set; }
	float Distance { get; set; }
	float Length { get; set; }
	Vector3 Direction { get; set; }
	Vector3 RightPerpendicular { get; set; }
	Vector3 EndPosition { get; }
	string Type { get; }
	IRoute Route { get; set; }
	IRoute GetRoute();
	/// <summary>
	/// Holds the node's own entry in its route's linked list.
	/// </summary>
	LinkedListNode<IRailNode> GetLink();
	void SetLink(LinkedListNode<IRailNode> link);
	void ClearLink();
	List<Vector3> Points { get; }
	void Draw();
	void Update();
	List<Vector3> GeneratePoints(bool underground, bool withSides);
	void UpdatePoints(bool underground, bool withSides);
	Vector3 PointInNode(float distance);
	Vector3 PointInNodeWithOffset(float distance, float offset);
	void AddTrackSection(GameObject trackSection);
	GameObject GetFinalTrackBone();
	void SetTrackMaterial(Color col);
	void RemoveTrack();
	void RemoveTrackToStack();
	Vector3 GetPointClosestTo(Vector3 point);
	float GetRaisedHeightAt(float distance);
	bool IsOccupying { get; set; }
	bool CanOccupy { get; set; }
	List<IGriddable> Neighbours { get; }
	float RaisedHeight { get; set; }
	IRailNode Twin { get; set; }
	float Angle { get; }
	void Flip();
	bool IsFlipped { get; }
	TrackType TrackType { get; set; }
	void Commit();
	void ClearHistory();
	bool IsValid();
	bool ForceValid { set; }
	bool CanConnectTrack();
	Hashtable Serialize();
	void Deserialize(Hashtable data);
}
