/*
 * Pairs a load slot number with its LoadSlotType; both are fixed at construction.
 */
using UnityEngine;

public class LoadSlotAndType {
	
	int _slot;
	LoadSlotType _type;
	public LoadSlotAndType(int slot,LoadSlotType type){
		_slot = slot;
		_type = type;
	}
	public int Slot
	{
		get { return _slot; }
	}
    public LoadSlotType Type
	{
		get { return _type; }
	}

}
