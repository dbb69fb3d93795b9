/*
 * Frames a rectangle with four child edge objects named Left, Right, Top and Bottom. The edges are
 * placed either around the first collider under the element's locator or around a fixed rect from
 * its properties. Create instantiates the prefab and binds the edges before Init runs; Init caches
 * the collider and places the edges. The Animate methods re-place the edges each frame only when
 * trackLocator is set. There is no enter or exit animation, and progress is ignored.
 */
using UnityEngine;

public class TutorialVisualElementBlocker : TutorialVisualElement {
	private const string PREFAB_PATH = "Prefabs/UI/Tutorial/TutorialVisualBlocker";

	private TutorialVisualElementBlockerProperties m_properties;
	private GameObject m_left;
	private GameObject m_right;
	private GameObject m_top;
	private GameObject m_bottom;

	private Collider m_locatorCollider;

	public static TutorialVisualElementBlocker Create(Transform parent) {
		// Instantiate prefab from resources folder
		GameObject instance = GameObject.Instantiate(Utils.GetResource(PREFAB_PATH, true) as GameObject) as GameObject;

		// Attach it to parent
		instance.transform.parent = parent;
		instance.transform.localPosition = Vector3.zero;
		instance.transform.localScale = Vector3.one;

		// Add script component and return
		TutorialVisualElementBlocker visual = instance.AddComponent<TutorialVisualElementBlocker>();
		visual.Bind();
		return visual;
	}

	public override void Init(TutorialVisualElementProperties props, bool animateEnter) {
		// Check correct visual element type is loaded
		TutorialVisualElementBlockerProperties blockerProperties = props as TutorialVisualElementBlockerProperties;
		// Properties of any other type are ignored, so earlier properties and edge placement stay
		// as they were.
		if(blockerProperties == null) return;

		// Store reference and run base method
		m_properties = blockerProperties;
		base.Init(props, animateEnter);

		// Cache locator's collider
		m_locatorCollider = null;
		if(m_locator != null) {
			// Passing true includes inactive children; only the first collider found is used.
			Collider[] colliders = m_locator.GetComponentsInChildren<Collider>(true);
			if(colliders != null && colliders.Length > 0) {
				m_locatorCollider = colliders[0];
			}
		}

		// Initial position
		TrackLocator(m_properties.offset, m_properties.rotation, m_properties.locatorType);
	}

	/// <summary>
	/// The offset, rotation and locatorType arguments are not used here. Each edge changes only one
	/// coordinate and keeps its other current values.
	/// </summary>
	protected override void TrackLocator(Vector3 offset, Quaternion rotation, LocatorType locatorType) {
		// Adapt blocker to locator rect
		if(m_locatorCollider != null) {
			// Apply world bounds of the locator
			m_left.transform.position = new Vector3(m_locatorCollider.bounds.min.x, m_left.transform.position.y, m_left.transform.position.z);
			m_right.transform.position = new Vector3(m_locatorCollider.bounds.max.x, m_right.transform.position.y, m_right.transform.position.z);
			m_top.transform.position = new Vector3(m_top.transform.position.x, m_locatorCollider.bounds.max.y, m_top.transform.position.z);
			m_bottom.transform.position = new Vector3(m_bottom.transform.position.x, m_locatorCollider.bounds.min.y, m_bottom.transform.position.z);
		} else {
			// Apply local bounds of the rect
			m_left.transform.localPosition = new Vector3(m_properties.rect.xMin, m_left.transform.localPosition.y, m_left.transform.localPosition.z);
			m_right.transform.localPosition = new Vector3(m_properties.rect.xMax, m_right.transform.localPosition.y, m_right.transform.localPosition.z);
			m_top.transform.localPosition = new Vector3(m_top.transform.localPosition.x, m_properties.rect.yMax, m_top.transform.localPosition.z);
			m_bottom.transform.localPosition = new Vector3(m_bottom.transform.localPosition.x, m_properties.rect.yMin, m_bottom.transform.localPosition.z);
		}
	}

	public override void AnimateEnter(float progress) {
		// Update target's position & rotation
		if(m_properties.trackLocator) TrackLocator(m_properties.offset, m_properties.rotation, m_properties.locatorType);
	}

	public override void AnimateExit(float progress) {
		// Update target's position & rotation		
		if(m_properties.trackLocator) TrackLocator(m_properties.offset, m_properties.rotation, m_properties.locatorType);
	}

	public override void AnimateShow() {
		// Update target's position & rotation
		if(m_properties.trackLocator) TrackLocator(m_properties.offset, m_properties.rotation, m_properties.locatorType);
	}

	public override TutorialVisualElement.Type type {
		get {
			return TutorialVisualElement.Type.BLOCKER;
		}
	}

	/// <summary>
	/// Looks up the edge children by name; Init and TrackLocator depend on all four being bound.
	/// </summary>
	public void Bind() {
		Utils.BindGameObject(ref m_left, "Left", transform);
		Utils.BindGameObject(ref m_right, "Right", transform);
		Utils.BindGameObject(ref m_top, "Top", transform);
		Utils.BindGameObject(ref m_bottom, "Bottom", transform);
	}
}
