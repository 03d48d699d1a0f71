/*
 * Links a track section object to its rail node and to its bone child objects.
 */
using UnityEngine;
using System.Collections.Generic;

public class TrackSectionNode : MonoBehaviour
{
	IRailNode _node;
	
	List<GameObject> _bones;
	
	public IRailNode Node
	{
		get{
			return _node;
		}
		set{
			_node = value;
		}
	}
	
	public List<GameObject> Bones
	{
		get
		{
			return _bones;
		}
		set
		{
			_bones = value;
		}
	}
	
	/// <summary>
	/// Bones is null until Init runs; it gets one entry per distinct GameObject whose name starts
	/// with Bone.
	/// </summary>
	public void Init(){
		_bones = new List<GameObject>();
		foreach(Component comp in this.gameObject.GetComponentsInChildren<Component>())
		{
			if (comp.name.StartsWith("Bone") && !_bones.Contains(comp.gameObject))
			{
				_bones.Add(comp.gameObject);
			}
		}
	}
	
	void Start ()
	{
	}
	
}
