/*
 * Builds a three-step downsampling chain for a glow: each frame the camera image is blitted with
 * shader pass 0 into three successively smaller textures, and the smallest is published globally
 * as _Glow for other shaders to sample. The textures are created in OnEnable and destroyed in
 * OnDisable.
 */
using UnityEngine;

#region "Support Functions"

[RequireComponent (typeof(Camera))]
[AddComponentMenu ("Image Effects/Other/DepthOfFieldMobile")]
[ExecuteInEditMode]
	
public class GlowImageEffect : MonoBehaviour
{
	
	// Main shader + material
	public Shader overlayShader = null;
	
	
	
	public RenderTexture customGrabRenderTextureB;
	public RenderTexture customGrabRenderTextureC;
	public RenderTexture customGrabRenderTextureD;
	
	
	public int blurScaleA = 2;
	public int blurScaleB = 4;
	public int blurScaleC = 6;


	// Channel overlay shader + material
	Material overlayMaterial = null;
	
	void OnEnable () {
		overlayMaterial = new Material (overlayShader);
		

		// Each blur scale divides the screen size and so must be non-zero; at 1920x1080 the
		// defaults give 960x540, 480x270 and 320x180. Textures assigned in the inspector are
		// replaced here.
		customGrabRenderTextureB = new RenderTexture (Screen.width/blurScaleA, Screen.height/blurScaleA, 0, RenderTextureFormat.ARGB32);
		customGrabRenderTextureC = new RenderTexture (Screen.width/blurScaleB, Screen.height/blurScaleB, 0, RenderTextureFormat.ARGB32);
		customGrabRenderTextureD = new RenderTexture (Screen.width/blurScaleC, Screen.height/blurScaleC, 0, RenderTextureFormat.ARGB32);
		
		
		customGrabRenderTextureB.wrapMode = TextureWrapMode.Clamp;
		customGrabRenderTextureB.useMipMap = false;
		customGrabRenderTextureB.filterMode = FilterMode.Bilinear;
		
		
		customGrabRenderTextureC.wrapMode = TextureWrapMode.Clamp;
		customGrabRenderTextureC.useMipMap = false;
		customGrabRenderTextureC.filterMode = FilterMode.Bilinear;
		
		// Set once at enable; later blits write into this same texture, which the global keeps
		// pointing to.
		Shader.SetGlobalTexture ("_Glow", customGrabRenderTextureD);
		
	}
	
	void OnDisable () {
		DestroyImmediate (overlayMaterial);
		DestroyImmediate (customGrabRenderTextureB);
		DestroyImmediate (customGrabRenderTextureC);
		DestroyImmediate (customGrabRenderTextureD);
	}
	
	void Start () {
	}
	// Called by camera to apply image effect
	void OnRenderImage (RenderTexture source, RenderTexture destination) {
		
		Graphics.Blit (source,customGrabRenderTextureB, overlayMaterial, 0);
		Graphics.Blit (customGrabRenderTextureB,customGrabRenderTextureC, overlayMaterial, 0);
		Graphics.Blit (customGrabRenderTextureC,customGrabRenderTextureD, overlayMaterial, 0);

	}
}
#endregion
