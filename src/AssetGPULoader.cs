/*
 * Renders a given object once into a 32x32 texture, using an orthographic camera that the first
 * instance creates in Awake; any later instance destroys its own GameObject. Load is the only
 * entry point and does nothing until Awake has run.
 */
using UnityEngine;

public class AssetGPULoader : MonoBehaviour {
	private static AssetGPULoader m_instance = null;
	public static AssetGPULoader Instance {
		get { return m_instance; }
	}

	public LayerMask m_cullingMask;

	private Camera m_camera;
	private RenderTexture m_renderTexture;

	public void Awake() {		
		if (m_instance != null) {
			Destroy(gameObject);
			return;
		}

		m_camera = gameObject.AddComponent<Camera>();
		m_camera.orthographic = true;
		m_camera.orthographicSize = 2;
		m_camera.farClipPlane = 20;
		m_camera.depth = -99;
		m_camera.cullingMask = m_cullingMask;

		m_renderTexture = new RenderTexture(32, 32, 24);
		m_renderTexture.Create();
		m_camera.targetTexture = m_renderTexture;

		m_instance = this;
	}

	public void Load(GameObject obj) {
		if (obj == null || m_renderTexture == null || m_camera == null) {
			return;
		}

		m_camera.enabled = true;
		// The camera sits one unit behind the object on the z axis and is disabled right after the
		// manual Render, so it draws only on request.
		m_camera.transform.position = obj.transform.position + new Vector3(0, 0, -1);
		m_camera.transform.LookAt(obj.transform.position);
		m_camera.Render();
		m_camera.enabled = false;
	}
}
