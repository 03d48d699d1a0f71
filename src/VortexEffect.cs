/*
 * A camera image effect, also run in edit mode, that distorts each frame with the base material
 * using angle, center and radius, where radius defaults to 0.4 on each axis.
 */
using UnityEngine;

[ExecuteInEditMode]
[AddComponentMenu ("Image Effects/Vortex")]
public class VortexEffect : ImageEffectBase  {
	
	public Vector2 radius = new Vector2(0.4f,0.4f);
	public float angle = 50.0f;
	public Vector2 center = new Vector2(0.5f,0.5f);
	
	// Called by camera to apply image effect
	void OnRenderImage (RenderTexture source, RenderTexture destination)
	{
		ImageEffects.RenderDistortion (material, source, destination, angle, center, radius);
	}
}
