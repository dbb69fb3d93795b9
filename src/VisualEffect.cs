using System;
using GAF.Core;
using UnityEngine;

/// <summary>
/// Clicking any child in the scene view selects this object instead.
/// </summary>
[SelectionBase]
public class VisualEffect : MonoBehaviour
{
    public bool ready
    {
        get { return m_state == State.READY; }
    }

    public float duration
    {
        get
        {
            // Only movie clips count; particles and animations are ignored. For example, clips of
            // 1.5 and 2.0 give 2.0, and no clips give 0.
            float _d = 0.0f;

            if (m_movieClips != null)
            {
                for (int _i = 0; _i < m_movieClips.Length; ++_i)
                {
                    _d = Mathf.Max(_d, m_movieClips[_i].duration());
                }
            }

            return _d;
        }
    }

	private enum State
	{
		INITIAL,
		READY,
		PLAYING,
	}

    /// <summary>
    /// Callback type for visual effects
    /// </summary>
    /// <param name="effect">Effect.</param>
    public delegate void OnFinished(VisualEffect effect);

    // ---------------------------------------------------------------------------------------------
    public void Awake()
	{
	}

    // ---------------------------------------------------------------------------------------------
    public void Start()
	{
	}

    // ---------------------------------------------------------------------------------------------
    public void Init(string visualPath)
    {
        // Load visual effect prefab.
        try
        {
            // A missing resource also ends up in the catch. The effect still becomes ready,
            // playing whatever child components already exist.
            var _p = Instantiate(Utils.GetResource(visualPath, true) as GameObject) as GameObject;
            _p.transform.parent = transform;
            _p.transform.localPosition = Vector3.zero;
        }
        catch
        {
            Debug.LogWarning(string.Format("Visual effect prefab not found: '{0}'. Make sure that the path:\n* Does not include a file extension\n* Does not start with a '/'", visualPath));
        }

        // Cache effect elements.
        m_animations = gameObject.GetComponentsInChildren<Animation>(true);
		// Inactive children are included, because the object is deactivated whenever it is ready.
		m_particles = gameObject.GetComponentsInChildren<ParticleSystem>(true);
        m_movieClips = gameObject.GetComponentsInChildren<GAFBakedMovieClip>(true);

        // Rename game object to make it more obvious which visual effect it is.
        gameObject.name = visualPath;

        // Set to ready state.
        SetState(State.READY);
    }

    // ---------------------------------------------------------------------------------------------
    private void Update ()
    {
        // Assign random sorting layers to the movie clips on the update after they were started.
        if (m_updateMovieLayer)
        {
            // Runs one frame after play starts. Update only runs while the object is active.
            m_updateMovieLayer = false;
            for (int _i = 0; _i < m_movieClips.Length; ++_i)
            {
                // Each clip gets its own value from 0 to 9998, written to both the GAF settings
                // and the renderer.
                int _layer = UnityEngine.Random.Range(0, 9999);
                m_movieClips[_i].settings.spriteLayerValue = _layer;
                m_movieClips[_i].cachedRenderer.sortingOrder = _layer;
            }
        }
    }

    // ---------------------------------------------------------------------------------------------
    /// <summary>
    /// Normal update function of visual effect
    /// </summary>
    public void LateUpdate()
	{
        switch (m_state)
        {
        //---------------------------------
        case State.INITIAL:
            {
                // An effect never passed through Init keeps itself hidden.
                gameObject.SetActive(false);
                break;
            }

        //---------------------------------
        case State.READY:
            {
                break;
            }

        //---------------------------------
        case State.PLAYING:
            {
                // If attached object is no longer valid, stop playing and go back to being ready.
                if (m_attached && (m_attach == null || m_attach.gameObject == null || !m_attach.gameObject.activeInHierarchy))
                {
                    SetState(State.READY);
                    break;
                }

                // If there's nothing to play, just position it instantly.
                if (m_particles.Length <= 0 && m_animations.Length <= 0 && m_movieClips.Length <= 0)
                {
                    if (m_attach != null)
                    {
                        transform.position = m_attach.position;
                        transform.rotation = m_attach.rotation;
                        // Target local scale times play scale, per axis. For example, (2,2,1) and
                        // (0.5,0.5,1) give (1,1,1).
                        transform.localScale = new Vector3(
                            m_attach.localScale.x * m_scale.x,
                            m_attach.localScale.y * m_scale.y,
                            m_attach.localScale.z * m_scale.z);
                    }
                    break;
                }

                // First check particle systems.
                bool _stopped = true;
                for (int _i = 0; _i < m_particles.Length; ++_i)
                {
                    if (m_particles[_i].IsAlive())
                    {
                        _stopped = false;
                        break;
                    }
                }

                // If particles have stopped, check animations.
                if (_stopped)
                {
                    for (int _i = 0; _i < m_animations.Length; ++_i)
                    {
                        if (m_animations[_i].isPlaying)
                        {
                            _stopped = false;
                            break;
                        }
                    }
                }

                // If animations have stopped, check movie clips.
                if (_stopped)
                {
                    for (int _i = 0; _i < m_movieClips.Length; ++_i)
                    {
                        // A looping clip always counts as playing, so the effect never finishes by
                        // itself while it holds one.
                        if ((m_movieClips[_i].getAnimationWrapMode() == GAFInternal.Core.GAFWrapMode.Once && m_movieClips[_i].isPlaying()) ||
                            (m_movieClips[_i].getAnimationWrapMode() == GAFInternal.Core.GAFWrapMode.Loop))
                        {
                            _stopped = false;
                            break;
                        }
                    }
                }

                // Check if whole visual effect has stopped.
                if (_stopped)
                {
                    if (m_callback != null)
                    {
                        // Called before SetState(READY) clears it, so it fires at most once per
                        // play.
                        m_callback(this);
                    }

                    SetState(State.READY);
                }

                // Otherwise just keep updating transform if attached.
                else if (m_attach != null)
                {
                    transform.position = m_attach.position;
                    transform.rotation = m_attach.rotation;
                    transform.localScale = new Vector3(
                        m_attach.localScale.x * m_scale.x, 
                        m_attach.localScale.y * m_scale.y, 
                        m_attach.localScale.z * m_scale.z);
                }

                break;
            }
        }
	}

