using UnityEngine;

/// <summary>
/// Roots of a*x*x + b*x + c = 0. Complex roots share the real part -b/2a. With a = 0 both roots are
/// the linear one, -c/b (0 when b is 0 too).
/// </summary>
public class QuadraticEquation
{
	private float _root1RealPart;
	private float _root2RealPart;

	public QuadraticEquation(float a, float b, float c)
	{
		if (a == 0)
		{
			_root1RealPart = b != 0 ? -c / b : 0;
			_root2RealPart = _root1RealPart;
			return;
		}

		float discriminant = b * b - 4 * a * c;
		if (discriminant >= 0)
		{
			float s = Mathf.Sqrt(discriminant);
			_root1RealPart = (-b + s) / (2 * a);
			_root2RealPart = (-b - s) / (2 * a);
		}
		else
		{
			_root1RealPart = -b / (2 * a);
			_root2RealPart = _root1RealPart;
		}
	}

	public float Root1RealPart
	{
		get { return _root1RealPart; }
	}

	public float Root2RealPart
	{
		get { return _root2RealPart; }
	}
}
