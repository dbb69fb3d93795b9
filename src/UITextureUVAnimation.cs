/*
 * Scrolls a UITexture's UV rectangle over time, restarting the scroll from the offset each time
 * the component is enabled.
 */
using UnityEngine;

[RequireComponent(typeof(UITexture))]
public class UITextureUVAnimation : MonoBehaviour {

	private UITexture m_texture;
	private float m_timer;

	public Vector2 m_animationSpeed = new Vector2 (1,0);
	public Vector2 m_animationOffset = new Vector2 (0,0);

	public bool m_ignoreTimescale = true;

	public void Awake () {
		m_texture = GetComponent <UITexture> ();
	}

	public void Start () {
	
	}

	public void OnEnable () {
		m_timer = 0;
	}

	public void Update () {
		if (m_texture != null) {
			m_timer += m_ignoreTimescale ? Time.unscaledDeltaTime : Time.deltaTime;
			// Each axis wraps speed times elapsed time into a fraction before adding the offset;
			// for example, speed 0.5 after 3 seconds gives 0.5.
			m_texture.uvRect = new Rect (m_animationOffset.x + (m_animationSpeed.x * m_timer) % 1, m_animationOffset.y + (m_animationSpeed.y * m_timer) % 1, 1, 1);
		}
	}
}
