using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Small behaviour for managing animated characters on screens. Simplifies
/// the process of loading the proper character in a screen.
/// </summary>
[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Used as a component by instance through code in other places.")]
public class DebugCharacterAnimation : MonoBehaviour {
    //------------------------------------------------------------------------//
    // CONSTANTS															  //
    //------------------------------------------------------------------------//
    private const float DEFAULT_ZOOM_FACTOR = 1.55f; // GEMS track (-4)
    /// <summary>
    /// Upper bound, exclusive, for the random sprite layer value picked when the caller passes a
    /// negative layer.
    /// </summary>
    public const int MAX_ANIMATION_LAYER_VALUE = 9990;	// (GAFINTERNAL2-403)

    //------------------------------------------------------------------------//
    // MEMBERS															      //
    //------------------------------------------------------------------------//
    // Character visual
    // Visual handling
    private GAFAnimationHandler m_animation = null;

    // Animations
    private bool m_loop = false;
    /// <summary>
    /// Root of the instantiated character prefab, parented under this transform.
    /// </summary>
    private GameObject m_visual = null;
    private List<string> m_sequences = null;

    //------------------------------------------------------------------------//
    // GENERIC METHODS														  //
    //------------------------------------------------------------------------//
    /// <summary>
    /// First update call.
    /// </summary>
    public void Awake()
    {
    }

    /// <summary>
    /// First frame update.
    /// </summary>
    public void Start() {
    }

    //------------------------------------------------------------------------//
    // PUBLIC METHODS														  //
    //------------------------------------------------------------------------//
    /// <summary>
    /// Load a character at the given path
    /// </summary>
    /// <param name="path">Path to the character prefab.</param>
    /// <param name="layerValue">Sprite layer value, random if negative.</param>
    /// <param name="zoomFactor">Zoom factor applied to the animation.</param>
    public void Show(string path, int layerValue = -1, float zoomFactor = DEFAULT_ZOOM_FACTOR) {
        // Load the resource
        Load(path, layerValue, zoomFactor);

        // Show the animation
        if (m_animation != null) {
            // Idle always loops on show; a failed or empty load leaves the animation null and
            // nothing plays.
            m_animation.Play("idle", true);
        }
    }

    /// <summary>
    /// Hides and unloads currently loaded character visual.
    /// </summary>
    public void Hide() {
        // Destroy all children in the container
        // Make sure to use DestroyImmediate, since theoretically we can call Load and then call other methods right
        // away (for example to preview a pet animation in pet list screen), so we can't wait a frame.
        for (int i = transform.childCount - 1; i >= 0; --i) {
            // DestroyImmediate removes the children before the method returns, so the transform's
            // child list is already empty for the next call.
            DestroyImmediate(transform.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Play the following animation sequence.
    /// </summary>
    /// <param name="id">Id of the animation sequence to play.</param>
    /// <param name="loop">Whether the animation should loop.</param>
    public void Play(string id, bool loop = true) {
        // Play the animation
        m_loop = loop;
        // Throws if no character is loaded. The loop flag is only stored here and the handler is
        // told not to loop.
        m_animation.Play(id, false);
    }

    /// <summary>
    /// Gets a reference to the visual.
    /// </summary>
    public GAFAnimationHandler animationHanlder {
        get {
            return m_animation;
        }
    }

    /// <summary>
    /// Gets the list of the available animation sequences.
    /// </summary>
    public List<string> sequences {
        get {
            return m_sequences;
        }
    }

    /// <summary>
    /// Layer value in the current animation clip (useful for camera who render specific layers).
    /// </summary>
    public int layerValue {
        get {
            if (m_animation != null && m_animation.movieClip != null) {
                // Returns 0 when nothing is loaded, which cannot be told apart from a real layer
                // value of 0.
                return m_animation.movieClip.settings.spriteLayerValue;
            } else {
                return 0;
            }
        }
        set {
            if (m_animation != null && m_animation.movieClip != null) {
                m_animation.movieClip.settings.spriteLayerValue = value;
                // The clip must be reloaded for a changed layer value to take effect; with nothing
                // loaded the value is dropped.
                m_animation.movieClip.reload();
            }
        }
    }

    //------------------------------------------------------------------------//
    // INTERNAL METHODS														  //
    //------------------------------------------------------------------------//
    /// <summary>
    /// Loads a new character.
    /// </summary>
    /// <param name="path">Path to the character prefab.</param>
    /// <param name="layerValue">Sprite layer value, random if negative.</param>
    /// <param name="zoomFactor">Zoom factor applied to the animation.</param>
    private void Load(string path, int layerValue, float zoomFactor) {
        // Hide previous character
        foreach (Transform t in transform) {
            // Destroy is deferred to the end of the frame, so the old visual still exists
            // alongside the new one until then.
            GameObject.Destroy(t.gameObject);
        }

        // Check path
        if (string.IsNullOrEmpty(path)) {
            // Don't load, just clean up and return
            m_animation = null;
            // An empty path counts as unloading: both the handler and the sequence list become
            // null.
            m_sequences = null;
            return;
        }

        // Try to load the new asset
        try {
            // Instantiate prefab and attach animation handler component
			m_visual = GameObject.Instantiate<GameObject>(Utils.GetResource(path, true) as GameObject);
            // The handler is added to the fresh instance, so each load gets its own handler with
            // its callbacks bound.
            m_animation = m_visual.AddComponent<GAFAnimationHandler>();
            m_animation.Init(m_visual.transform, OnAnimationSequenceOver, OnAnimationTriggerFired);

            // Visual setup
            m_visual.transform.parent           = transform;
            m_visual.transform.localPosition    = Vector3.zero;
            m_visual.transform.localScale       = Vector3.one;
            m_visual.transform.localRotation    = Quaternion.identity;
            // Takes this object's layer so cameras that render only that layer also see the
            // character.
            Utils.SetLayer(m_visual.transform, gameObject.layer);

            // GAF animation setup
            // Pixels per unit determines the scale factor between GAF's pixels and Unity’s units. One unit is equal to a Sprite's height in world space when its Pixels per unit value is 100.
            // Higher values will reduce the size of Sprites in the world.
            m_animation.movieClip.settings.pixelsPerUnit = (1f / zoomFactor);
            m_animation.movieClip.settings.ignoreTimeScale = true;			// Ignoring Time.timeScale to avoid pausing animations along with the game
            m_animation.movieClip.settings.spriteLayerID = 0;				// No idea what is this, but keeping it, or Unity won't be able to find "Default" layer
            m_animation.movieClip.settings.spriteLayerName = "Default";
            // A negative layerValue picks a random value in [0, 9990) so characters shown together
            // are unlikely to share a layer value.
            m_animation.movieClip.settings.spriteLayerValue = (layerValue < 0)? Random.Range(0, MAX_ANIMATION_LAYER_VALUE) : layerValue;
            m_animation.movieClip.settings.hasIndividualMaterial = true;
            m_animation.movieClip.settings.cacheStates = false;
            // Reload applies all the settings above; any setting changed after this needs another
            // reload.
            m_animation.movieClip.reload();

            // GEMS-4037 Remove colliders from the animations.
            var collidersInGAFchildren = m_visual.GetComponentsInChildren<Collider2D>(true);
            for (var i = 0; i < collidersInGAFchildren.Length; i++) {
                // Every 2D collider, inactive ones included, is destroyed, so the preview never
                // catches physics or clicks.
                Destroy(collidersInGAFchildren[i]);
            }

            // Store list of sequences
            m_sequences = new List<string>();
            // Only the first timeline's sequences are listed; an asset with no timelines throws
            // here and ends in the catch.
            List<GAFInternal.Data.GAFSequenceData> sequences = m_animation.movieClip.asset.getSequences((int)m_animation.movieClip.asset.getTimelines()[0].id);
            for (int i = 0; i < sequences.Count; ++i) {
                GAFInternal.Data.GAFSequenceData data = sequences[i];
                // "Default" is skipped only when other sequences exist, so the list is never
                // emptied by this filter.
                if (data.name == "Default" && sequences.Count > 1) continue;

                m_sequences.Add(data.name);
            }

            // Release unused memory
            Resources.UnloadUnusedAssets();
            // Forces an unload and a full collection after each load, which is costly if
            // characters are switched often.
            System.GC.Collect();
        } catch {
            // There was some error loading the character prefab
            // Ignore and just leave this screen empty
            // \note Important to keep Android devices from blowing up!
        }
    }

    /// <summary>
    /// Callback View inherits from IGAFAnimationHandler.
    /// </summary>
    /// <param name="handler">Animation handler</param>
    /// <param name="id">Finished sequence name</param>
    private void OnAnimationSequenceOver(GAFAnimationHandler handler, string id) {
        // pass
    }

    /// <summary>
    /// Callback View inherits from IGAFAnimationHandler.
    /// </summary>
    /// <param name="handler">Animation handler.</param>
    /// <param name="id">Triggered sequence name.</param>
    /// <param name="frame">Frame number that sets the trigger.</param>
    /// <param name="param">Array of parameters.</param>
    private void OnAnimationTriggerFired(GAFAnimationHandler handler, string id, uint frame, List<string> param) {
        // pass
    }
}
