/*
 * Runs one pooled on-screen effect. Init puts a visual prefab under this object, caches its
 * tweeners, baked movie clips and the labels whose object names begin with the dynamic-text
 * prefix, and then parks in READY. Play places the effect, fills the labels, shows it and enters
 * DELAY or PLAYING. Update counts down the delay, follows an attach transform, and returns to
 * READY once no tweener is enabled and no clip loops or still plays a one-shot. Entering READY
 * rewinds everything, hides the object and puts it back under the parent recorded in Init.
 */
using UnityEngine;
using System.Collections.Generic;
using GAF.Core;
using GAFInternal.Assets;
using GAFInternal.Core;

public class OSF : MonoBehaviour
{
	private const string DYNAMIC_TEXT_PREFIX = "DynamicText";
#region State
	/// <summary>
	/// INITIAL lasts until Init finishes, READY is idle and reusable, DELAY waits out
	/// m_delayDuration, and PLAYING lasts until every animation has ended.
	/// </summary>
	private enum State
	{
		INITIAL,
		READY,
		DELAY,
		PLAYING
	}
	
	private State m_state;
	/// <summary>
	/// Seconds spent in the current state; SetState zeroes it and only DELAY advances it.
	/// </summary>
	private float m_timer;
#endregion
#region Initialization
	private Transform m_originalParent;
	private UITweener[] m_tweeners;
	private List<UILabel> m_labels;
	private GAFBakedMovieClip[] m_movieClips;
	public void Awake()
	{
	}

	public void Start()
	{
	}
	
