using UnityEngine;

/// <summary>
/// Simple script to make UI particles not depend on Time.timeScale
/// </summary>
public class MenuParticles : MonoBehaviour {
	
	//------------------------------------------------------------------------//
	// DATA																	  //
	//------------------------------------------------------------------------//
	ParticleSystem m_particleSystem;
	Renderer m_renderer;

	public int m_renderQueue = 3000;

	//------------------------------------------------------------------------//
	// METHODS																  //
	//------------------------------------------------------------------------//
	public void Awake () 
	{
		m_particleSystem = GetComponent<ParticleSystem>();
		m_renderer = m_particleSystem.GetComponent<Renderer>();
	}
	
	public void Start () 
	{
	}
	
	public void OnEnable()
	{
		// Accessing .material creates a per-renderer material instance, so the render queue
		// applies to this object only.
		m_renderer.material.renderQueue = m_renderQueue;
	}

	public void OnDisable()
	{
	}
	
	// Update is called once per frame
	public void Update () 
	{
		// Children are included and the simulation is not restarted, so each call advances the
		// effect from where it was.
		m_particleSystem.Simulate(Time.unscaledDeltaTime, true, false);
	}

}
