/*
 * Tracks a rider's current rail node and whether it is moving backwards.
 */
using UnityEngine;
using System.Collections.Generic;

public class Rider {
	public LinkedListNode<IRailNode> CurrentNode;
	public bool GoingBackwards;
	
	public Rider() {
	}
}