	public void Init(string visualPath)
	{
		// Add loaded prefab to OSF GameObject
		try
		{
			// Any exception here, including one from a missing resource, is logged below and
			// initialization carries on, so the OSF still reaches READY with no visual.
			GameObject visual = Instantiate(Utils.GetResource(visualPath) as GameObject) as GameObject;
			visual.transform.parent = transform;
			visual.transform.localPosition = Vector3.zero;
			visual.transform.localScale = Vector3.one;
		}
		catch
		{
			Debug.LogError(string.Format("OSF prefab not found: '{0}'. Make sure that the path:" +
				"\n* Does not include a file extension" +
				"\n* Does not start with a '/'", visualPath));
		}
		// Save original parent
		m_originalParent = transform.parent;
		// Cache UITweener components
		m_tweeners = gameObject.GetComponentsInChildren<UITweener>(true);
		// Cache GAFBakedMovieClip components
		m_movieClips = gameObject.GetComponentsInChildren<GAFBakedMovieClip>(true);
		// Cache all dynamic text
		m_labels = new List<UILabel>();
		// Passing true also collects labels on inactive children, so labels hidden at load time
		// still receive texts.
		UILabel[] labels = gameObject.GetComponentsInChildren<UILabel>(true);
		foreach (UILabel label in labels)
		{
			if (label.gameObject.name.StartsWith(DYNAMIC_TEXT_PREFIX))
				m_labels.Add(label);
		}
		if (m_labels != null && m_labels.Count > 0)
		{
			// The name order sets which texts[] entry each label gets in Play, for example
			// DynamicText1 gets texts[0] and DynamicText2 gets texts[1]; DynamicText10 would sort
			// before DynamicText2.
			m_labels.Sort(delegate(UILabel l1, UILabel l2) { return l1.name.CompareTo(l2.name); });
		}
		// Cache UI camera
		m_uiCamera = FindObjectOfType<UICamera>().GetComponent<Camera>();
		// Reload movie clips
		if (m_movieClips != null && m_movieClips.Length > 0)
		{
			for (int i = 0; i < m_movieClips.Length; i++)
				m_movieClips[i].reload();
		}
		// Initialized!
		SetState(State.READY);
	}
#endregion
#region Update
	public void Update()
	{
		if (m_state != State.INITIAL)
		{
			// The flag is raised by SetState(PLAYING) and consumed here once, giving each clip the
			// same random sprite layer and sorting order in 0..9998.
			if (m_updateMovieLayer)
			{
				m_updateMovieLayer = false;
				for (int i = 0; i < m_movieClips.Length; i++)
				{
					int r = UnityEngine.Random.Range(0, 9999);
					m_movieClips[i].settings.spriteLayerValue = r;
					m_movieClips[i].cachedRenderer.sortingOrder = r;
				}
			}
		}
		switch (m_state)
		{
			case State.INITIAL:
				break;
				
			case State.READY:
				break;
				
			case State.DELAY:
				// With a 0.5 second delay at 60 frames per second, PLAYING starts after about 30
				// frames.
				m_timer += Time.deltaTime;
				if (m_timer >= m_delayDuration)
					SetState(State.PLAYING);
				break;
				
			case State.PLAYING:
				// Stop the OSF if its attach point was destroyed.
				if (m_attached &&
					(m_attach == null || m_attach.gameObject == null || !m_attach.gameObject.activeSelf))
				{
					// m_attached tells a destroyed or deactivated attach point apart from one that
					// was never given, so an unattached effect is not stopped here.
					SetState(State.READY);
					break;
				}
				// This stays true only while nothing is still animating; a true value at the end
				// returns the effect to READY.
				bool playing = true;
				// Check to see if all of our UITweeners are done
				foreach (UITweener t in m_tweeners)
				{
					if (t.enabled)
					{
						playing = false;
						break;
					}
				}
				// Check to see if all of our GAFBakedMovieClips are done
				if (playing)
				{
					for (int i = 0; i < m_movieClips.Length; i++)
					{
						// A clip in Loop mode always counts as busy, so an effect with a looping
						// clip stays PLAYING until Stop is called or its attach point goes away.
						if ((m_movieClips[i].getAnimationWrapMode() == GAFInternal.Core.GAFWrapMode.Once
							&& m_movieClips[i].isPlaying()) ||
							m_movieClips[i].getAnimationWrapMode() == GAFInternal.Core.GAFWrapMode.Loop)
						{
							playing = false;
							break;
						}
					}
				}
				if (playing)
				{
					SetState(State.READY);
				}
				else
				{
					if (m_attach != null)
					{
						// Following the attach point converts its world position to UI space every
						// frame and copies its world rotation.
						transform.localPosition = ConvertWolrdToUI(m_attach.position);
						transform.rotation = m_attach.rotation;
					}
				}
				break;
		}
	}
#endregion
#region Ready
	public bool ready { get { return m_state == State.READY; } }
#endregion
#region Play, PlayInWorldPosition
	/// <summary>
	/// The call does nothing unless the state is READY, so a busy instance silently ignores it;
	/// rotationAngle is in degrees about the local Z axis.
	/// </summary>
	public void Play(Vector3 pos, Transform parent, float rotationAngle = 0.0f, Transform attach = null, float delay = 0.0f, string[] texts = null)
	{
		// Make sure that this OSF is ready
		if (m_state != State.READY)
			return;
		// Cache game camera
		m_gameCamera = Camera.main;
		// Set our new parent
		transform.parent = parent;
		// Set our new position
		transform.localRotation = Quaternion.Euler(0.0f, 0.0f, rotationAngle);
		transform.localPosition = pos;
		// Attach this OSF to the given transform
		if (attach == null)
		{
			m_attach = null;
			m_attached = false;
		}
		else
		{
			m_attach = attach;
			m_attached = true;
		}
		// Set dynamic text
		if (texts != null)
		{
			for (int i= 0; i < m_labels.Count; i++)
			{
				// Labels beyond the end of texts are blanked, for example 3 labels and 2 texts
				// leave the third empty; a null texts array keeps the previous text.
				m_labels[i].text = (i < texts.Length) ? texts[i] : string.Empty;
			}
		}
		// Make us vissible
		gameObject.SetActive(true);
		// Update our state
		if (delay <= 0.0f)
		{
			SetState(State.PLAYING);
		}
		else
		{
			m_delayDuration = delay;
			SetState(State.DELAY);
		}
	}

