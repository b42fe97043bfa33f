/*
 * Applies pass 1 of the overlay material to the camera image, first publishing GlowStrength as the
 * global _GlowStrength so the shader reads the inspector value each frame.
 */
using UnityEngine;

#region "Support Functions"

[ExecuteInEditMode]
[RequireComponent (typeof(Camera))]
[AddComponentMenu ("Image Effects/Other/DepthOfFieldMobile")]
	
public class GlowImageEffectFinal : MonoBehaviour
{
	
	// Main shader + material
	public Shader overlayShader = null;
	
	
	// Channel overlay shader + material
	Material overlayMaterial = null;

	[Range(0.0f,10.0f)]
	public float GlowStrength = 1.0f;
	
	void OnEnable () {
		
		// The material lives while the component is enabled and is destroyed in OnDisable.
		overlayMaterial = new Material (overlayShader);
		
		
	}
	
	void OnDisable () {
		DestroyImmediate (overlayMaterial);
	}
	
	void Start () {
	}
	// Called by camera to apply image effect
	void OnRenderImage (RenderTexture source, RenderTexture destination) {
	
		Shader.SetGlobalFloat ("_GlowStrength", GlowStrength);
		Graphics.Blit (source,destination, overlayMaterial, 1);

		
	}
}
#endregion
