/*
 * A camera image effect, also run in edit mode, that distorts each rendered frame using the base
 * class material together with the angle, center and radius fields.
 */
using UnityEngine;

[AddComponentMenu ("Image Effects/Twirl")]
[ExecuteInEditMode]
public class TwirlEffect : ImageEffectBase  {
	
	public Vector2 radius = new Vector2(0.3f,0.3f);
	public float angle = 50.0f;
	public Vector2 center = new Vector2(0.5f,0.5f);
	
	// Called by camera to apply image effect
	void OnRenderImage (RenderTexture source, RenderTexture destination)
	{
		ImageEffects.RenderDistortion (material, source, destination, angle, center, radius);
	}
}