	/// <summary>
	/// The position is converted before the READY check inside Play, so a busy instance converts it
	/// and then discards it.
	/// </summary>
	public void PlayInWorldPosition(Vector3 pos, Transform parent, float rotationAngle = 0.0f, Transform attach = null, float delay = 0.0f, string[] texts = null)
	{
		// Cache game camera
		m_gameCamera = Camera.main;
		// Convert pos to UI space
		pos = ConvertWolrdToUI(pos);
		Play(pos, parent, rotationAngle, attach, delay, texts);
	}
#endregion
#region Stop
	public void Stop()
	{
		// An instance that was never initialized is left alone, because its cached arrays do not
		// exist yet.
		if (m_state != State.INITIAL)
			SetState(State.READY);
	}
#endregion
#region Utility
	/// <summary>
	/// World to screen through the game camera, screen to world through the UI camera, then divided
	/// by the scale of the UI camera's parent; with a parent scale of 0.0025, a UI world x of 1
	/// becomes 400. m_gameCamera must have been set by Play first.
	/// </summary>
	private Vector3 ConvertWolrdToUI(Vector3 worldPos)
	{
		// Convert world to screen
		Vector3 pos = m_gameCamera.WorldToScreenPoint(worldPos);
		// Convert screen to UI space
		pos = m_uiCamera.ScreenToWorldPoint(pos);
		// Adjust position by UI scale
		pos.x /= m_uiCamera.transform.parent.localScale.x;
		pos.y /= m_uiCamera.transform.parent.localScale.y;
		// Thats all folks!
		return pos;		
	}

	private void SetState(State state)
	{
		m_state = state;
		// Every transition restarts the timer, which is what makes DELAY count from zero.
		m_timer = 0.0f;
		switch (m_state)
		{
			case State.INITIAL:
				break;
				
			case State.READY:
				// Detach
				m_attach = null;
				m_attached = false;
				// Reset position
				this.transform.position = Vector3.zero;
				this.transform.rotation = Quaternion.identity;
				// Reset UITweeners
				if (m_tweeners != null)
				{
					foreach(UITweener t in m_tweeners)
					{
						if (t != null)
						{
							t.ResetToBeginning();
						}
					}
				}
				// Reload GAFMovieClips
				if (m_movieClips != null)
				{
					for (int i = 0; i < m_movieClips.Length; i++)
					{
						if (m_movieClips[i] != null)
						{
							try
							{
								m_movieClips[i].stop();
								m_movieClips[i].reload();
							}
							catch (System.Exception)
							{
								Debug.LogError(m_movieClips[i].name);
							}
						}
					}
				}
				// The object is deactivated before it is reparented to the parent recorded in
				// Init, so it leaves the scene hidden.
				this.gameObject.SetActive(false);
				this.transform.parent = m_originalParent;
				break;
				
			case State.DELAY:
				break;
				
			case State.PLAYING:
				// Play all UITweeners from the start
				if (m_tweeners != null)
				{
					foreach (UITweener t in m_tweeners)
					{
						// Every tweener is restarted from its beginning; unlike the READY branch,
						// there is no null check here.
						t.PlayForward();
					}
				}
				// Play all GAFMovieClips
				if (m_movieClips != null)
				{
					for (int i = 0; i < m_movieClips.Length; i++)
					{
						m_movieClips[i].gotoAndPlay(0);
						if (m_movieClips[i].cachedRenderer != null)
						{
							// The flag is set only if at least one clip has a cached renderer, and
							// Update applies it on the next frame.
							m_updateMovieLayer = true;
						}
					}
				}
				break;
		}
	}
#endregion
#region Attachment
	/// <summary>
	/// The transform being followed while PLAYING; it is cleared on every return to READY.
	/// </summary>
	private Transform	m_attach;
	private bool		m_attached;
	#endregion
#region Delay
	private float		m_delayDuration;
#endregion
#region Stitching
	private Camera		m_uiCamera;
	private Camera		m_gameCamera;
	/// <summary>
	/// One-shot request for Update to randomize the sprite layer and sorting order of every clip.
	/// </summary>
	private bool		m_updateMovieLayer;
#endregion
}
