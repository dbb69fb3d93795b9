using UnityEngine;

/// <summary>
/// Pulses the alpha of every vertex color of a mesh along a sine wave between a minimum and
/// maximum.
/// </summary>
public class MeshAlphaAnimation : MonoBehaviour {
	public float m_cycleDuration = 1f;
	[Range(0f, 1f)] public float m_maxAlpha = 1f;
	[Range(0f, 1f)] public float m_offset = 0f;
	[Range(0f, 1f)] public float m_minAlpha = 0f;
	/// <summary>
	/// When manual, Update does nothing and alpha is driven only through SetAlpha.
	/// </summary>
	public bool m_manual = false;
	/// <summary>
	/// Synchronized instances read global time, so all of them pulse in phase.
	/// </summary>
	public bool m_synchronized = false;
	public MeshRenderer m_renderer = null;
	
	private Mesh m_mesh = null;
	private Color32[] m_colors = null;
	private float m_timer = 0;

	public void Awake() {
		if(m_renderer == null) {
			m_renderer = gameObject.GetComponent<MeshRenderer>();
		}

		if(m_renderer == null) {
			m_renderer = gameObject.GetComponentInChildren<MeshRenderer>();
		}

		if(m_renderer != null) {
			m_mesh = m_renderer.GetComponent<MeshFilter>().mesh;
		}
	
		if(m_mesh != null) {
			m_colors = m_mesh.colors32;

			if(m_colors == null || m_colors.Length == 0) {
				// Meshes without vertex colors get one per vertex so alpha can still be written.
				m_colors = new Color32[m_mesh.vertexCount];
			}
		}

		if(m_colors == null) return;

		for(int i = 0; i < m_colors.Length; i++){
			// Colors are reset to opaque white, replacing any vertex tint the mesh had.
			m_colors[i] = Color.white;
		}	
	}	

	public void Update() {
		// Don't do anything if there are no colors available
		if(m_colors == null || m_colors.Length <= 0) return;

		// Nothing to calculate
		if(m_manual) return;

		// Update time
		if(m_synchronized) {
			m_timer = Time.time;
		} else {
			m_timer = (m_timer + Time.deltaTime) % m_cycleDuration;
		}
		
		// Adjust time to the cycle duration and to the offset
		float time = (m_timer + m_offset * m_cycleDuration) % m_cycleDuration;
		
		// Calculate alpha from sinusoidal expression (from [-1, 1] to [0, 1])
		float alpha = Mathf.Sin(2 * Mathf.PI * (time / m_cycleDuration));
		alpha = alpha / 2f + 0.5f;

		// Adjust alpha to the boundaries
		SetAlpha(m_minAlpha + alpha * (m_maxAlpha - m_minAlpha));
	}
	
	public void SetAlpha(float _alpha) {
		// Don't do anything if there are no colors available
		if(m_colors == null || m_colors.Length <= 0) return;

		// Refresh alpha component
		byte alpha = (byte)Mathf.Clamp(Mathf.RoundToInt(_alpha * 255), 0, 255);
		for(int i = 0; i < m_colors.Length; i++){
			m_colors[i].a = alpha;
		}		
		
		// Set colors back into the mesh
		m_mesh.colors32 = m_colors;
	}
}