    //---------------------------------------------------------------------------------------------
    /// <summary>
    /// Play the visual effect
    /// </summary>
    /// <param name="pos">Pos.</param>
    /// <param name="rotation">Optional rotation.</param>
    /// <param name="scale">Optional scale.</param>
    /// <param name="attach">Optional attach transform to drag the position with.</param>
    /// <param name="callback">Optional callback when effect has ended.</param>
    public void Play(Vector3 pos, Quaternion rotation = default(Quaternion), Vector3 scale = default(Vector3), Transform attach = null, OnFinished callback = null)
    {
        // Override scale if not manually specified.
        if (scale.magnitude <= 0.0f)
        {
            // An omitted scale is the zero vector, which means unscaled.
            scale = Vector3.one;
        }

        // Only play the effect if not already playing.
        if (m_state != State.READY)
        {
            // A playing effect must finish or be stopped before it can be played again.
            return;
        }

        // Set variables.
        transform.position = pos;
        transform.rotation = rotation;
        transform.localScale = scale;
        m_scale = scale;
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
        m_callback = callback;

        // Show visual effect.
        gameObject.SetActive(true);

        // Go to playing state.
        SetState(State.PLAYING);
    }

    // ---------------------------------------------------------------------------------------------
    /// <summary>
    /// Stop the playing of this visual effect.
    /// </summary>
    public void Stop()
    {
        if (m_state == State.PLAYING)
        {
            // Stopping does not invoke the callback.
            SetState(State.READY);
        }
    }

    // ---------------------------------------------------------------------------------------------
    /// <summary>Sets the state.</summary>
    /// <param name="state">State.</param>
    private void SetState(State state)
	{
		m_state = state;

		switch (m_state)
		{
		//---------------------------------
		case State.INITIAL:
			{
				break;
			}

		//---------------------------------
		case State.READY:
			{
                // Clear attached transform + callback.
                m_attach = null;
                m_attached = false;
                // Cleared so that a later play cannot call an earlier caller's callback.
                m_callback = null;

                // Reset transform.
                transform.position = Vector3.zero;
                transform.rotation = Quaternion.identity;
                transform.localScale = Vector3.one;
                
                // Stop all particle systems.
				for (int _i = 0; _i < m_particles.Length; ++_i)
				{
					m_particles[_i].Stop();
                    // Clear also removes particles already emitted, so nothing lingers once the
                    // effect is reused.
                    m_particles[_i].Clear();
				}

                // Stop all animations.
				for (int _i = 0; _i < m_animations.Length; ++_i)
				{
					m_animations[_i].Rewind();
				}

                // Stop all movie clips.
                for (int _i = 0; _i < m_movieClips.Length; ++_i)
                {
                    try
                    {
                        m_movieClips[_i].stop();
                    }
                    catch (Exception)
                    {
                        // The loop carries on, so one failing clip does not leave the other clips
                        // running.
                        Debug.LogError(m_movieClips[_i].name);
                    }
                }

                // Hide visual effect.
                gameObject.SetActive(false);
                break;
			}

		//---------------------------------
		case State.PLAYING:
			{
                // Start all particle systems.
				for (int _i = 0; _i < m_particles.Length; ++_i)
				{
					// true includes child particle systems.
					m_particles[_i].Play(true);
				}

                // Start all animations.
				for (int _i = 0; _i < m_animations.Length; ++_i)
				{
					m_animations[_i].Play();
				}

                // Start all movie clips.
                for (int _i = 0; _i < m_movieClips.Length; ++_i)
                {
                    // Always restarts from frame 0, whatever frame the clip stopped on.
                    m_movieClips[_i].gotoAndPlay(0);

                    // If any movie clip is working with sorting order values, schedule new layer values to be generated on the next update.
                    if (m_movieClips[_i].cachedRenderer != null)
                    {
                        m_updateMovieLayer = true;
                    }
                }
                break;
			}
		}
	}

    private State m_state;

    /// <summary>
    /// Animations in effect
    /// </summary>
    private Animation[] m_animations;

    /// <summary>
    /// Particles effects in effect
    /// </summary>
    private ParticleSystem[] m_particles;

    private GAFBakedMovieClip[] m_movieClips;

    /// <summary>
    /// Optional transform to attach effect to when playing.
    /// </summary>
    private Transform m_attach;

    /// <summary>
    /// State holding whether this visual effect is attached to another, moving, game object.
    /// </summary>
    private bool m_attached;

    /// <summary>
    /// Saved initial visual effect scale value.
    /// </summary>
    private Vector3 m_scale;

    private bool m_updateMovieLayer;

    /// <summary>
    /// Optional callback
    /// </summary>
    private OnFinished m_callback;
}
