/*
 * A route is an ordered linked list of rail nodes that game objects ride along, each tracked as a
 * Rider keyed by its GameObject. It can be split at a node or at a junction, paired with a twin
 * route, and serialized to a Hashtable.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public interface IRoute {
	Dictionary<GameObject, Rider> Riders { get; }
	IRoute Twin { get; set; }
	bool IsLeftTwin { get; set; }
	Vector3? PointOnRoute(GameObject gameObject, float distance, bool look, out float pointHeight);
	void EnterRoute(GameObject gameObject, LinkedListNode<IRailNode> node);
	void LeaveRoute(GameObject gameObject);
	void Draw();
	void AddNode(IRailNode node); 
	void RemoveNode(LinkedListNode<IRailNode> listNode);
	void AddListNode(LinkedListNode<IRailNode> listNode);
	void RemoveLast();
	float Length { get; }
	Junction JunctionSplit(IRailNode node, Vector3 splitPoint, JunctionType junctionType);
	IRailNode GetCurrentNode(GameObject gameObject);
	void RemoveJunction(JunctionRailNode originNode);
	void SetTrackMaterial(Color col);
	LinkedList<IRailNode> Nodes { get; }
	LinkedListNode<IRailNode> FirstNode { get; }
	LinkedListNode<IRailNode> LastNode { get; }
	int Guid { get; }
	bool FirstExtend { get; set; }
	bool IsClear(IRoute fromRoute, TrainController inquirer);
	Hashtable Serialize();
	/// <summary>
	/// The junction table is passed by ref, so one table can be shared across calls.
	/// </summary>
	void Deserialize(Hashtable data, ref Dictionary<int, Junction> junctions, bool isTwin);
	void EnterRoute(GameObject gameObject, float distance, bool backwards);
	IRoute SplitAtNode(IRailNode node);
}
 
/// <summary>
/// Ways a junction joins routes; Nothing is the last value.
/// </summary>
public enum JunctionType { ConnectToOrigin, SplitFromOrigin, ConnectToFollowing, DuplicateFromOrigin, EndToEnd, CrossConnectOrigin, CrossConnectFollowing, Nothing };
