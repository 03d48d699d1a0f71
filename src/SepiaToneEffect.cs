using UnityEngine;

[AddComponentMenu ("Image Effects/Sepia Tone")]
[ExecuteInEditMode]
public class SepiaToneEffect : ImageEffectBase  {	
	// Called by camera to apply image effect
	void OnRenderImage (RenderTexture source, RenderTexture destination) {
		// The source goes to the destination through material, and no shader parameters are set
		// here.
		Graphics.Blit (source, destination, material);
	}
}
