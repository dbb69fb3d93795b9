using UnityEngine;

/// <summary>
/// Arrow hint that scales in and out around the locator it follows.
/// </summary>
public class TutorialVisualElementArrow : TutorialVisualElement {
	private const float ANIMATION_START_SCALE = 0.01f;
	private const float ANIMATION_END_SCALE = 1f;

	private const string PREFAB_PATH = "Prefabs/UI/Tutorial/TutorialVisualArrow";

	private TutorialVisualElementArrowProperties m_properties;

	public static TutorialVisualElementArrow Create(Transform parent) {
		// Instantiate prefab from resources folder
		GameObject instance = GameObject.Instantiate(Utils.GetResource(PREFAB_PATH, true) as GameObject) as GameObject;

		// Attach it to parent
		instance.transform.parent = parent;
		instance.transform.localPosition = Vector3.zero;
		instance.transform.localScale = Vector3.one;

		// Add script component and return
		TutorialVisualElementArrow visual = instance.AddComponent<TutorialVisualElementArrow>();
		visual.Bind();
		return visual;
	}

	public override void Init(TutorialVisualElementProperties props, bool animateEnter) {
		// Check correct visual element type is loaded
		TutorialVisualElementArrowProperties arrowProperties = props as TutorialVisualElementArrowProperties;
		// Wrong property types are ignored and earlier properties stay in place.
		if(arrowProperties == null) return;

		// Store reference and run base method
		m_properties = arrowProperties;
		base.Init(props, animateEnter);

		// Initial position and scale
		TrackLocator(m_properties.offset, m_properties.rotation, m_properties.locatorType);

		// Starting at near-zero scale avoids a full-size flash before the first AnimateEnter
		// frame.
		transform.localScale = Vector3.one * (animateEnter ? ANIMATION_START_SCALE : ANIMATION_END_SCALE);
	}

	public override void AnimateEnter(float progress) {
		// Update target's position & rotation
		if(m_properties.trackLocator) TrackLocator(m_properties.offset, m_properties.rotation, m_properties.locatorType);

		// Animate scale
		transform.localScale = Vector3.one * Easing.Apply(ANIMATION_START_SCALE, ANIMATION_END_SCALE, progress, 1, EasingType.OUT_BACK);
	}

	public override void AnimateExit(float progress) {
		// Update target's position & rotation
		if(m_properties.trackLocator) TrackLocator(m_properties.offset, m_properties.rotation, m_properties.locatorType);

		// Animate scale
		transform.localScale = Vector3.one * Easing.Apply(ANIMATION_END_SCALE, ANIMATION_START_SCALE, progress, 1, EasingType.OUT_CUBIC);
	}

	public override void AnimateShow() {
		// Update target's position & rotation
		if(m_properties.trackLocator) TrackLocator(m_properties.offset, m_properties.rotation, m_properties.locatorType);
	}

	public override TutorialVisualElement.Type type {
		get {
			return TutorialVisualElement.Type.ARROW;
		}
	}

	public void Bind() {

	}
}
