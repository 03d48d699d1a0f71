/*
 * Holds one float and one int, fixed at construction, read-only afterwards.
 */
using UnityEngine;

public class FloatAndInt
{
	float _f;
	int _i;
	
	public FloatAndInt(float f, int i){
		_f = f;
		_i = i;
	}
	public int Int
	{
		get { return _i; }
	}
	public float Float
	{
		get { return _f; }
	}
}
