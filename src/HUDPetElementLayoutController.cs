/*
 * Lays the pet slots out left to right, recomputing positions every frame from a start x chosen by
 * the level's pet count. Init must supply the slot array; until then Refresh returns at once.
 */
using UnityEngine;

public class HUDPetElementLayoutController : MonoBehaviour
{
	// Shared
	private const float   ELEMENTS_Y0      = -860.0f;
	private const float   ELEMENT_WIDTH    = 240.0f;
	private const float   ELEMENT_HEIGHT   = 240.0f;
	private const float   ELEMENT_SPACING  = 30.0f;
	/// <summary>
	/// Indexed by pet count, so only 0 to 4 pets are covered; a larger count overruns the array.
	/// </summary>
	private static readonly float [] ELEMENTS_X0 = new float [] { 0.0f, 0.0f, -120.0f, -240.0f, -360.0f };

	private HUDPetElement[] m_petElements;
	private float           m_elementsX0;
	
	//-------------------------------------------------------------------------
		
	public void Init( HUDPetElement[] petElements )
	{
		m_petElements = petElements;
	}
	
	public void OnEnable()
	{
		EventManager.OnLevelStarted += OnLevelStarted;
	}
	
	public void OnDisable()
	{
		EventManager.OnLevelStarted -= OnLevelStarted;
	}

	public void Update()
	{
		Refresh();
	}
	
	private void Refresh()
	{
		if (m_petElements == null)
			return;
		
		for ( int i=0; i<m_petElements.Length; ++i )
		{
			// Example with two 240-wide slots, start x -120: slot 0 sits at x -240 and slot 1 at
			// 0, both at y -860.
			Vector3 p = new Vector3 ( m_elementsX0 + i*ELEMENT_WIDTH - m_petElements[i].width/2.0f, -740.0f - m_petElements[i].height/2.0f, 0.0f );
			// Writes only on change, leaving the transform untouched on frames where nothing
			// moved.
			if ( p != m_petElements[i].transform.localPosition )
			{
				m_petElements[i].transform.localPosition = p;
			}
		}
	}

	private void OnLevelStarted(Level level)
	{
		m_elementsX0 = ELEMENTS_X0 [ level.pets.Length ];
		Refresh();
	}
}
