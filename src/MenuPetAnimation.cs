/*
 * Shows a pet's GAF animation as a child of this object in menus. Show stores the display settings
 * and calls LoadImmediate, which clears the old children (except the spinner) and the background
 * effect, loads the pet's model prefab and passes it to OnResourceLoaded. OnResourceLoaded
 * instantiates the prefab, attaches a GAFAnimationHandler, sets up its movie clip, can add a
 * background effect one sprite layer behind, and starts idle or the requested clip. While in the
 * LOADING state, Update polls the pending ResourceRequest from LoadAsync and finishes setup when
 * it is done. The layer and color members write into the movie clip settings and then reload it.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using GAF;
using GAF.Assets;
using GAF.Core;
using GAF.Objects;

[SelectionBase]
public class MenuPetAnimation : MonoBehaviour {
	#region Constants
	/// <summary>
	/// Sets pixels per unit as 1 / zoom and divides the background effect scale, so at this default
	/// that scale factor is exactly 1.
	/// </summary>
	public const float DEFAULT_ZOOM_FACTOR = 1.55f;
	/// <summary>
	/// Exclusive upper bound for the random sprite layer value picked when Show gets a negative
	/// layerValue.
	/// </summary>
	public const int MAX_ANIMATION_LAYER_VALUE = 9990;

	private const string BACKGROUND_EFFECT_PREFAB_PATH = "Prefabs/UI/General/UI_Pet_Intro_Effect";
	private const bool ASYNC_LOADING_ENABLED = false;
	#endregion

	#region Non-Public Attributes
	private State m_state = State.IDLE;
	private float m_timer;

	private PetProperties m_petProperties;
	private GAFAnimationHandler m_animation;
	private GAFAnimationHandler m_backgroundEffect;
	private bool m_loop;

	private GameObject m_visual;
	/// <summary>
	/// Taken from the first CircleCollider2D found in the prefab and used only to size the
	/// background effect. It keeps its previous value when no collider is found.
	/// </summary>
	private float m_colliderRadius;
	private int m_layerValue;
	private float m_zoomFactor;
	private bool m_showBackgroundEffect;
	private string m_playOnLoad;
	private bool m_useAssetBundles;
	private Spinner m_spinner;
    private ResourceRequest m_resourceRequest;
    #endregion

	#region Overrides
	/// <summary>
	/// Takes the first Spinner among the children, including inactive ones, and hides it. Later
	/// child clearing always skips it so it can be reused.
	/// </summary>
	public void Awake() {
		var spinners = GetComponentsInChildren<Spinner>(true);
		m_spinner = (spinners == null || spinners.Length < 1) ? null : spinners[0];
		if(m_spinner != null) m_spinner.gameObject.SetActive(false);
		m_useAssetBundles = HatchWrapper.HatchAssetBundlesManager.Instance != null && HatchWrapper.HatchAssetBundlesManager.Instance.isReady;
	}
	#endregion

	#region Public Methods
	public void Show(PetProperties petProperties, int layerValue = -1, float zoomFactor = DEFAULT_ZOOM_FACTOR, bool backgroundEffect = false, bool immediate = false, string playOnLoad = null) {
		// False when no pet was shown yet. When true, the existing visual is kept and only its
		// settings are reapplied.
		var samePet = m_petProperties != null && m_petProperties.id == petProperties.id;
		m_petProperties = petProperties;
		m_layerValue = layerValue;
        m_zoomFactor = zoomFactor;
		m_showBackgroundEffect = backgroundEffect;
		m_playOnLoad = playOnLoad;
		LoadImmediate(samePet);
	}

	/// <summary>
	/// Iterates backwards because DestroyImmediate removes each child at once, which shifts the
	/// indices of the remaining children.
	/// </summary>
	public void Hide() {
		for(int i = transform.childCount - 1; i >= 0; i--) {
			Transform child = transform.GetChild(i);
            if(m_spinner == null || child != m_spinner.transform) DestroyImmediate(child.gameObject);
		}
		if(m_backgroundEffect != null) {
			Destroy(m_backgroundEffect.gameObject);
			m_backgroundEffect = null;
		}
		m_backgroundEffect = null;
		m_petProperties = null;
	}

	public void Update() {
		// Unscaled time keeps the timer running when the game time scale is zero.
		m_timer += Time.unscaledDeltaTime;
		switch(m_state) {
			case State.IDLE: {
				// Do nothing
			} break;

			case State.LOADING: {
                if(m_resourceRequest.isDone) {
                    if(m_spinner != null) m_spinner.gameObject.SetActive(false);
                    OnResourceLoaded(m_resourceRequest.asset as GameObject);
                    m_resourceRequest = null;
					SetState(State.IDLE);
				}
			} break;
		}
	}

	public void Play(string id, bool loop = false) {
		// Ignored while loading or when no handler exists. m_loop is read later by
		// OnAnimationSequenceOver.
		if(m_state != State.IDLE || m_animation == null) return;
		m_loop = loop;
		m_animation.Play(id, false);
	}

	public void Reload() {
		if(m_animation != null && m_animation.movieClip != null) {
			m_animation.movieClip.reload();
		}
	}
	#endregion

	#region Getters / Setters
	public bool ready { get { return m_state == State.IDLE && m_animation != null; } }

	public GAFAnimationHandler animationHanlder { get { return m_animation; } }

	public int layerValue {
		// Returns 0 when there is no movie clip.
		get { return m_animation != null && m_animation.movieClip != null ? m_animation.movieClip.settings.spriteLayerValue : 0; }
		set { 
			if(m_animation != null && m_animation.movieClip != null) {
				m_animation.movieClip.settings.spriteLayerValue = value;
				m_animation.movieClip.reload();
			}
		}
	}

	public Color color {
		// Alpha is folded into a premultiplied offset, and the multiplier alpha is forced to 1.
		// For example, (1,0,0,0.5) gives multiplier (1,0,0,1), offset (0.5,0,0,0) and an
		// individual material. An alpha of 0 gives a zero offset and a shared material.
		set { SetColor(new Color(value.r, value.g, value.b, 1f), new Vector4(value.r * value.a, value.g * value.a, value.b * value.a, 0f), value.a > 0f); }
	}

	public void SetColor(Color color, bool individualMaterial) {
		// Uses the color itself, including alpha, as the offset.
		SetColor(color, new Vector4(color.r, color.g, color.b, color.a), individualMaterial);
	}

	public void SetColor(Color color, Vector4 offset, bool individualMaterial) {
		if(m_animation != null && m_animation.movieClip != null) {
			m_animation.movieClip.settings.animationColorMultiplier = color;
			m_animation.movieClip.settings.animationColorOffset = offset;
			m_animation.movieClip.settings.hasIndividualMaterial = individualMaterial;
			m_animation.movieClip.reload();
		}
	}
	#endregion

	#region Non-Public Methods
	/// <summary>
	/// Destroy is deferred, so iterating the transform while destroying is fine, and the children
	/// disappear at the end of the frame. A null pet clears the handler and stops. On the same-pet
	/// path a null resource tells OnResourceLoaded to reconfigure the existing m_visual.
	/// </summary>
	private void LoadImmediate(bool samePet = false) {
		if(!samePet) {
			foreach(Transform child in transform) {
	            if(m_spinner == null || child != m_spinner.transform) Destroy(child.gameObject);
			}

			if(m_backgroundEffect != null) {
				Destroy(m_backgroundEffect.gameObject);
				m_backgroundEffect = null;
			}

			if(m_petProperties == null) {
				m_animation = null;
				return;
			}
		}

		if(!samePet) {
			OnResourceLoaded(Utils.GetResource(m_petProperties.resources.model, true) as GameObject);	
		} else {
			OnResourceLoaded(null);
		}

		SetState(State.IDLE);
	}

	private void LoadAsync() {
		if(m_spinner != null) m_spinner.gameObject.SetActive(true);
		foreach(Transform child in transform) {
            if(m_spinner == null || child != m_spinner.transform) Destroy(child.gameObject);
		}

		if(m_backgroundEffect != null) {
			Destroy(m_backgroundEffect.gameObject);
			m_backgroundEffect = null;
		}

		if(m_petProperties == null) {
			m_animation = null;
			return;
		}

        // The request priority comes from the layerValue getter, which is 0 when there is no movie
        // clip.
        m_resourceRequest = Resources.LoadAsync(m_petProperties.resources.model);
        m_resourceRequest.priority = layerValue;

		SetState(State.LOADING);
	}

	private void OnResourceLoaded(GameObject resource) {
		try {
			if (resource != null) {
				m_visual = Instantiate(resource);
				m_animation = m_visual.AddComponent<GAFAnimationHandler>();
				m_animation.Init(m_visual.transform, OnAnimationSequenceOver, OnAnimationTriggerFired);
			}
			// On the same-pet path resource is null and the previous m_visual keeps its existing
			// handler. An exception in this method is logged and leaves no handler, so the pet is not
			// ready.
			m_visual.transform.parent = transform;
			m_visual.transform.localPosition = Vector3.zero;
			m_visual.transform.localScale = Vector3.one;
			m_visual.transform.localRotation = Quaternion.identity;
			Utils.SetLayer(m_visual.transform, gameObject.layer);
            // A zoom of 1.55 gives about 0.645 pixels per unit.
            m_animation.movieClip.settings.pixelsPerUnit = 1f / m_zoomFactor;
            m_animation.movieClip.settings.ignoreTimeScale = true;
			m_animation.movieClip.settings.spriteLayerID = 0;
			m_animation.movieClip.settings.spriteLayerName = "Default";
			// A negative layerValue picks a random value from 0 to 9989.
			m_animation.movieClip.settings.spriteLayerValue = m_layerValue < 0 ? UnityEngine.Random.Range(0, MAX_ANIMATION_LAYER_VALUE) : m_layerValue;
			m_animation.movieClip.settings.hasIndividualMaterial = true;
			m_animation.movieClip.settings.cacheStates = false;
			m_animation.movieClip.reload();
			// Includes inactive colliders. They are all destroyed below, after the background
			// effect has been sized from the first one.
			var colliders = m_visual.GetComponentsInChildren<CircleCollider2D>(true);
			if(colliders != null && colliders.Length > 0 && colliders[0] != null) {
				m_colliderRadius = colliders[0].radius;
			}

			if(m_backgroundEffect != null) {
				Destroy(m_backgroundEffect.gameObject);
				m_backgroundEffect = null;
			}
			if(m_showBackgroundEffect) {
				// Its sprite layer value is one below the pet's so that it sorts just behind the
				// pet.
				m_backgroundEffect = GAFAnimationHandler.Create(BACKGROUND_EFFECT_PREFAB_PATH, transform, null, null, "Default", m_animation.movieClip.settings.spriteLayerValue - 1);
				// A radius of 0 or less falls back to 0.5. For example, radius 2 at zoom 3.1 gives
				// a scale of 2 × 2 = 4.
				m_backgroundEffect.transform.localScale = Vector3.one * (m_colliderRadius <= 0f ? 0.5f : m_colliderRadius) * (m_zoomFactor / DEFAULT_ZOOM_FACTOR);
				m_backgroundEffect.movieClip.reload();
			}

			for(int i = 0; i < colliders.Length; i++) {
				Destroy(colliders[i]);
			}

			if(m_animation != null) {
				// A requested clip plays once, and idle is queued to loop after it.
				if(string.IsNullOrEmpty(m_playOnLoad)) {
					m_animation.Play("idle", true);
				} else {
					m_animation.Play(m_playOnLoad, false);
					m_animation.PlayQueued("idle", true);
				}
			}
		} catch(Exception e) {
			Debug.LogWarningFormat("Failed to set up the pet animation ({0})", e.Message);
			m_animation = null;
		}
	}

	/// <summary>
	/// With m_loop set, the finished sequence restarts. Otherwise any sequence other than a looping
	/// idle falls back to idle.
	/// </summary>
	private void OnAnimationSequenceOver(GAFAnimationHandler handler, string id) {
		if(m_loop) {
			handler.Play(id, false);
		} else if(handler.movieClip.settings.wrapMode != GAFInternal.Core.GAFWrapMode.Loop || id != "idle") {
			handler.Play("idle", false);
		}
	}

	private void OnAnimationTriggerFired(GAFAnimationHandler handler, string id, uint frame, List<string> param) { 
	}

	/// <summary>
	/// Each state change restarts m_timer from zero.
	/// </summary>
	private void SetState(State state) {
		this.m_state = state;
		m_timer = 0f;
		switch(this.m_state) {
			case State.IDLE: {

			} break;

			case State.LOADING: {

			} break;
		}
	}
	#endregion

	#region Non-Public Classes
	private enum State {
		IDLE,
		LOADING
	}
	#endregion
}
