using UnityEngine;
using GAF.Core;

/// <summary>
/// Renders a pet model through the main camera into a texture, optionally flat-filled with one
/// color, and shows it in the "RenderTextureVisuals" UITexture.
/// </summary>
public class MenuPetSilhouette : MonoBehaviour {
	//------------------------------------------------------------------//
	// CONSTANTS														//
	//------------------------------------------------------------------//
	private const int DEFAULT_SIZE = 256;

	private const float PET_COLLIDER_RADIUS_SCALE_THRESHOLD = 0.58f; //Below this radius the pet is scaled to be no larger than this radius value

	private const float RENDER_ORTOGRAPHIC_SIZE = 1f;	// Make sure this one is always the same to avoid distortions

	// Adjust the Y position to raise or lower the pet's position in the
	// captured image, so it looks nice and fits.
	private static readonly Vector3 VISUAL_CAPTURE_POSITION = new Vector3( 0, -0.5f, 1 );

	//------------------------------------------------------------------//
	// MEMBERS															//
	//------------------------------------------------------------------//
	// Data
	private PetProperties m_petProperties = null;

	// Components
	private Camera m_camera = null;
	public Texture2D m_texture = null;
	private UITexture m_renderTextureVisuals = null;

	//------------------------------------------------------------------//
	// GENERIC METHODS													//
	//------------------------------------------------------------------//
	public void Awake() {
		// Cache components
		Utils.BindComponent<UITexture>(ref m_renderTextureVisuals, "RenderTextureVisuals", transform);
		m_camera = Camera.main;

		// Initialize texture buffers
		m_texture = new Texture2D(DEFAULT_SIZE, DEFAULT_SIZE, TextureFormat.ARGB32, false);
		m_texture.wrapMode = TextureWrapMode.Clamp;

		m_texture.Apply();
	}

	public void Show(PetProperties petProperties, Color32 color, bool fillWithColor, int size = DEFAULT_SIZE) {
        // Save params.
        m_petProperties = petProperties;
        
		// Resize render texture
		if(size != m_texture.width) {
			// Resizing the existing Texture2D avoids allocating a new one; ReadPixels later copies
			// a square of width by height pixels.
			m_texture.Resize(size, size);
		}

		// Load pet visuals
		Load(color, size, fillWithColor);
	}

	public void Hide() {
		// Save params.
		m_petProperties = null;
	}

	//------------------------------------------------------------------//
	// OTHER METHODS													//
	//------------------------------------------------------------------//
	private void Load(Color tintColor, int size, bool fillWithColor) {
		GameObject visualsGO = null;
		try {
			// Create pet visuals from the model
			visualsGO = Instantiate(Utils.GetResource(m_petProperties.resources.model, true) as GameObject) as GameObject;
			// Parenting to the camera places the pet at a fixed offset in front of it, whatever
			// the camera's world position.
			visualsGO.transform.parent = m_camera.transform;
			visualsGO.transform.localScale = Vector3.one;
			visualsGO.transform.localPosition = VISUAL_CAPTURE_POSITION;
			visualsGO.transform.localRotation = Quaternion.identity;
			// The camera must see the pet's layer, so the whole hierarchy takes the camera's
			// layer.
			Utils.SetLayer(visualsGO.transform, m_camera.gameObject.layer);
			GAFBakedMovieClip movieClip = visualsGO.transform.GetComponentInChildren<GAFBakedMovieClip>(true);
			movieClip.setSequence("idle", true);

			//Adjust the scale of the pet if its collider is too big
			CircleCollider2D collider = visualsGO.GetComponent<CircleCollider2D>();

			if (collider != null && collider.radius >= PET_COLLIDER_RADIUS_SCALE_THRESHOLD) {
				// Scales a large pet down to the threshold radius: for a radius of 1.16 the
				// divisor is 2, so the scale becomes 0.5.
				visualsGO.transform.localScale = Vector3.one / (collider.radius / PET_COLLIDER_RADIUS_SCALE_THRESHOLD);
			}

			if(fillWithColor) {
				// Grab the material from the pet's visual hierarchy and override its color
				movieClip.settings.hasIndividualMaterial = true;
				// Multiplier 1 with offset 1 on RGB pushes every visible pixel to white, keeping
				// the alpha, so the UITexture color can tint the silhouette.
				movieClip.settings.animationColorMultiplier = new Color(1f, 1f, 1f, 1f);
				movieClip.settings.animationColorOffset = new Vector4(1f, 1f, 1f, 0f);

				// Reload GAF
				movieClip.reload();
			}

			// Set the render texture with the generated image from the pet's visuals
			SetRenderTexture(size);

			// Restore buffers for a fresh start
			DestroyImmediate(visualsGO);

			// Show the render in the materialized visuals texture
			m_renderTextureVisuals.color = fillWithColor ? tintColor : Color.white;
		} catch {
            // Catch all, drop any partially built pet visuals and route around
			if(visualsGO != null) DestroyImmediate(visualsGO);
		}
	}

	/// <summary>
	/// Temporarily takes over the main camera; every setting changed here is put back before
	/// returning.
	/// </summary>
	private void SetRenderTexture(int size) {
		// Store old parameters of the camera
		float camPrevOrthographicSize = m_camera.orthographicSize;
		Color camPrevBackgroundColor = m_camera.backgroundColor;

		// Set camera parameters
		m_camera.targetTexture = RenderTexture.GetTemporary(size, size);
		// Fixed ortho size keeps the capture framing identical regardless of the scene camera's
		// zoom.
		m_camera.orthographicSize = RENDER_ORTOGRAPHIC_SIZE;
		// Transparent background so only the pet's shape ends up with alpha.
		m_camera.backgroundColor = new Color(0f, 0f, 0f, 0f);
		RenderTexture.active = m_camera.targetTexture;

		// Do the magic!
        m_camera.targetTexture.wrapMode = TextureWrapMode.Clamp; // Required in 5.x so we don't get GL Error 505 Invalid framebuffer operation. 
		m_camera.Render();
		// Reads from RenderTexture.active, which must be the camera target set above.
		m_texture.ReadPixels(new Rect(0, 0, m_texture.width, m_texture.height), 0, 0);
		m_texture.Apply();

		// Restore old parameters
		RenderTexture.ReleaseTemporary(m_camera.targetTexture);
		// Clearing the target returns the main camera to rendering to the screen.
		m_camera.targetTexture = null;
		m_camera.orthographicSize = camPrevOrthographicSize;
		m_camera.backgroundColor = camPrevBackgroundColor;

		// Apply render texture
		m_renderTextureVisuals.mainTexture = m_texture;
	}
};
